/*
 * Checks the request data that LogProd adds to entries, and the InforRequest object that gathers
 * it, using the fake POST request that Registro.AbrirPeticion installs in HttpContext.Current.
 * Url, Cabeceras and Datos are the three pieces of text that request produces, and the expected
 * lines are built by concatenating them. Outside a request, nothing is appended and the id
 * brackets stay empty.
 */
using PrileTia.Utilidades.Generales.Constantes;
using PrileTia.Utilidades.Generales.Interfaces;
using System;
using System.Linq;
using System.Web;
using Xunit;

namespace PrileTia.Utilidades.AdminLog.Tests
{
    public class PeticionTests
    {
        private const string Url = "Header:POST http://127.0.0.1/api/alta?pagina=2 application/json\nUserAgent:prueba 127.0.0.1 127.0.0.1 ";
        /// <summary>
        /// Headers are name=value pairs joined by "&amp;" in alphabetical name order. Authorization
        /// is supplied by PeticionPrueba but is absent here, so the assertions require that it be
        /// left out.
        /// </summary>
        private const string Cabeceras = "Content-Length=16&Content-Type=application/json&Host=localhost&User-Agent=prueba&X-Canal=web";
        /// <summary>
        /// The raw JSON body is followed, on a new line, by the query string, all wrapped in
        /// braces.
        /// </summary>
        private const string Datos = "\nData: {Body:{\"nombre\":\"Ana\"}\nQUERY_STRING:pagina=2}";

        [Fact]
        public void EscribirInfoConAddData_AgregaCabecerasCuerpoYQuerySoloDentroDeUnaPeticion()
        {
            string id = null;
            var eventos = Registro.Capturar(() =>
            {
                id = Registro.AbrirPeticion();
                LogProd.EscribirInfo("alta", null, true, null, LogProd.GetLogger("Pagos"));
                LogProd.EscribirInfo("otra", addData: true);
                // Clearing the context mid-action shows that addData adds nothing, and leaves no
                // id, once no request is present.
                HttpContext.Current = null;
                LogProd.EscribirInfo("sin peticion", addData: true);
            });
            Assert.Equal(new[]
            {
                $"Pagos [{id}] alta{Url}Headers:{Cabeceras}{Datos}",
                $"LogGeneral [{id}] otra{Url}Headers:{Cabeceras}{Datos}",
                "LogGeneral [] sin peticion"
            }, eventos.Select(Registro.Texto));
        }

        [Fact]
        public void AgregarMensajeLog_DevuelveLaEntradaSinStackNiOrigen()
        {
            var conOrigen = Registro.Lanzar(new Exception("fuera", new InvalidOperationException("dentro")));
            conOrigen.Data["origen"] = "Cobros";
            var sinStack = Registro.Lanzar(new Exception("solo"));
            sinStack.Data[Constante.keySnStackTrace] = true;
            var tipo = typeof(PeticionTests);
            var devueltos = new string[3];
            var eventos = Registro.Capturar(() =>
            {
                // With no exception, the returned entry is "[type-header][OK]". The logged line is
                // the same text, so nothing extra is added.
                devueltos[0] = LogProd.AgregarMensajeLog("Alta", tipo, log: LogProd.GetLogger("Pagos"));
                devueltos[1] = LogProd.AgregarMensajeLog("Alta", tipo, null, conOrigen);
                devueltos[2] = LogProd.AgregarMensajeLog("Baja", tipo, null, sinStack);
            });
            // The returned strings stop at the error messages: no StackTrace, no origin.
            Assert.Equal(new[] { $"[{tipo}-Alta][OK]", $"[{tipo}-Alta]Errores.:fuera , dentro ", $"[{tipo}-Baja]Errores.:solo" }, devueltos);
            // Only the logged line adds the rest. Data["origen"] adds the outer StackTrace and "]
            // Origen:Cobros". With the keySnStackTrace key present, the StackTrace is dropped and
            // the origin falls back to the exception Source.
            Assert.Equal(new[]
            {
                $"Pagos [] {devueltos[0]}",
                $"LogGeneral [] {devueltos[1]} - StackTrace :{conOrigen.StackTrace}] Origen:Cobros",
                $"LogGeneral [] {devueltos[2]}Origen:{sinStack.Source}"
            }, eventos.Select(Registro.Texto));
        }

