/*
 * Captures a snapshot of the current ASP.NET request for logging: timestamp, request id, headers,
 * body, query string and whether a request exists at all. The constructor reads
 * HttpContext.Current once into rq, and the header, body and existence helpers then work from that
 * stored request. RecuperarIdRq is static so it can also be used without an instance. RecuperaURL
 * later formats the stored request into a log line.
 */
using PrileTia.Utilidades.Generales.Constantes;
using System;
using System.IO;
using System.Net;
using System.Web;

namespace PrileTia.Utilidades.AdminLog
{
    public class InforRequest
    {
        /// <summary>
        /// The request must be stored before the helpers run, because each of them reads rq. A
        /// non-empty ppayload takes precedence over the request body.
        /// </summary>
        public InforRequest(string ppayload)
        {
            time = DateTime.Now;
            rq = HttpContext.Current?.Request;
            // Passing null makes the id come from HttpContext.Current.Items instead of from an
            // instance.
            rqId = RecuperarIdRq(null);
            headers = RecuperaHeaders();
            payload = string.IsNullOrEmpty(ppayload) ? RecuperaPayload() : ppayload;
            queryString = RecuperaQueryString();
            snEsRequest = ExisteRq();
        }
        public DateTime time { get; set; }
        public string rqId { get; set; }
        public HttpRequest rq { get; set; }
        public string headers { get; set; }
        public string payload { get; set; }
        public string url { get; set; }
        public string queryString { get; set; }
        public bool snEsRequest { get; set; }
        private string RecuperaHeaders()
        {
            string cadenaHeaders = string.Empty;
            if (rq != null)
            {
                foreach (string pKeys in rq.Headers.AllKeys)
                {
                    // The Authorization header is left out of the stored header text.
                    if (pKeys != "Authorization")
                    {
                        cadenaHeaders += $"{pKeys}={rq.Headers.Get(pKeys)}&";
                    }
                }
            }

            // Drops the trailing separator, so "A=1&B=2&" becomes "A=1&B=2".
            if (cadenaHeaders.Length > 1) return cadenaHeaders.Substring(0, cadenaHeaders.Length - 1);
            else return cadenaHeaders;
        }

        private string RecuperaPayload()
        {
            string cadenaPayload = string.Empty;
            try
            {
                if (rq != null && rq.InputStream.CanRead)
                {
                    // The position is reset before and after reading, and leaveOpen keeps the
                    // stream usable, so later readers still see the whole body.
                    rq.InputStream.Position = 0;
                    // Leer el cuerpo   
                    using (StreamReader stream = new StreamReader(rq.InputStream, System.Text.Encoding.UTF8, true, 1024, true))
                    {
                        // Obtenemos el cuerpo de la request como una cadena de texto 
                        cadenaPayload = stream.ReadToEnd();
                    }
                    rq.InputStream.Position = 0;
                }
            }
            catch (Exception)
            {
            }
            // An exception before ReadToEnd finishes leaves the result empty.
            return cadenaPayload;
        }

        private string RecuperaQueryString()
        {
            string cadenaQueryString = string.Empty;
            HttpRequest peticion = HttpContext.Current?.Request;
            if (peticion != null)
            {
                cadenaQueryString = peticion.ServerVariables["QUERY_STRING"];
            }
            return cadenaQueryString;

        }
        private bool ExisteRq()
        {
            return rq != null;
        }
        public static string RecuperarIdRq(InforRequest rq)
        {
            string idRequest = string.Empty;
            if (rq == null)
            {
                if (HttpContext.Current != null && HttpContext.Current.Items[Constante.ID_REQUEST] != null)
                    idRequest = HttpContext.Current.Items[Constante.ID_REQUEST] as string;
            }
            else
            {
                idRequest= rq.rqId ;
            }
            if (!string.IsNullOrEmpty(idRequest))
                idRequest = idRequest.Replace("-",null);
            return idRequest;

        }
        public string RecuperaURL(string mensaje)
        {
            string consulta = $@"{mensaje}";
            if (rq != null)
            {
                // Without a request, only the message is returned.
                consulta = $"{mensaje}Header:{rq.HttpMethod} {rq.Url} {rq.ContentType}\nUserAgent:{rq.UserAgent} {rq.UserHostName} {rq.UserHostAddress} ";
            }

            return consulta;
        }
    }
}
