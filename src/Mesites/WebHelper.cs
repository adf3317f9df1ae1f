/*
 * Turns the parameters gathered by the CGI into a request document with no origin, passes it
 * through a freshly built Ejecutivo and returns the response as a JSON object, writing two lines
 * to cgi.log.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Mesites {
    public static class WebHelper {
        /// <summary>
        /// Procesa los parametros reunidos por el CGI y devuelve la respuesta serializada.
        /// </summary>
        public static string AtenderPeticion(NameValueCollection parametros, string parametro2, string tipoContenido) {
            ILog log = LoggerFactory.Nuevo("cgi");
            string rutaReglas = ConfigurationManager.AppSettings["ruta-reglas"];
            // Must run before the Ejecutivo constructor, which copies Reclutador.Reclutadas, and
            // calling it again adds no duplicate rules.
            Reclutador.ReclutarTodos();
            var ej = new Ejecutivo(rutaReglas, "", "", "");
            // With no ruta-reglas setting the path is null and the line ends right after "para".
            log.Info("cgi", "Vigilante CGI creado para " + rutaReglas);

            var doc = new Documento(null);
            foreach (string nombre in parametros.AllKeys)
                doc.Campos[nombre] = parametros[nombre];
            var resp = ej.ProcesarSolicitud(doc);
            log.Info("cgi request", "OK");
            return resp.Serializar();
        }
    }
}
