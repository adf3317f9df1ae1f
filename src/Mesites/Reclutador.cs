using System;
using System.Collections.Generic;
using System.Linq;

namespace Mesites {
    /// <summary>
    /// Registra una instancia de cada regla concreta de los ensamblados cargados.
    /// </summary>
    public static class Reclutador {
        public static List<Regla> Reclutadas { get; } = new List<Regla>();

        public static void ReclutarTodos() {
            foreach (var ensamblado in AppDomain.CurrentDomain.GetAssemblies()) {
                foreach (var tipo in ensamblado.GetTypes()) {
                    if (tipo.IsAbstract || !tipo.IsSubclassOf(typeof(Regla)))
                        continue;
                    // Reclutar dos veces no duplica la regla
                    if (!Reclutadas.Any(r => r.GetType() == tipo))
                        Reclutadas.Add((Regla)Activator.CreateInstance(tipo));
                }
            }
        }
    }
}
