namespace Source.Game.UI.Gameplay.Reconnect
{
    using SBM.DependencyInjection.Installers;
    using SBM.DependencyInjection.Containers;
    using UnityEngine;
    using Source.Core.NeonService;

    /// <summary>
    /// Reaction UI installer. Configures what to be bound to the container.
    /// </summary>
    public sealed class ReconnectInstaller : MonoInstaller
    {
        [SerializeField]
        private ReconnectDialog _popUp;

        public override void InstallBindings(IContainer container)
        {
            container
                .Bind<ReconnectController>().AsSingle<ReconnectController>()
                .WithArguments(_popUp)
                .NonLazy();
        }
    }
}
