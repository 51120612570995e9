using UnityEngine;
using UnityEngine.EventSystems;

using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;

namespace Source.Game.UI
{
    /// <summary>
    /// Installer class that installs the UI EventSystem Binding
    /// </summary>
    public sealed class EventSystemInstaller : MonoInstaller
    {
        #region Fields

        [SerializeField]
        private EventSystem _eventSystem;

        #endregion // Fields

        #region Installer

        /// <summary>
        /// Installer class that binds and sets up the Event System.
        /// </summary>
        /// <param name="container">Container to Install onto</param>
        public override void InstallBindings(IContainer container)
        {
            // The inspector-assigned instance is bound as the single shared EventSystem. Nothing
            // here checks that it is assigned before binding.
            container
                .Bind<EventSystem>()
                .AsSingle<EventSystem>(_eventSystem);
        }
        #endregion // Instaler
    }
}
