/*
 * Serves an end-of-round rewards view model from values typed into the Unity inspector, so the
 * rewards screen can run without playing a real round. The "old" inspector values feed
 * RoundEndStats: previous XP, level and weapon states, plus the valor change. The "new" values are
 * returned directly by Valor, LevelID, XP and WeaponTypes. NewBounty and Loadouts look data up in
 * the injected data service, so that service must be injected before either is read. Every getter
 * that calls a Get method builds a fresh object on each read, so later inspector edits show up on
 * the next read.
 */
using Source.Game.UI.Menus.Lobby.EndRound;
using UnityEngine;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using System.Linq;
using System.Collections.Generic;
using Source.Core.ZalbenexClientService;
using SBM;
using SBM.DependencyInjection;

namespace Source.Test.UI
{
    public sealed class TestEndRoundRewardsViewModel : SBMBehaviour, IEndRoundRewardsViewModel
    {
        [Header("Valor")]
        [SerializeField]
        private int _oldValor;

        [SerializeField]
        private int _newValor;

        [Header("Player Level")]
        [SerializeField]
        private int _oldLevel;

        [SerializeField]
        private int _newLevel;

        [SerializeField]
        private int _oldXP;

        [SerializeField]
        private int _newXP;

        [Header("Weapons")]
        [SerializeField]
        private TestLoadout[] _loadouts;

        [Header("Player Assets")]
        [SerializeField]
        private int _localPlayerAvatarID;

        [SerializeField]
        private int _localPlayerWeaponID;

        [Header("Bounty")]
        [SerializeField]
        private bool _hasBounty;

        [SerializeField]
        private bool _wonRound;

        [SerializeField]
        private bool _killedTarget;

        [SerializeField]
        private int _slotID;

        [SerializeField]
        private BountyRarity _bountyRarity;

        /// <summary>
        /// Set only through the injected DataService setter; GetNewBounty and GetLoadouts
        /// dereference it without a null check.
        /// </summary>
        private IDataService _dataService;

        [Inject]
        private IDataService DataService
        {
            set { _dataService = value; }
        }

        /// <summary>
        /// Built anew on every read from the inspector fields, so two reads return distinct
        /// objects.
        /// </summary>
        public RoundEndStats RoundEndStats
        {
            get { return GetRoundEndStats(); }
        }

        /// <summary>
        /// Returns the post-round total; the before/after difference is only exposed through
        /// RoundEndStats.ValorDelta.
        /// </summary>
        public int Valor
        {
            get { return _newValor; }
        }

        public int LevelID
        {
            get { return _newLevel; }
        }

        public int XP
        {
            get { return _newXP; }
        }

        /// <summary>
        /// Holds two entries per loadout, in loadout order, carrying the New* values of each
        /// weapon.
        /// </summary>
        public PlayerWeaponType[] WeaponTypes
        {
            get { return GetCurrentWeapons(); }
        }

        public int LocalPlayerAvatarID
        {
            get { return _localPlayerAvatarID; }
        }

        public int LocalPlayerWeaponID
        {
            get { return _localPlayerWeaponID; }
        }

        public BountySlot NewBounty
        {
            get { return GetNewBounty(); }
        }

        public NorviRio.Core.LoadoutInfo[] Loadouts
        {
            get { return GetLoadouts(); }
        }

        /// <summary>
        /// Before and after state of one weapon; the Old* fields feed GetPreviousWeapons and the
        /// New* fields feed GetCurrentWeapons.
        /// </summary>
        [System.Serializable]
        private sealed class TestWeapon
        {
            [SerializeField]
            public int WeaponID;

            [SerializeField]
            public int OldLevel;

            [SerializeField]
            public int NewLevel;

            [SerializeField]
            public int OldXP;

            [SerializeField]
            public int NewXP;

            [SerializeField]
            public int OldBlueprints;

            [SerializeField]
            public int NewBlueprints;
        }

        /// <summary>
        /// One configured pair of weapons; both slots are read unconditionally by every
        /// loadout-walking method.
        /// </summary>
        [System.Serializable]
        private sealed class TestLoadout
        {
            [SerializeField]
            public TestWeapon Primary;

            [SerializeField]
            public TestWeapon Secondary;
        }

        private RoundEndStats GetRoundEndStats()
        {
            RoundEndStats stats = new RoundEndStats();

            stats.HasBounty = _hasBounty;
            // Only two outcomes are produced here: an unticked _wonRound always reports a loss.
            stats.RoundResult = _wonRound ? RoundResult.VICTORY : RoundResult.LOSS;
            stats.KilledBounty = _killedTarget;
            stats.PreviousXP = _oldXP;
            stats.PreviousLevelID = _oldLevel;
            // For example, an old value of 120 and a new value of 150 give a delta of 30; if valor
            // dropped, the delta is negative.
            stats.ValorDelta = _newValor - _oldValor;
            stats.PreviousWeaponTypes = GetPreviousWeapons();

            return stats;
        }

