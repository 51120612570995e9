/*
 * Binds InGameRespawn as one non-lazy instance, so its signal subscriptions exist from install.
 * The serialized text and animator are passed as constructor arguments, and the container supplies
 * the other parameters.
 */
using SBM.DependencyInjection.Installers;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.InGameRespawn
{
    public sealed class InGameRespawnInstaller : MonoInstaller
    {
        // Serialized fields
        [SerializeField] private TextMeshProUGUI _respawnText;
        [SerializeField] private Animator _animator;

        /// <inheritdoc cref="MonoInstaller.InstallBindings" />
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            container.Bind<Source.Game.UI.Gameplay.InGameRespawn.InGameRespawn>().AsSingle<Source.Game.UI.Gameplay.InGameRespawn.InGameRespawn>()
                .WithArguments(_respawnText, _animator).NonLazy();
        }
    }
}
