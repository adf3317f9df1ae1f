using System.Collections.Generic;
using System.Text.Json;

namespace Mesites {
    /// <summary>
    /// Una solicitud (origen null) o la respuesta a la solicitud origen.
    /// </summary>
    public class Documento : IDocumento {
        public IDocumento Origen { get; }

        public IDictionary<string, string> Campos { get; } = new Dictionary<string, string>();

        public Documento(IDocumento origen) {
            Origen = origen;
        }

        // Los campos como un objeto JSON
        public string Serializar() {
            return JsonSerializer.Serialize(Campos);
        }
    }
}
