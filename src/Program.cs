using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Mesites;

namespace mescgi {
    /// <summary>
    /// Entry point of the gateway, which the web server runs once per request. Either it shows the
    /// environment page or it passes the gathered parameters to the rules engine.
    /// </summary>
    class Program {
        // The main entry point for the application.

        [STAThread]
        static void Main(string[] args) {
            string path = Environment.GetEnvironmentVariable("PATH_INFO");

            // Only the exact, case-sensitive path "/status" shows the diagnostic page. Any other
            // path, and a run with no PATH_INFO, handles a normal request.
            if (path != null && path.Equals("/status")) {
                Status();

            } else {
                AtenderPeticion();

            }
        }

        private static void AtenderPeticion() {
            String salida = "";
            try {
                // Cambiar al subdirectorio actual
                var directorio = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // El parametro --actualdir cambia el comportmiento, para dejar al directorio "actual" definido por la línea de comandos
                if (!Environment.CommandLine.Contains("--actualdir"))
                    Directory.SetCurrentDirectory(directorio);

                var coll = new NameValueCollection();
                CopiarParametros(coll);

                if (Environment.CommandLine.Contains("--ls"))
                    salida=ListarReglas(coll);
                else
                    salida = WebHelper.AtenderPeticion(coll, "", "text/json");
                // Imprimir los siguientes elementos solo si estamos en un contexto web
                string path = Environment.GetEnvironmentVariable("PATH_INFO");
                // Headers are written only when PATH_INFO exists, so a command-line run prints
                // bare output. The blank line after Content-Type ends the headers and must come
                // before any body text. They follow the answer, so a failure above is not sent as
                // 200 OK.
                // This answer is labelled application/json even when --ls returns the plain-text
                // rule list.
                if (path != null) {
                    Console.Write("HTTP/1.1 200 OK\n");
                    Console.Write("Content-Type: application/json\n\n");
                }
                Console.WriteLine(salida);
            } catch (Exception e) {
                // En un contexto web el cliente recibe el fallo
                if (Environment.GetEnvironmentVariable("PATH_INFO") != null)
                    Console.Write("HTTP/1.1 500 Internal Server Error\n\n");
                Console.Error.WriteLine("*************************************");
                Console.Error.WriteLine(" ERROR ");
                Console.Error.WriteLine("*************************************");
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(e.StackTrace);
            }

            // Pausar
            if (Environment.CommandLine.Contains("--pause"))
                Console.ReadKey();
        }

