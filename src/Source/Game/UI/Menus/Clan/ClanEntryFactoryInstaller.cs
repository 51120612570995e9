/*
 * Registers one shared ClanEntryFactory in the container, built from the serialized ClanEntry
 * prefab with an initial size of 0 instead of the default 10.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanEntryFactoryInstaller : MonoInstaller
    {
        [SerializeField]
        private ClanEntry _clanEntry;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<ClanEntryFactory>().AsSingle<ClanEntryFactory>()
                .WithArguments(_clanEntry, 0);
        }
    }
}
