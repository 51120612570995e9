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
        /// The installer's transform, under the name SBM behaviours use.
        /// </summary>
        protected Transform _transform => transform;

        /// <summary>
        /// Adds this installer's bindings to <paramref name="container"/>.
        /// </summary>
        public virtual void InstallBindings(IContainer container)
        {
        }
    }
}
