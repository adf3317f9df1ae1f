using System.Collections.Generic;
using System.Linq;

namespace Mesites {
    /// <summary>
    /// Atiende solicitudes con las reglas reclutadas antes de crearlo.
    /// </summary>
    public class Ejecutivo {
        public List<Regla> Reglas { get; }

        // Las reglas estan en el ensamblado: rutaReglas y los otros tres parametros, que Program
        // pasa vacios, no se usan.
        public Ejecutivo(string rutaReglas, string parametro2, string parametro3, string parametro4) {
            Reglas = new List<Regla>(Reclutador.Reclutadas);
        }

        public Documento ProcesarSolicitud(IDocumento solicitud) {
            var respuesta = new Documento(solicitud);
            solicitud.Campos.TryGetValue("regla", out var nombre);
            var regla = Reglas.FirstOrDefault(r => r.Nombre == nombre);
            if (regla == null) {
                respuesta.Campos["error"] = "regla desconocida: " + nombre;
                return respuesta;
            }

            foreach (var entrada in regla.CamposContrato["entradas"].Split(',')) {
                if (!solicitud.Campos.ContainsKey(entrada)) {
                    respuesta.Campos["error"] = "falta la entrada " + entrada + " de la regla " + nombre;
                    return respuesta;
                }
            }

            regla.Ejecutar(solicitud, respuesta);
            return respuesta;
        }
    }
}
