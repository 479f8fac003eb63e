using System;

namespace PrileTia.Utilidades.AdminLog
{
    /// <summary>
    /// Extension methods that let any log4net ILog forward to LogProd, passing the calling logger
    /// as the target.
    /// </summary>
    public static class LogProdExtencion
    {
        public static void EscribirInfoLog(this log4net.ILog log,string mensaje)
        {
            LogProd.EscribirInfo(mensaje,log);
        }
        /// <summary>
        /// IMplmentacion extendida de Log4net
        /// </summary>
        /// <param name="log"></param>
        /// <param name="mensaje"></param>
        public static void EscribirErrorLog(this log4net.ILog log, string mensaje)
        {
            LogProd.EscribirError(mensaje, log);
        }
        /// <summary>
        /// IMplmentacion extendida de Log4net
        /// </summary>
        /// <param name="log"></param>
        /// <param name="ex"></param>
        public static void EscribirErrorLog(this log4net.ILog log, Exception ex)
        {
            // The value returned by RegistrarEventoError is discarded here;
            // RegistrarEventoErrorLog returns it.
            LogProd.RegistrarEventoError(ex, log);
        }
        /// <summary>
        /// snStackTrace defaults to true, so the stack trace is included unless the caller passes
        /// false.
        /// </summary>
        public static void EscribirErrorLog(this log4net.ILog log, string cabecera,Exception ex,bool snStackTrace=true)
        {
            LogProd.EscribirError(cabecera, ex, snStackTrace,log);
        }
        /// <summary>
        /// IMplmentacion extendida de Log4net
        /// </summary>
        /// <param name="log"></param>
        /// <param name="mensaje"></param>
        public static void EscribirMensajeCabeceraLog(this log4net.ILog log,string titulo, string mensaje)
        {
            LogProd.EscribirMensajeCabecera(titulo, mensaje, log);
        }
        /// <summary>
        /// IMplmentacion extendida de Log4net
        /// </summary>
        /// <param name="log"></param>
        /// <param name="ex"></param>
        public static string RegistrarEventoErrorLog(this log4net.ILog log, Exception ex)
        {
            return LogProd.RegistrarEventoError(ex, log);
        }
    }
}
