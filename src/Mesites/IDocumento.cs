/*
 * Exposes the string field map that requests and responses carry through Ejecutivo.
 */
using System.Collections.Generic;

namespace Mesites {
    public interface IDocumento {
        IDictionary<string, string> Campos { get; }
    }
}
