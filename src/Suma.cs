using System.Globalization;
using Mesites;

namespace mescgi {
    /// <summary>
    /// Regla de ejemplo: resultado = a + b, como decimales en cultura invariante.
    /// </summary>
    public class Suma : Regla {
        public Suma() {
            CamposContrato["entradas"] = "a,b";
        }

        public override void Ejecutar(IDocumento solicitud, Documento respuesta) {
            var a = decimal.Parse(solicitud.Campos["a"], CultureInfo.InvariantCulture);
            var b = decimal.Parse(solicitud.Campos["b"], CultureInfo.InvariantCulture);
            respuesta.Campos["resultado"] = (a + b).ToString(CultureInfo.InvariantCulture);
        }
    }
}
