// Stand-in for the maker's PrileTia.Utilidades.Generales (not served by any registry): only the extension that AdminLog calls.
using System;

namespace PrileTia.Utilidades.Generales.Extenciones
{
    public static class ExceptionExtencion
    {
        /// <summary>
        /// Recupera la excepcion mas interna, o la misma excepcion si no tiene InnerException
        /// </summary>
        public static Exception RecuperarExceptionInicial(this Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }
    }
}
