/*
 * Registers the player card in the container: the controller as a single, non-lazy instance, and
 * the view as the single instance taken from the serialized scene reference.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Overlay
{
    public sealed class PlayerCardInstaller : MonoInstaller
    {
        [SerializeField] private PlayerCardView _playerCardView;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<PlayerCardController>().AsSingle<PlayerCardController>().NonLazy();
            container.Bind<PlayerCardView>().AsSingle<PlayerCardView>(_playerCardView);
        }
    }
}
