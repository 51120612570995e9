/*
 * Registers Photographer in the container from the prefab assigned in the inspector, marking the
 * binding NonLazy.
 */
namespace Source.Game.UI.PhotoStudio
{
    using UnityEngine;
    using SBM.DependencyInjection.Containers;
    using SBM.DependencyInjection.Installers;

    public sealed class PhotographerInstaller : MonoInstaller
    {
        [SerializeField]
        private Photographer _photographer = null;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<Photographer>().AsPrefab<Photographer>(_photographer, true).NonLazy();
        }
    }
}
