/*
 * Checks which logger each static LogProd method and each logger extension writes to, and the
 * exact text and level they produce. Every test runs its calls inside Registro.Capturar and
 * compares the rendered lines, which read as logger name, bracketed request id and message. When
 * Registro.AbrirPeticion has not been called, the brackets stay empty, as in "Pagos [] Alta".
 * Exceptions come from Registro.Lanzar, so their StackTrace and Source are filled in and can be
 * placed in the expected strings.
 */
using log4net.Core;
using PrileTia.Utilidades.Generales.Constantes;
using System;
using System.Linq;
using Xunit;

namespace PrileTia.Utilidades.AdminLog.Tests
{
    public class LogProdTests
    {
        /// <summary>
        /// Shows which logger became the default. Capturar first resets the default with
        /// InicializaLog(), then inicia runs, and a plain EscribirInfo with no logger writes
        /// exactly one event, whose logger name is returned.
        /// </summary>
        private static string LogTras(Action inicia)
        {
            return Registro.Capturar(() =>
            {
                inicia();
                LogProd.EscribirInfo("x", null, null);
            }).Single().LoggerName;
        }

        [Fact]
        public void InicializaLog_ConfiguraDesdeElConfigYFijaElLogPorDefecto()
        {
            Assert.Equal("Ventas", LogTras(() => LogProd.InicializaLog("Ventas")));
            Assert.Equal(typeof(LogProdTests).FullName, LogTras(() => LogProd.InicializaLog(typeof(LogProdTests))));
            // A later InicializaLog() with no argument overrides a named one and goes back to
            // LOG_GENERAL.
            Assert.Equal(Constante.LOG_GENERAL, LogTras(() =>
            {
                LogProd.InicializaLog("Ventas");
                LogProd.InicializaLog();
            }));
            // InicializaLogBuilder also puts the default back to LOG_GENERAL rather than keeping
            // "Ventas".
            Assert.Equal(Constante.LOG_GENERAL, LogTras(() =>
            {
                LogProd.InicializaLog("Ventas");
                new LogProd().InicializaLogBuilder("inicio");
            }));
        }

        [Fact]
        public void GetLogger_DevuelveElGeneralElNombradoYElDelTipo()
        {
            Assert.Equal(Constante.LOG_GENERAL, LogProd.GetLogger().Logger.Name);
            Assert.Equal("Pagos", LogProd.GetLogger("Pagos").Logger.Name);
            Assert.Equal(typeof(LogProdTests).FullName, LogProd.GetLogger(typeof(LogProdTests)).Logger.Name);
        }

        /// <summary>
        /// All three calls must carry the id of the open request. The explicit logger and the
        /// extension both write to Pagos, and a null logger falls back to LogGeneral.
        /// </summary>
        [Fact]
        public void EscribirInfo_EscribeEnElLogDadoOEnElGeneralConElIdDeLaPeticion()
        {
            string id = null;
            var eventos = Registro.Capturar(() =>
            {
                id = Registro.AbrirPeticion();
                LogProd.EscribirInfo("uno", LogProd.GetLogger("Pagos"), null);
                LogProd.GetLogger("Pagos").EscribirInfoLog("dos");
                LogProd.EscribirInfo("tres", null, null);
            });
            Assert.Equal(new[] { $"Pagos [{id}] uno", $"Pagos [{id}] dos", $"LogGeneral [{id}] tres" }, eventos.Select(Registro.Texto));
            Assert.All(eventos, e => Assert.Equal(Level.Info, e.Level));
        }

        [Fact]
        public void EscribirError_EscribeElErrorConLaExcepcionSiLlega()
        {
            var ex = new Exception("caida");
            string id = null;
            var eventos = Registro.Capturar(() =>
            {
                id = Registro.AbrirPeticion();
                LogProd.EscribirError("uno", LogProd.GetLogger("Pagos"), null, ex);
                LogProd.GetLogger("Pagos").EscribirErrorLog("dos");
            });
            Assert.Equal(new[] { $"Pagos [{id}] uno", $"Pagos [{id}] dos" }, eventos.Select(Registro.Texto));
            Assert.All(eventos, e => Assert.Equal(Level.Error, e.Level));
            Assert.Same(ex, eventos[0].ExceptionObject);
            Assert.Null(eventos[1].ExceptionObject);
        }

