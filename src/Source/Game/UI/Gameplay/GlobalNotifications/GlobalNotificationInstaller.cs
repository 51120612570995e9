/*
 * Registers a single GlobalNotifications instance, created eagerly, using the two text widgets
 * assigned in the Unity inspector.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.GlobalNotifications
{
    public sealed class GlobalNotificationInstaller : MonoInstaller
    {
        [SerializeField]
        private GlobalNotificationText _text1 = null;

        [SerializeField]
        private GlobalNotificationText _text2 = null;

        public override void InstallBindings(IContainer container)
        {
            container
                .Bind<GlobalNotifications>()
                .AsSingle<GlobalNotifications>()
                .WithArguments(_text2, _text1)
                .NonLazy();
        }
    }
}
