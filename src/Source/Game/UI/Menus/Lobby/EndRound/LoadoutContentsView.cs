/*
 * Fills the end-of-round loadout panel by pairing each serialized LoadoutEntry with the loadout at
 * the same index and handing it the weapon list from the injected data service. One set of leveled
 * weapon type IDs is shared by every entry in a Populate call. A weapon type that appears in
 * several loadouts is therefore compared with its pre-round level only in the first entry that
 * shows it.
 */
#region

using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.UI.Menus.Lobby;
using SBM;
using SBM.DependencyInjection;
using System.Collections.Generic;
using UnityEngine;
using NorviRio.Core;

#endregion

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class LoadoutContentsView : SBMBehaviour, IInitialize
    {
        #region Private Fields
        private const string LoadoutPrefix = "LOADOUT ";

        [SerializeField] private LoadoutEntry[] _entries;

        private IDataService _dataService;
        #endregion

        #region Injections

        [Inject]
        public IDataService DataService
        {
            set { _dataService = value; }
        }

        #endregion

        #region IInitialize

        public void Initialize()
        {
            if (_dataService is null)
                LogError("_dataService is null!");
        }

        #endregion

        #region OnDestroy

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _dataService = null;
        }

        #endregion

        public void Populate(LoadoutInfo[] loadouts, Dictionary<int, PlayerWeaponType> oldWeaponTypes, PlayerWeaponType[] newWeaponTypes, int newRank)
        {
            if (_entries is not null && loadouts is not null)
            {
                // Only as many entries as both arrays allow are filled; with 4 entries and 3
                // loadouts, the fourth entry is left untouched.
                int entryCount = Mathf.Min(_entries.Length, loadouts.Length);
                HashSet<int> leveledWeaponTypes = new HashSet<int>();
                for (int i = 0; i < entryCount; ++i)
                {
                    // Names are 1-based: index 0 gives "LOADOUT 1".
                    string loadoutName = LoadoutPrefix + (i + 1);
                    WeaponType primary = loadouts[i].PrimaryWeapon.WeaponType;
                    WeaponType secondary = loadouts[i].SecondaryWeapon.WeaponType;
                    if (primary != null && secondary != null)
                    {
                        _entries[i].Populate(_dataService.Weapons, leveledWeaponTypes, loadoutName, primary, secondary, oldWeaponTypes, newWeaponTypes);
                    }
                }
            }
        }
    }
}