        [Fact]
        public void AgregarMensajeLogAsync_EscribeEnElLogDadoConElIdDelLlamador()
        {
            string id = null, devuelto = null;
            var eventos = Registro.Capturar(() =>
            {
                id = Registro.AbrirPeticion();
                // The task is started while the request is open, and the context is cleared before
                // Result is read. The entry still has the id and the request data, so they are
                // read at call time, not when the task finishes.
                var tarea = LogProd.AgregarMensajeLogAsync("Alta", typeof(PeticionTests), null, true, null, LogProd.GetLogger("Pagos"));
                HttpContext.Current = null;
                devuelto = tarea.Result;
            });
            Assert.Equal($"[{typeof(PeticionTests)}-Alta][OK]", devuelto);
            Assert.Equal($"Pagos [{id}] {devuelto}{Url}Headers:{Cabeceras}{Datos}", Registro.Texto(eventos.Single()));
        }

        [Fact]
        public void InforRequest_CapturaLaPeticionActual()
        {
            var id = Registro.AbrirPeticion();
            InforRequest info, conPayload;
            try
            {
                // An empty argument makes the payload come from the request body, while "propio"
                // replaces it. The finally block clears the context even if a constructor throws,
                // because this test does not go through Capturar.
                info = new InforRequest(string.Empty);
                conPayload = new InforRequest("propio");
            }
            finally
            {
                HttpContext.Current = null;
            }
            var fuera = new InforRequest(string.Empty);
            // RecuperarIdRq returns the id in the hyphen-free form that AbrirPeticion also
            // returns.
            Assert.Equal(id, InforRequest.RecuperarIdRq(info));
            Assert.Equal(Cabeceras, info.headers);
            Assert.Equal("{\"nombre\":\"Ana\"}", info.payload);
            Assert.Equal("propio", conPayload.payload);
            Assert.Equal("pagina=2", info.queryString);
            Assert.True(info.snEsRequest);
            Assert.False(fuera.snEsRequest);
            Assert.Equal("msg" + Url, info.RecuperaURL("msg"));
            // With no request, RecuperaURL returns the message unchanged.
            Assert.Equal("msg", fuera.RecuperaURL("msg"));
        }

        [Fact]
        public void ILogProvider_LlegaATodosLosMetodosBuilder()
        {
            ILogProvider log = new LogProd();
            var ex = Registro.Lanzar(new Exception("fuera", new InvalidOperationException("dentro")));
            string id = null, central = null, asincrono = null;
            var eventos = Registro.Capturar(() =>
            {
                // InicializaLogBuilder runs before the request opens and writes no event: the
                // expected list starts at "info".
                log.InicializaLogBuilder("inicio");
                id = Registro.AbrirPeticion();
                log.EscribirInfoBuilder("info");
                log.EscribirInfoBuilder("url", new InforRequest(string.Empty), true);
                log.EscribirErrorBuilder("error");
                log.EscribirErrorBuilder("Alta", ex, false);
                log.EscribirErrorBuilder("Baja", ex);
                log.EscribirMensajeCabeceraBuilder("Titulo:", "texto");
                central = log.AgregarMensajeLogBuilder("Alta", typeof(PeticionTests));
                asincrono = log.AgregarMensajeLogBuilderAsync("Alta", typeof(PeticionTests)).Result;
            });
            // Removes the shared "LogGeneral [id] " prefix so that only the messages are compared.
            var textos = eventos.Select(e => Registro.Texto(e).Replace($"LogGeneral [{id}] ", "")).ToArray();
            Assert.Equal($"[{typeof(PeticionTests)}-Alta][OK]", central);
            Assert.Equal(central, asincrono);
            // Both AgregarMensajeLog builder variants leave addData false, so their entries add
            // the URL line but not the headers or the body.
            Assert.Equal(new[]
            {
                "info",
                $"url{Url}Headers:{Cabeceras}{Datos}",
                "error",
                "Alta[Tipo:InvalidOperationException][Mesaje Inicial:dentro]\nEn [Mensaje Error:dentro]",
                $"Origen: Baja Error:fuera , dentro  - StackTrace :{ex.StackTrace} ",
                "Titulo:texto",
                central + Url,
                central + Url
            }, textos);
        }
    }
}
