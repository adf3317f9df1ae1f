using System;
using System.IO;

namespace Mesites {
    /// <summary>
    /// Crea bitacoras que agregan lineas fechadas a "nombre.log" en el directorio actual.
    /// </summary>
    public static class LoggerFactory {
        public static ILog Nuevo(string nombre) {
            return new LogArchivo(nombre + ".log");
        }

        private class LogArchivo : ILog {
            private readonly string archivo;

            public LogArchivo(string archivo) {
                this.archivo = archivo;
            }

            public void Info(string origen, string mensaje) {
                File.AppendAllText(archivo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " INFO [" + origen + "] " + mensaje + Environment.NewLine);
            }
        }
    }
}
