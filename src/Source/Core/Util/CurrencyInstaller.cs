/*
 * Registers the Currencies asset assigned in the inspector with the dependency injection container
 * as one shared instance, so every injected consumer receives the same object.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.Util
{
    public sealed class CurrencyInstaller : MonoInstaller
    {
        [SerializeField]
        private Currencies _currencies;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<Currencies>().AsSingle(_currencies);
        }
    }
}
