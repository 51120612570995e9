/*
 * Binds one shared ClanRosterEntryFactory in the container. It is built from the serialized entry
 * prefab with an initial size of 0 instead of the constructor's default of 10.
 */
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanRosterEntryFactoryInstaller : MonoInstaller
    {
        [SerializeField] private ClanRosterEntry _clanEntry;

        #region Public Methods
        public override void InstallBindings(IContainer container)
        {
            container.Bind<ClanRosterEntryFactory>().AsSingle().WithArguments(_clanEntry, 0);
        }
        #endregion
    }
}
