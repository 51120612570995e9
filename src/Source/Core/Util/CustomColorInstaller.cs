/*
 * Binds the CustomColors asset assigned in the inspector in the dependency injection container as
 * a single shared instance, which is handed to every consumer.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.Util
{
    public sealed class CustomColorInstaller : MonoInstaller
    {
        [SerializeField]
        private CustomColors _customColors;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<CustomColors>().AsSingle(_customColors);
        }
    }
}