        [Fact]
        public void EscribirErrorConSnStackTrace_TomaLaExcepcionMasInternaYNadaSiEsNula()
        {
            // Only the outer exception is thrown, so the inner one that the message reports has a
            // null StackTrace, which concatenates as empty text.
            var ex = Registro.Lanzar(new Exception("fuera", new InvalidOperationException("dentro")));
            var eventos = Registro.Capturar(() =>
            {
                LogProd.EscribirError("Alta", ex, true, LogProd.GetLogger("Pagos"), null);
                LogProd.GetLogger("Pagos").EscribirErrorLog("Baja", ex, false);
                // A null exception writes no event, so only two lines are expected.
                LogProd.EscribirError("Nada", null, true);
            });
            // Type and initial message come from the innermost exception. With true, its Source
            // and StackTrace are added; with false, the text jumps straight from "En " to the
            // error message. These lines use a literal "\n", not Environment.NewLine.
            Assert.Equal(new[]
            {
                "Pagos [] Alta[Tipo:InvalidOperationException][Mesaje Inicial:dentro]\nEn [Source: " + ex.InnerException.Source +
                "] \n[StackTrace :" + ex.InnerException.StackTrace + "]\n[Mensaje Error:dentro]",
                "Pagos [] Baja[Tipo:InvalidOperationException][Mesaje Inicial:dentro]\nEn [Mensaje Error:dentro]"
            }, eventos.Select(Registro.Texto));
            // The inner exception is used for the text, but the event still carries the outer
            // exception object.
            Assert.Same(ex, eventos[0].ExceptionObject);
        }

        [Fact]
        public void EscribirErrorConData_EscribeOrigenMensajesStackYCadaDatoEnSuLinea()
        {
            var anidada = Registro.Lanzar(new Exception("fuera", new InvalidOperationException("dentro")));
            anidada.Data["cliente"] = "C-1";
            anidada.Data["monto"] = 20;
            var simple = Registro.Lanzar(new Exception("solo"));
            var eventos = Registro.Capturar(() =>
            {
                LogProd.EscribirError("Alta", anidada, LogProd.GetLogger("Pagos"));
                LogProd.EscribirError("Baja", simple, null);
            });
            var nl = Environment.NewLine;
            // Messages from outer to inner are joined with " , ". Two messages give "fuera ,
            // dentro " followed by a second space before the dash, while one message gives "Error:
            // solo". After the outer StackTrace, each Data value (keys are not written) appears on
            // its own line: NewLine, "C-1", NewLine, "20", NewLine.
            Assert.Equal(new[]
            {
                $"Pagos [] Origen: Alta Error:fuera , dentro  - StackTrace :{anidada.StackTrace} {nl}C-1{nl}20{nl}",
                $"LogGeneral [] Origen: Baja Error: solo - StackTrace :{simple.StackTrace} "
            }, eventos.Select(Registro.Texto));
            Assert.Same(anidada, eventos[0].ExceptionObject);
        }

        [Fact]
        public void RegistrarEventoError_DevuelveUnIdNuevoQueQuedaEnElLog()
        {
            var ex = Registro.Lanzar(new Exception("fuera", new InvalidOperationException("dentro")));
            var devueltos = new string[2];
            var eventos = Registro.Capturar(() =>
            {
                devueltos[0] = LogProd.RegistrarEventoError(ex, LogProd.GetLogger("Pagos"));
                devueltos[1] = LogProd.GetLogger("Pagos").RegistrarEventoErrorLog(ex);
                LogProd.GetLogger("Pagos").EscribirErrorLog(ex);
            });
            // The returned text is "[Id.Evento: token ] " plus the innermost message. The token is
            // new on each call, so two calls never return the same string.
            Assert.Matches(@"^\[Id\.Evento: \w+ \] dentro$", devueltos[0]);
            Assert.NotEqual(devueltos[0], devueltos[1]);
            for (var i = 0; i < 2; i++)
            {
                // Cuts "dentro" off the end to keep the "[Id.Evento: token ] " prefix, which the
                // entry must place right after the exception Source.
                var idEvento = devueltos[i].Substring(0, devueltos[i].Length - "dentro".Length);
                Assert.StartsWith($"Pagos [] Origen: {ex.Source}{idEvento} Error:fuera , dentro", Registro.Texto(eventos[i]));
            }
            // The extension that takes only an exception also stamps an event id into its entry.
            Assert.Matches(@"\[Id\.Evento: \w+ \]", Registro.Texto(eventos[2]));
        }

        [Fact]
        public void EscribirMensajeCabecera_EscribeElTituloYLuegoElMensaje()
        {
            string id = null;
            var eventos = Registro.Capturar(() =>
            {
                id = Registro.AbrirPeticion();
                LogProd.EscribirMensajeCabecera("== Cierre ==", "lote 7", LogProd.GetLogger("Pagos"), null);
                LogProd.GetLogger("Pagos").EscribirMensajeCabeceraLog("== Cierre ==", "lote 8");
            });
            // Title and message are joined with no separator.
            Assert.Equal(new[] { $"Pagos [{id}] == Cierre ==lote 7", $"Pagos [{id}] == Cierre ==lote 8" }, eventos.Select(Registro.Texto));
        }
    }
}
