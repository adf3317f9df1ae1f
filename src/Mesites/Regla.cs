using System.Collections.Generic;

namespace Mesites {
    /// <summary>
    /// Una regla del motor. Cada subclase concreta compilada en un ensamblado cargado se recluta
    /// sola (Reclutador). CamposContrato["entradas"] lista, separados por coma, los campos que
    /// la regla necesita de la solicitud.
    /// </summary>
    public abstract class Regla {
        public virtual string Nombre => GetType().Name;

        public Dictionary<string, string> CamposContrato { get; } = new Dictionary<string, string>();

        // Calcula los campos de la respuesta a partir de los de la solicitud
        public abstract void Ejecutar(IDocumento solicitud, Documento respuesta);
    }
}
