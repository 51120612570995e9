/*
 * Binds ControllerInput as one shared instance, marked non-lazy so it is created with the
 * container, not on first request.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public static class ControllerInstaller
    {
        public static void InstallBindings(IContainer container)
        {
            container.Bind<ControllerInput>().AsSingle().NonLazy();
        }
    }
}
