/*
 * Runs mescgi.dll through dotnet with CGI environment variables, standard input or arguments, and
 * compares exact standard output. With PATH_INFO set the output carries raw HTTP headers. Without
 * it the output is bare JSON. The tests also cover an HTML status page, rule listing, error texts
 * and where cgi.log lands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace mescgi.Tests {
    /// <summary>
    /// Cada prueba corre el programa construido como su propio proceso, como lo haria un servidor
    /// web o un usuario, y lee lo que imprime. Comparten cgi.log, por eso van en una sola clase.
    /// </summary>
    public class ProgramTests {
        /// <summary>
        /// Test output folder, holding mescgi.dll and the default cgi.log.
        /// </summary>
        private static readonly string Carpeta = AppContext.BaseDirectory;

        /// <summary>
        /// Removes inherited CGI variables so the runner's own environment cannot leak into a run,
        /// then applies entorno on top.
        /// </summary>
        private static string Correr(Dictionary<string, string> entorno, string entrada = null, string directorio = null, params string[] args) {
            var psi = new ProcessStartInfo("dotnet") {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = directorio ?? Carpeta,
            };
            psi.ArgumentList.Add(Path.Combine(Carpeta, "mescgi.dll"));
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            foreach (var v in new[] { "PATH_INFO", "QUERY_STRING", "REQUEST_METHOD", "CONTENT_LENGTH" })
                psi.Environment.Remove(v);
            foreach (var par in entorno)
                psi.Environment[par.Key] = par.Value;

            using var p = Process.Start(psi);
            // Input is always written and closed, even when empty, so a program reading a POST
            // body sees end of stream instead of waiting.
            p.StandardInput.Write(entrada ?? "");
            p.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full stdout pipe from blocking the
            // child.
            var salida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return salida;
        }

        /// <summary>
        /// Sets the three variables a web server supplies; callers add CONTENT_LENGTH for POST.
        /// </summary>
        private static Dictionary<string, string> Web(string pathInfo, string query, string metodo = "GET") {
            return new Dictionary<string, string> {
                ["PATH_INFO"] = pathInfo, ["QUERY_STRING"] = query, ["REQUEST_METHOD"] = metodo
            };
        }

        [Fact]
        public void StatusGetMuestraLaConsultaCodificada() {
            var salida = Correr(Web("/status", "x=<b>"));
            Assert.StartsWith("HTTP/1.1 200 OK\nContent-Type: text/html\n\n<html>", salida);
            Assert.Contains("(env: QUERY_STRING): x=&lt;b&gt;</body>", salida);
        }

        [Fact]
        public void StatusPostRepiteElCuerpo() {
            var entorno = Web("/status", "", "POST");
            entorno["CONTENT_LENGTH"] = "6";
            Assert.Contains("Post Data length: 6 Post data: hola=1</body>", Correr(entorno, "hola=1"));
            // CONTENT_LENGTH cuenta bytes: "año=1" son 6
            Assert.Contains("Post Data length: 6 Post data: a&#241;o=1</body>", Correr(entorno, "año=1"));
        }

        [Fact]
        public void ReglaConPathInfoLlevaEncabezados() {
            // Header lines end in a bare \n, and the JSON body is followed by one newline.
            Assert.Equal("HTTP/1.1 200 OK\nContent-Type: application/json\n\n{\"resultado\":\"5\"}\n",
                Correr(Web("/calc", "regla=Suma&a=2&b=3")));
            // Un fallo del motor no se anuncia como 200 OK
            Assert.Equal("HTTP/1.1 500 Internal Server Error\n\n", Correr(Web("/calc", "regla=Suma&a=x&b=3")));
        }

        [Fact]
        public void ReglaDesdeLineaDeComandosDaJsonSolo() {
            // Decimal addition keeps the larger scale, so 2.25 + 3.25 gives 5.50, printed with a
            // dot by the invariant culture.
            Assert.Equal("{\"resultado\":\"5.50\"}\n", Correr(new(), null, null, "regla=Suma", "a=2.25", "b=3.25"));
            // Arguments are split at the first '=', so "regla=R=1" names the rule "R=1".
            Assert.Equal("{\"error\":\"regla desconocida: R=1\"}\n", Correr(new(), null, null, "regla=R=1"));
        }

        [Fact]
        public void ConsultaReemplazaLineaDeComandos() {
            var entorno = new Dictionary<string, string> { ["QUERY_STRING"] = "a=2" };
            // Query values override only same-named arguments: a=2 from the query plus b=3 from
            // the arguments gives 5.
            Assert.Equal("{\"resultado\":\"5\"}\n", Correr(entorno, null, null, "regla=Suma", "a=100", "b=3"));
            // Los valores de la consulta se decodifican y llegan enteros tras el primer '='
            entorno["QUERY_STRING"] = "regla=No+es%3Dregla=1";
            Assert.Equal("{\"error\":\"regla desconocida: No es=regla=1\"}\n", Correr(entorno));
        }

        [Fact]
        public void ListarReglas() {
            // Each rule is listed with its contract inputs as empty assignments, followed by a
            // blank line.
            Assert.Equal("regla=Suma a= b= \n\n", Correr(new(), null, null, "--ls"));
        }

        [Fact]
        public void ErroresNombranLaReglaOLaEntrada() {
            Assert.Equal("{\"error\":\"regla desconocida: Resta\"}\n", Correr(new(), null, null, "regla=Resta", "a=1", "b=2"));
            // Field a is present, so the check reports the first missing input, b.
            Assert.Equal("{\"error\":\"falta la entrada b de la regla Suma\"}\n", Correr(new(), null, null, "regla=Suma", "a=1"));
        }

        [Fact]
        public void LogEnCarpetaDelProgramaOEnLaDelLlamadorConActualdir() {
            // A separate caller directory tells the working directory apart from the program
            // folder.
            var llamador = Directory.CreateTempSubdirectory().FullName;
            var logPrograma = Path.Combine(Carpeta, "cgi.log");
            var logLlamador = Path.Combine(llamador, "cgi.log");
            // Removing the old log lets the anchored regex match exactly the two lines this run
            // writes.
            File.Delete(logPrograma);

            Correr(new(), null, llamador, "regla=Suma", "a=1", "b=2");
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d INFO \[cgi\] Vigilante CGI creado para \r?\n.* INFO \[cgi request\] OK\r?\n$",
                File.ReadAllText(logPrograma));
            // Without --actualdir, a different working directory still logs to the program folder.
            Assert.False(File.Exists(logLlamador));

            Correr(new(), null, llamador, "regla=Suma", "a=1", "b=2", "--actualdir");
            Assert.Contains("[cgi request] OK", File.ReadAllText(logLlamador));
            Directory.Delete(llamador, true);
        }
    }
}
