using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace SBM.DependencyInjection.Installers
{
    /// <summary>
    /// A behaviour that adds bindings to its context's container; the context calls InstallBindings once,
    /// before anything is injected.
    /// </summary>
    public abstract class MonoInstaller : MonoBehaviour
    {
        /// <summary>
        /// Adds this installer's bindings to <paramref name="container"/>.
        /// </summary>
        public virtual void InstallBindings(IContainer container)
        {
        }
    }
}