        private BountySlot GetNewBounty()
        {
            // Fallback pack ID used when no pack of the chosen rarity exists; the error is logged,
            // but a slot is still returned.
            int bountyPackID = 1;

            // If several packs share the rarity, the order of Packs decides which one is used.
            Pack pack = _dataService.Packs.FirstOrDefault(p => p.Rarity == _bountyRarity);
            if(pack != null)
            {
                bountyPackID = pack.ID;
            }
            else
            {
                LogError("Couldn't find a pack with a rarity of: " + _bountyRarity);
            }

            return new BountySlot()
            {
                SlotID = _slotID,
                PackID = bountyPackID
            };
        }

        /// <summary>
        /// Skips any loadout whose primary or secondary ID is zero or negative, so the result can
        /// be shorter than _loadouts. For example, loadouts (3,7) and (5,0) yield one LoadoutInfo.
        /// </summary>
        private NorviRio.Core.LoadoutInfo[] GetLoadouts()
        {
            List<NorviRio.Core.LoadoutInfo> loadouts = new List<NorviRio.Core.LoadoutInfo>();
            for(int i = 0; i < _loadouts.Length; i++)
            {
                TestLoadout testLoadout = _loadouts[i];
                int primaryWeaponID = testLoadout.Primary.WeaponID;
                int secondaryWeaponID = testLoadout.Secondary.WeaponID;
                if(primaryWeaponID > 0 && secondaryWeaponID > 0)
                {
                    loadouts.Add(new NorviRio.Core.LoadoutInfo(_dataService.GetBaseWeapon(primaryWeaponID), _dataService.GetBaseWeapon(secondaryWeaponID)));
                }
            }

            return loadouts.ToArray();
        }

        /// <summary>
        /// Keyed by weapon ID, and the first occurrence wins. If weapon 3 appears in loadouts 0 and
        /// 1, the old values from loadout 0 are kept. Unlike GetLoadouts, IDs of zero are not
        /// filtered out.
        /// </summary>
        private Dictionary<int, PlayerWeaponType> GetPreviousWeapons()
        {
            Dictionary<int, PlayerWeaponType> weaponDatas = new Dictionary<int, PlayerWeaponType>();
            for(int i = 0; i < _loadouts.Length; i++)
            {
                TestLoadout loadout = _loadouts[i];

                int primaryWeaponID = loadout.Primary.WeaponID;
                int secondaryWeaponID = loadout.Secondary.WeaponID;
                if(!weaponDatas.ContainsKey(primaryWeaponID))
                {
                    weaponDatas.Add(primaryWeaponID, new PlayerWeaponType()
                    {
                        ID = primaryWeaponID,
                        BluePrintsCollected = loadout.Primary.OldBlueprints,
                        LevelID = loadout.Primary.OldLevel,
                        XP = loadout.Primary.OldXP
                    });
                }

                if(!weaponDatas.ContainsKey(secondaryWeaponID))
                {
                    weaponDatas.Add(secondaryWeaponID, new PlayerWeaponType()
                    {
                        ID = secondaryWeaponID,
                        BluePrintsCollected = loadout.Secondary.OldBlueprints,
                        LevelID = loadout.Secondary.OldLevel,
                        XP = loadout.Secondary.OldXP
                    });
                }
            }

            return weaponDatas;
        }

        /// <summary>
        /// The primary weapon goes at index 2i and the secondary at 2i+1, with no de-duplication
        /// and no ID filter. For example, two loadouts give four entries even if they share a
        /// weapon.
        /// </summary>
        private PlayerWeaponType[] GetCurrentWeapons()
        {
            PlayerWeaponType[] weaponDatas = new PlayerWeaponType[_loadouts.Length * 2];
            for(int i = 0; i < _loadouts.Length; i++)
            {
                TestLoadout loadout = _loadouts[i];
                weaponDatas[i * 2] = new PlayerWeaponType()
                {
                    ID = loadout.Primary.WeaponID,
                    BluePrintsCollected = loadout.Primary.NewBlueprints,
                    LevelID = loadout.Primary.NewLevel,
                    XP = loadout.Primary.NewXP
                };

                weaponDatas[i * 2 + 1] = new PlayerWeaponType()
                {
                    ID = loadout.Secondary.WeaponID,
                    BluePrintsCollected = loadout.Secondary.NewBlueprints,
                    LevelID = loadout.Secondary.NewLevel,
                    XP = loadout.Secondary.NewXP
                };
            }

            return weaponDatas;
        }
    }
}