        private static string ListarReglas(NameValueCollection coll) {
            var rutaReglas = ConfigurationManager.AppSettings["ruta-reglas"];
            // The rules must be recruited before the Ejecutivo is built, or ej.Reglas cannot reach
            // them.
            Reclutar(); // Ahora las reglas estan en el ensamblado, si no se Reclutan no podremos tener acceso a ellas kijaja
            var ej = new Ejecutivo(rutaReglas, "", "", "");
            var sb = new StringBuilder();
            foreach (var r in ej.Reglas) {
                sb.Append("regla=" + r.Nombre + " ");
                // Each rule is expected to have an "entradas" contract field holding a
                // comma-separated list. Each name is printed as "name= " so a line reads as a
                // query template, e.g. "regla=R a= b= ".
                var entradas = r.CamposContrato["entradas"];

                foreach (var campoE in entradas.Split(',')) {
                    sb.Append(campoE + "= ");
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private static void AtenderSolicitud() {
            // Crear el ejecutivo
            ILog log = LoggerFactory.Nuevo("cgi");
            string rutaReglas = ConfigurationManager.AppSettings["ruta-reglas"];
            Reclutar(); // Ahora las reglas estan en el ensamblado, si no se Reclutan no podremos tener acceso a ellas kijaja
            var ej = new Ejecutivo(rutaReglas, "", "", "");
            log.Info("cgi", "Vigilante CGI creado para " + rutaReglas);

            // Crear la solicitud y documento
            var doc = new Documento(null);

            //   --  Copiar los argumentos de la ejecución de esta aplicación console a
            CopiarParametros(doc);
            // The format gives values such as "20240131-0915", which are sortable as text.
            doc.Campos["__fechaactual"] = DateTime.Now.ToString("yyyyMMdd-HHmm"); // Para que la regla pueda "conocer" que fecha es hoy
            var resp = ej.ProcesarSolicitud(doc);

            // Serializar la respuesta
            Console.Write("HTTP/1.1 200 OK\n");
            Console.Write("Content-Type: text/json\n\n");
            Console.Write(resp.Serializar());
            log.Info("cgi request", "OK");
        }

        private static void Reclutar() {
            Reclutador.ReclutarTodos();
        }

        /// <summary>
        /// Maps a missing variable to "" so callers can split it or store it without a null check.
        /// </summary>
        private static String GetVar(String name) {
            String value = Environment.GetEnvironmentVariable(name);
            if (value == null) value = "";
            return (value);
        }

        /// <summary>
        /// This overload fills an IDocumento and follows the same order and overwrite rules as the
        /// NameValueCollection overload below.
        /// </summary>
        private static void CopiarParametros(IDocumento doc) {
            // Poner los parametros de la linea de comandos en el campos
            string[] cmdLineParams = Environment.GetCommandLineArgs();
            foreach (string param in cmdLineParams) {
                var fragmentos = param.Split('=', 2);
                if (fragmentos.Length >= 2)
                    doc.Campos[fragmentos[0]] = fragmentos[1];

            }

            // Poner los parametros de la web en el campos
            doc.Campos["url-origen"] = GetVar("PATH_INFO");
            doc.Campos["metodo-origen"] = GetVar("REQUEST_METHOD");
            string queryString = GetVar("QUERY_STRING");
            string[] queryParms = queryString.Split('&');

            foreach (string par in queryParms) {
                var fragmentos = par.Split('=', 2);
                if (fragmentos.Length > 1)
                    doc.Campos[fragmentos[0]] = WebUtility.UrlDecode(fragmentos[1]);
            }
        }

        private static void CopiarParametros(NameValueCollection Campos) {
            // Poner los parametros de la linea de comandos en el campos
            string[] cmdLineParams = Environment.GetCommandLineArgs();
            foreach (string param in cmdLineParams) {
                var fragmentos = param.Split('=', 2);
                // The text after the first '=' is the value, so "a=b=c" stores "b=c" under "a".
                // An argument with no '=' is ignored, and so is the program path. A
                // later value for the same name replaces an earlier one.
                if (fragmentos.Length >= 2)
                    Campos[fragmentos[0]] = fragmentos[1];

            }

            // Poner los parametros de la web en el campos
            Campos["url-origen"] = GetVar("PATH_INFO");
            Campos["metodo-origen"] = GetVar("REQUEST_METHOD");
            string queryString = GetVar("QUERY_STRING");
            string[] queryParms = queryString.Split('&');

            // Query pairs are read after the command line, so a query value overwrites a
            // command-line value of the same name. Values are URL-decoded, so "%20" and "+" give
            // a space. An empty QUERY_STRING yields one empty piece, which the
            // length check skips.
            foreach (string par in queryParms) {
                var fragmentos = par.Split('=', 2);
                if (fragmentos.Length > 1)
                    Campos[fragmentos[0]] = WebUtility.UrlDecode(fragmentos[1]);
            }
        }

        private static void Status() {
            Console.Write("HTTP/1.1 200 OK\n");
            Console.Write("Content-Type: text/html\n\n");
            Console.Write("<html><head><title>IIS7 CGI using C#</title></head><body><h1>CGI Environment</h1>");
            Console.Write("The Common Gateway Interface version (env: GATEWAY_INTERFACE): " + WebUtility.HtmlEncode(Environment.GetEnvironmentVariable("GATEWAY_INTERFACE")));
            Console.Write("<br/>The name and version of the protocol (env SERVER_PROTOCOL): " + WebUtility.HtmlEncode(Environment.GetEnvironmentVariable("SERVER_PROTOCOL")));
            Console.Write("<br/>The request method used (env: REQUEST_METHOD): " + WebUtility.HtmlEncode(Environment.GetEnvironmentVariable("REQUEST_METHOD")));
            Console.Write("<br/>Extra path information passed to the CGI program (env: PATH_INFO): " + WebUtility.HtmlEncode(Environment.GetEnvironmentVariable("PATH_INFO")));
            Console.Write("<br/>The translated version of the path (env: PATH_TRANSLATED): " + WebUtility.HtmlEncode(Environment.GetEnvironmentVariable("PATH_TRANSLATED")));
            string metodo = Environment.GetEnvironmentVariable("REQUEST_METHOD");
            if (metodo != null && metodo.Equals("POST")) {
                // A missing CONTENT_LENGTH converts to 0, so no body is read. A non-numeric value
                // makes Convert.ToInt32 throw out of Status.
                Int32 readLength = Convert.ToInt32(Environment.GetEnvironmentVariable("CONTENT_LENGTH"));
                if (readLength > 2048)
                    readLength = 2048; // Lets not fill up the browser!!  (or hang it, which has effect too.
                // CONTENT_LENGTH counts bytes, so the body is read as bytes and decoded as UTF-8.
                // If the body ends early ReadExactly throws.
                var cuerpo = new byte[readLength];
                Console.OpenStandardInput().ReadExactly(cuerpo);
                var poststr = Encoding.UTF8.GetString(cuerpo);
                Console.Write("<br/>Post Data length: " + readLength + " Post data: " + WebUtility.HtmlEncode(poststr));
            } else {
                Console.Write("<br/>The GET Query String (env: QUERY_STRING): " + WebUtility.HtmlEncode(Environment.GetEnvironmentVariable("QUERY_STRING")));
            }
            Console.Write("</body></html>");
        }
    }
}
