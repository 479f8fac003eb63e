// Stand-in for the maker's PrileTia.Utilidades.Generales (not served by any registry): the builder methods that LogProd implements.
using System;
using System.Threading.Tasks;

namespace PrileTia.Utilidades.Generales.Interfaces
{
    /// <summary>
    /// Metodos del patron builder del log
    /// </summary>
    public interface ILogProvider
    {
        void InicializaLogBuilder(String mensaje);
        void EscribirInfoBuilder(String mensaje);
        void EscribirInfoBuilder(String mensaje, dynamic rq, Boolean addData = false, Object objData = null);
        void EscribirErrorBuilder(String mensaje);
        void EscribirErrorBuilder(String cabecera, Exception ex, Boolean snStackTrace = true);
        void EscribirErrorBuilder(String cabecera, Exception ex);
        void EscribirMensajeCabeceraBuilder(String titulo, String mensaje);
        String AgregarMensajeLogBuilder(String cabecera, Type tipo, Exception ex = null, Boolean addData = false, Object objData = null, dynamic rq = null);
        Task<String> AgregarMensajeLogBuilderAsync(String cabecera, Type tipo, Exception ex = null, Boolean addData = false, Object objData = null);
    }
}
