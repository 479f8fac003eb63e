using log4net;
using log4net.Config;
using PrileTia.Utilidades.Generales;
using PrileTia.Utilidades.Generales.Constantes;
using PrileTia.Utilidades.Generales.Extenciones;
using PrileTia.Utilidades.Generales.Hash;
using PrileTia.Utilidades.Generales.Interfaces;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace PrileTia.Utilidades.AdminLog
{
    /// <summary>
    /// Libreria de Clase del log4net Interface Registrar la aplicación en el log4net.
    /// Subclase métodos que será son llamados por otras clases
    /// Registrar la aplicación log4net
    /// Grabar información en el log
    /// Grabar error en el log
    /// Escribir un mensaje en el registro
    /// </summary>
    public class LogProd : ILogProvider
    {
        /// <summary>
        /// This is shared by all threads and used whenever a caller passes no log. Each
        /// InicializaLog overload replaces it.
        /// </summary>
        private static ILog logger = LogManager.GetLogger(Constante.LOG_GENERAL);

        /// <summary>
        /// Obtiene el log del tipo del objecto recibido como parametro
        /// </summary>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public static ILog GetLogger(Type tipo)
        {
            return LogManager.GetLogger(tipo);
        }

        /// <summary>
        /// Obtiene el log del tipo cadena recibido en el parametro tipo
        /// </summary>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public static ILog GetLogger(String tipo)
        {
            return LogManager.GetLogger(tipo);
        }

        /// <summary>
        /// Obtiene el log del log generico
        /// </summary>
        /// <returns></returns>
        public static ILog GetLogger()
        {
            return LogManager.GetLogger(Constante.LOG_GENERAL);
        }

        public static void InicializaLog()
        {
            // Rebinding here means later calls without an explicit log use the general logger.
            logger = LogManager.GetLogger(Constante.LOG_GENERAL);
            InicializaLogXml();
        }

        /// <summary>
        /// Inicializa el log por medio de la secion de XmlConfigurator
        /// </summary>
        private static void InicializaLogXml()
        {
            // log4net reads its configuration from the application's config file. It must run
            // before loggers produce output as configured.
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Inicializa el log de forma general por medio del parametro slogger
        /// </summary>
        /// <param name="slogger"></param>
        public static void InicializaLog(String slogger)
        {
            // Any name works. log4net hands back a logger for that name, configured or not.
            logger = LogManager.GetLogger(slogger);
            InicializaLogXml();
        }

        /// <summary>
        /// Inicializa el log por medio del tipo de objecto 
        /// </summary>
        /// <param name="tipo"></param>
        public static void InicializaLog(Type tipo)
        {
            logger = LogManager.GetLogger(tipo);
            InicializaLogXml();
        }

        /// <summary>
        /// A null log falls back to the shared logger picked by the last InicializaLog call.
        /// </summary>
        private static ILog DefLog(ILog log)
        {
            return log ?? logger;
        }
        /// <summary>
        /// Escribe en el log un texto generico.
        /// Escribe en el log la cabecera y el mensaje informativo
        /// Se utiliza para aquellos mensajes que son de informacion ejemplo: acciones que no causen problemas
        /// </summary>
        /// <param name="mensaje">Mensaje que se escribira</param>
        /// <param name="log">Este parametro es opcional, si no llega la clase escribira por defecto usando el metodo DefLog</param>
        /// <param name="info"></param>
        public static void EscribirInfo(String mensaje, ILog log = null, InforRequest info = null)
        {
            log = DefLog(log);
            // NDC is a per-thread stack, so it is cleared first. Without the clear, every call on
            // a reused thread would push again and the id prefix would grow. With it, each line
            // carries only the current request id.
            NDC.Clear(); // borra todos los elementos del Diagnostics Contexto 
            NDC.Push(InforRequest.RecuperarIdRq(info)); // agrega id peticion en cada linea del log
            log.Info(mensaje);
        }

        /// <summary>
        /// Escribe en el log un error con un menaje.
        /// </summary>
        /// <param name="mensaje">Cuerpo del menaje que se desea grabar</param>
        /// <param name="log">Este parametro es opcional, si no llega la clase escribira por defecto usando el método DefLog</param>
        public static void EscribirError(String mensaje, ILog log = null, InforRequest info = null, Exception e = null)
        {
            log = DefLog(log);
            // Same clear-then-push as in EscribirInfo, so the error line carries only this
            // request's id.
            NDC.Clear(); // borra todos los elementos del Diagnostics Contexto 
            NDC.Push(InforRequest.RecuperarIdRq(info)); // agrega id peticion en cada linea del log
            if (e != null) log.Error(mensaje, e);
            else log.Error(mensaje);
        }

        /// <summary>
        /// Escribe en el log la cabecera y el mensaje del error respectivos, siempre y cuando la excepcion sea diferente a null
        /// </summary>
        /// <param name="log">Este parametro es opcional, si no llega la clase escribira por defecto usando el metodo DefLog</param>
        /// <param name="info"></param>
        public static void EscribirError(String cabecera, Exception ex, Boolean snStackTrace = true, ILog log = null, InforRequest info = null)
        {
            log = DefLog(log);
            // A null ex is silently ignored. No entry is written.
            if (ex != null)
            {
                var exBase = ex.RecuperarExceptionInicial();
                var stack = string.Empty;
                // The Source and StackTrace come from the innermost exception, not the one that
                // was caught.
                if (snStackTrace) stack = "[Source: " + exBase.Source + "] " + "\n[StackTrace :" +
                                          exBase.StackTrace + "]\n";
                var tipoException = "[Tipo:" + exBase.GetType().Name + "]";
                var mensajeInicial = "[Mesaje Inicial:" + exBase.Message + "]";

                // The context is set only when an exception is present. A null exception writes
                // nothing at all.
                NDC.Clear(); // borra todos los elementos del Diagnostics Contexto 
                NDC.Push(InforRequest.RecuperarIdRq(info)); // agrega id peticion en cada linea del log
                // The full exception is still passed to log4net, so the appender can print the
                // whole chain as well.
                log.Error(cabecera + tipoException + mensajeInicial + "\nEn " + stack + "[Mensaje Error:" +
                          exBase.Message + "]", ex);
            }
        }

        /// <summary>
        /// Escribe en el log la cabecera y el mensaje del error respectivos
        /// </summary>
        /// <param name="log">Este parametro es opcional, si no llega la clase escribira por defecto usando el metodo DefLog</param>
        public static void EscribirError(String cabecera, Exception ex, ILog log = null)
        {
            // Data values are copied to a list so each one can be written on its own line. An
            // exception with empty Data adds nothing to the message.
            var lstErr = ex.Data.Values?.Cast<object>()?.ToList();

            var strDatos = new StringBuilder();

            if (lstErr != null && lstErr.Any())
            {
                strDatos.AppendLine("");
                foreach (var strVl in lstErr)
                    strDatos.AppendLine(Convert.ToString(strVl));
            }

            var exBase = ex.RecuperarExceptionInicial();
            var stack = ex.StackTrace;
            var strMsg = string.Empty;
            // If the innermost exception is the same one or repeats the outer message, the text is
            // written once. Otherwise both appear, outer first, for example "Error:Fallo ,
            // Timeout".
            if (exBase.Message == ex.Message)
            {
                strMsg += $"Origen: {cabecera} Error: {ex.Message}";
            }
            else
            {
                strMsg += $"Origen: {cabecera} Error:{ex.Message} , {exBase.Message} ";
            }
            strMsg += $" - StackTrace :{stack} ";
            strMsg += strDatos;
            // The request info is passed as null, so this entry is tagged with whatever id
            // RecuperarIdRq returns for null.
            EscribirError(strMsg, log, null, ex);
        }
        /// <summary>
        /// Escribe en el log el mensaje informativo
        /// </summary>
        /// <param name="mensaje">Mensaje que se escribira</param>
        /// <param name="log">Este parametro es opcional, si no llega la clase escribira por defecto usando el metodo DefLog</param>
        /// <param name="info"></param>
        public static void EscribirMensajeCabecera(String titulo, String mensaje, ILog log = null, InforRequest info = null)
        {
            log = DefLog(log);
            var strMensaje = titulo + mensaje;
            NDC.Clear(); // borra todos los elementos del Diagnostics Contexto 
            NDC.Push(InforRequest.RecuperarIdRq(info)); // agrega id peticion en cada linea del log
            log.Info(strMensaje);
        }

        /// <summary>
        /// Este metodo recupera la url de la peticion rq y, si se indica, agrega los datos de la peticion al log
        /// </summary>
        /// <param name="mensaje"></param>
        /// <param name="rq"></param>
        public static void EscribirInfo(String mensaje, dynamic rq = null, Boolean addData = false, Object objData = null, ILog log = null)
        {
            // rq is dynamic. Members like RecuperaURL, snEsRequest, headers, payload and
            // queryString are bound at run time, so any object passed in must expose them or the
            // call throws here.
            if (rq == null) rq = new InforRequest(string.Empty);
            string strUrl = rq.RecuperaURL(mensaje);

            string message = string.Empty;
            if (addData)
            {
                if (rq.snEsRequest)
                {
                    // Reading headers, body or query string can fail. The error text is appended
                    // to whatever was already gathered, so a partial capture still gets logged.
                    try
                    {
                        strUrl += "Headers:" + rq.headers;
                        message = "Body:" + rq.payload;
                        var queryString = rq.queryString;
                        if (!string.IsNullOrWhiteSpace(queryString))
                        {
                            message += "\nQUERY_STRING:" + queryString;
                        }
                    }
                    catch (Exception e)
                    {
                        message = message + "Error:" + e.RecuperarExceptionInicial().Message;
                    }
                }

                // Nothing is added when addData is true but rq is not a request.
                if (!string.IsNullOrEmpty(message))
                {
                    // Tripled braces in the interpolated string yield literal braces, for example
                    // "\nData: {Body:...}".
                    strUrl += $"\nData: {{{message}}}";
                }
            }

            // rq is passed as the InforRequest, so the line is tagged with that request's id.
            EscribirInfo(strUrl, log, rq);
        }


        /// <summary>
        /// Este metodo escribe en el log de forma asyncrona
        /// 
        /// </summary>
        /// <param name="cabecera"></param>
        /// <param name="tipo"></param>
        public static Task<String> AgregarMensajeLogAsync(String cabecera, Type tipo, Exception ex = null, Boolean addData = false, Object objData = null, ILog log = null)
        {
            InforRequest rq = new InforRequest(string.Empty);
            // rq is built on the calling thread before the task starts, so any request data
            // InforRequest reads is taken from the caller's context, not from the worker thread.
            // HttpContext.Current is handed to the task as its state, and the lambda never reads
            // it.
            return Task.Factory.StartNew(estado =>
            {
                // This runs on a thread-pool thread. The NDC that AgregarMensajeLog sets through
                // EscribirInfo belongs to that worker thread, not to the caller.
                return AgregarMensajeLog(cabecera, tipo, rq, ex, addData, objData, log);
            }, HttpContext.Current);
        }


        /// <summary>
        /// Al ser un metodo que se llama desde los tratamientos y servicios web, el request actual sera el de este llamado
        /// </summary>
        /// <param name="cabecera"></param>
        /// <param name="rq"></param>
        public static String AgregarMensajeLog(String cabecera, Type tipo, dynamic rq = null, Exception ex = null, Boolean addData = false, Object objData = null, ILog log = null)
        {
            string idLog = string.Empty;
            string mensaje = string.Empty;

            // Placeholders are swapped, so the type comes first. For example, cabecera "Alta" and
            // type Foo.Bar give "[Foo.Bar-Alta]".
            mensaje = string.Format("[{1}-{0}]", cabecera, tipo.ToString());
            // idLog holds the message without the stack trace or origin, and that shorter text is
            // what callers get back.
            idLog = mensaje;
            if (ex != null)
            {
                var tpOrigen = string.Empty;
                // An "origen" entry in Data takes precedence over ex.Source as the reported
                // origin.
                if (ex.Data["origen"] != null)
                {

                    tpOrigen = ex.Data["origen"].ToString();
                }
                else
                {
                    tpOrigen = ex.Source;
                }
                var snStackTrace = true;
                mensaje += "Errores.:";
                idLog = mensaje;
                // Only the presence of this key in Data counts; its value is never read. Any
                // non-null entry turns the stack trace off.
                if (ex.Data != null && ex.Data[Constante.keySnStackTrace] != null) snStackTrace = false;

                if (snStackTrace)
                {
                    var exBase = ex.RecuperarExceptionInicial();
                    var stack = ex.StackTrace;
                    if (exBase.Message == ex.Message)
                    {
                        mensaje += ex.Message;
                    }
                    else
                    {
                        mensaje += $"{ex.Message} , {exBase.Message} ";
                    }
                    idLog = mensaje;
                    // The stack trace is appended after idLog is captured, so the returned id
                    // never contains it.
                    mensaje += $" - StackTrace :{stack}] ";
                }
                else
                {
                    mensaje += ex.Message;
                    idLog = mensaje;
                }
                // The origin is appended only to the logged text, never to idLog.
                mensaje += tpOrigen != string.Empty ? "Origen:" + tpOrigen : string.Empty;
            }
            else
            {
                // With no exception, both the log line and the returned id end in "[OK]".
                mensaje += "[OK]";
                idLog = mensaje;
            }
            EscribirInfo(mensaje, rq: rq, addData: addData, objData: objData, log: log);
            return idLog;
        }

        /// <summary>
        /// Registra en el log e indica un codigo de Evento para saber que paso
        /// </summary>
        /// <param name="ex">Clase que contiene el error o excepcion</param>
        /// <returns>retorna el id del evento</returns>
        public static string RegistrarEventoError(Exception ex, ILog log = null)
        {
            // A random event id is written with the error and returned to the caller together with
            // the innermost message. This lets the caller hand the id out and someone can match it
            // to the log line.
            var idevent = $"[Id.Evento: {HelperHash.GenerateRamdom()} ] ";
            EscribirError(ex.Source + idevent, ex, log);
            return idevent + ex.RecuperarExceptionInicial().Message;
        }

        /* metodos del patrón builder */

        /// <summary>
        /// Registra la aplicacion en el log4net.
        /// </summary>
        public void InicializaLogBuilder(String mensaje)
        {
            // The mensaje argument is not used. This always initializes the general logger.
            InicializaLog();
        }

        /// <summary>
        /// Escribe en el log el mensaje informativo
        /// Se utiliza para aquellos mensajes que son de información ejemplo: acciones que no causen problemas
        /// </summary>
        /// <param name="mensaje">Mensaje que se escribira</param>
        public void EscribirInfoBuilder(String mensaje)
        {
            // Both nulls bind to the ILog/InforRequest overload, because the dynamic overload's
            // third parameter is Boolean.
            EscribirInfo(mensaje, null, null);
        }

        /// <summary>
        /// Escribe en el log el mensaje del error
        /// </summary>
        /// <param name="mensaje">Mensaje que se escribira</param>
        public void EscribirErrorBuilder(String mensaje)
        {
            // Binds to the message-only overload, with the default logger and no request id.
            EscribirError(mensaje);
        }
        public void EscribirErrorBuilder(String cabecera, Exception ex, Boolean snStackTrace = true)
        {
            // Binds to the overload with snStackTrace, which writes nothing when ex is null.
            EscribirError(cabecera, ex, snStackTrace);
        }
        public void EscribirMensajeCabeceraBuilder(String titulo, String mensaje)
        {
            EscribirMensajeCabecera(titulo, mensaje);
        }
        public void EscribirErrorBuilder(String cabecera, Exception ex)
        {
            // A literal null cannot convert to Boolean, so this binds to the overload taking ILog.
            // That is the one that writes Data values and the stack trace.
            EscribirError(cabecera, ex, null);
        }
        public void EscribirInfoBuilder(String mensaje, dynamic rq, Boolean addData = false, Object objData = null)
        {
            // rq stays dynamic, so this goes to the overload that reads URL and request data.
            EscribirInfo(mensaje, rq, addData, objData);
        }

        /// <summary>
        /// Metodo que escribe el log asincrono
        /// </summary>
        /// <param name="objData">Objeto que se desea serializar en el log</param>
        /// <param name="addData"> true: si lleva informacion del objeto false: invoca el metodo cabecera</param>
        /// <param name="cabecera"></param>
        /// <param name="tipo">Tipo de objecto que quien llama</param>
        /// <param name="ex">Exception, que se desea serializar</param>
        public Task<String> AgregarMensajeLogBuilderAsync(String cabecera, Type tipo, Exception ex = null, Boolean addData = false, Object objData = null)
        {
            // This runs the entry on a background task. The returned task yields the same id as
            // AgregarMensajeLog.
            return AgregarMensajeLogAsync(cabecera, tipo, ex, addData, objData);
        }

        /// <summary>
        /// Metodo para manejar log centralizado
        /// </summary>
        /// <param name="objData">Objeto que se desea serializar en el log</param>
        /// <param name="addData"> true: si lleva informacion del objeto false: invoca el metodo cabecera</param>
        /// <param name="cabecera"></param>
        /// <param name="tipo">Tipo de objecto que quien llama</param>
        /// <param name="ex">Exception, que se desea serializar</param>
        public String AgregarMensajeLogBuilder(String cabecera, Type tipo, Exception ex = null, Boolean addData = false, Object objData = null, dynamic rq = null)
        {
            // The argument order differs from the public signature: rq moves to the third position
            // expected by AgregarMensajeLog.
            return AgregarMensajeLog(cabecera, tipo, rq, ex, addData, objData);
        }
    }
}
