/*
 * Test helpers around log4net and ASP.NET. Capturar resets the default logger, empties the one
 * MemoryAppender and returns what an action logged. Texto renders an event with that appender's
 * layout. AbrirPeticion installs a fake POST request, built on PeticionPrueba, as the current
 * HttpContext. Lanzar produces thrown exceptions that carry a StackTrace. Test parallelization is
 * off for the whole assembly because every test shares this appender, the default logger and
 * HttpContext.Current, so parallel runs would mix their events.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using PrileTia.Utilidades.Generales.Constantes;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrileTia.Utilidades.AdminLog.Tests
{
    /// <summary>
    /// Lee lo que log4net escribe en el MemoryAppender que configura App.config
    /// </summary>
    internal static class Registro
    {
        public static LoggingEvent[] Capturar(Action accion)
        {
            // Resets the default logger to LOG_GENERAL and drops earlier events, so each capture
            // starts from the same state.
            LogProd.InicializaLog();
            Memoria().Clear();
            try
            {
                accion();
            }
            finally
            {
                // Clears the fake request even when the action throws; in that case no events are
                // returned and the exception propagates.
                HttpContext.Current = null;
            }
            return Memoria().GetEvents();
        }

        public static string Texto(LoggingEvent evento)
        {
            var texto = new StringWriter();
            // Uses the layout configured on the appender, so the expected strings follow
            // App.config.
            Memoria().Layout.Format(texto, evento);
            return texto.ToString();
        }

        private static MemoryAppender Memoria()
        {
            // Single throws if the configuration defines no MemoryAppender or more than one.
            return LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().Single();
        }

        /// <summary>
        /// Pone HttpContext.Current en una peticion POST, como la entrega ASP.NET, con un GUID en
        /// Items[ID_REQUEST], y devuelve el id sin guiones que log4net debe imprimir
        /// </summary>
        public static string AbrirPeticion()
        {
            var id = Guid.NewGuid();
            // Stores the hyphenated form in Items, while the hyphen-free form returned is what
            // appears in the log lines.
            HttpContext.Current = new HttpContext(new PeticionPrueba());
            HttpContext.Current.Items[Constante.ID_REQUEST] = id.ToString();
            return id.ToString("N");
        }

        /// <summary>
        /// Devuelve la excepcion ya lanzada, con su Source y su StackTrace
        /// </summary>
        public static Exception Lanzar(Exception ex)
        {
            try
            {
                // Throwing fills in StackTrace and Source on the exception itself. An
                // InnerException passed in is not thrown and keeps a null StackTrace.
                throw ex;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }

    /// <summary>
    /// An HttpWorkerRequest with fixed values for one POST to /api/alta?pagina=2. Only what
    /// HttpRequest reads is supplied, and the response methods do nothing.
    /// </summary>
    internal class PeticionPrueba : HttpWorkerRequest
    {
        private readonly byte[] cuerpo = Encoding.UTF8.GetBytes("{\"nombre\":\"Ana\"}");

        public override string GetUriPath() { return "/api/alta"; }
        public override string GetQueryString() { return "pagina=2"; }
        public override string GetRawUrl() { return "/api/alta?pagina=2"; }
        public override string GetHttpVerbName() { return "POST"; }
        public override string GetHttpVersion() { return "HTTP/1.1"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetRemotePort() { return 5000; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return 80; }
        public override byte[] GetPreloadedEntityBody() { return cuerpo; }
        /// <summary>
        /// The whole body counts as preloaded, so it is read from cuerpo alone.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// The only unknown header; it shows up as X-Canal=web in the header text.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders() { return new[] { new[] { "X-Canal", "web" } }; }

        public override string GetKnownRequestHeader(int index)
        {
            switch (index)
            {
                case HeaderContentType: return "application/json";
                // Derived from the body bytes: the 16-byte JSON gives the "Content-Length=16" in
                // PeticionTests.
                case HeaderContentLength: return cuerpo.Length.ToString();
                // Present only so the tests can check that this header is left out of the captured
                // headers.
                case HeaderAuthorization: return "Bearer secreto";
                case HeaderUserAgent: return "prueba";
                case HeaderHost: return "localhost";
                default: return null;
            }
        }

        /// <summary>
        /// Nothing is sent back during the tests, so the response overrides are empty.
        /// </summary>
        public override void EndOfRequest() { }
        public override void FlushResponse(bool finalFlush) { }
        public override void SendKnownResponseHeader(int index, string value) { }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void SendResponseFromFile(string filename, long offset, long length) { }
        public override void SendResponseFromMemory(byte[] data, int length) { }
        public override void SendStatus(int statusCode, string statusDescription) { }
        public override void SendUnknownResponseHeader(string name, string value) { }
    }
}
