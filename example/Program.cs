using PrileTia.Utilidades.Generales.Constantes;
using PrileTia.Utilidades.Generales.Interfaces;
using System;
using System.IO;
using System.Web;

namespace PrileTia.Utilidades.AdminLog.Ejemplo
{
    /// <summary>
    /// Programa de consola que llama a la libreria como lo hace un servicio o un proceso batch
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            LogProd.InicializaLog();
            LogProd.EscribirInfo("Inicio del proceso", null, null);
            try
            {
                try
                {
                    throw new TimeoutException("Sin respuesta del banco");
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("Fallo al cobrar", e);
                }
            }
            catch (Exception ex)
            {
                LogProd.EscribirError("Cobro", ex, LogProd.GetLogger("Cobros"));
                Console.WriteLine("Evento devuelto: " + LogProd.RegistrarEventoError(ex));
            }

            // Una aplicacion web recibe la peticion de ASP.NET; aqui se arma una igual
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/api/cobro", "pagina=2"), new HttpResponse(TextWriter.Null));
            HttpContext.Current.Items[Constante.ID_REQUEST] = Guid.NewGuid().ToString();
            LogProd.EscribirInfo("Peticion recibida", addData: true);
            Console.WriteLine("Entrada devuelta: " + LogProd.AgregarMensajeLog("Cobro", typeof(Program)));

            ILogProvider log = new LogProd();
            log.EscribirMensajeCabeceraBuilder("Fin: ", "proceso terminado");
        }
    }
}
