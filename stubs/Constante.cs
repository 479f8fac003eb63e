// Stand-in for the maker's PrileTia.Utilidades.Generales (not served by any registry): only the constants that AdminLog reads.
namespace PrileTia.Utilidades.Generales.Constantes
{
    public static class Constante
    {
        /// <summary>
        /// Nombre del log general de la aplicacion
        /// </summary>
        public const string LOG_GENERAL = "LogGeneral";

        /// <summary>
        /// Llave de HttpContext.Current.Items que guarda el id de la peticion actual
        /// </summary>
        public const string ID_REQUEST = "IdRequest";

        /// <summary>
        /// Llave de Exception.Data que, si existe, omite el StackTrace en el log
        /// </summary>
        public const string keySnStackTrace = "snStackTrace";
    }
}
