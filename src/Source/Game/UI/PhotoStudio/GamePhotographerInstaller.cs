/*
 * Registers GamePhotographer in the container from the prefab assigned in the inspector, marking
 * the binding NonLazy.
 */
namespace Source.Game.UI.PhotoStudio
{
    using UnityEngine;
    using SBM.DependencyInjection.Containers;
    using SBM.DependencyInjection.Installers;

    public sealed class GamePhotographerInstaller : MonoInstaller
    {
        [SerializeField]
        private GamePhotographer _photographer = null;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<GamePhotographer>().AsPrefab<GamePhotographer>(_photographer, true).NonLazy();
        }
    }
}
