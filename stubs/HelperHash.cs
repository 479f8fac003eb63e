// Stand-in for the maker's PrileTia.Utilidades.Generales (not served by any registry): only the member that AdminLog calls.
using System;

namespace PrileTia.Utilidades.Generales.Hash
{
    public static class HelperHash
    {
        /// <summary>
        /// Genera un token aleatorio nuevo en cada llamada
        /// </summary>
        public static string GenerateRamdom()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
