/*
 * Turns the injected client service, loadouts, player cache and round stats into the values the
 * rewards screen reads. Profile values and local player IDs are read from their sources on each
 * access, not stored here. NewBounty compares the cache's current bounty slots with the snapshot
 * in RoundEndStats to find the slot that was filled this round. Initialize only logs injections
 * that are missing, and Dispose clears every reference.
 */
using NorviRio.Core;
using Source.Core.Caches;
using Source.Core.ZalbenexClientService;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using System;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class EndRoundRewardsViewModel : IEndRoundRewardsViewModel, IInitialize, IDisposable
    {
        private IZalbenexClientService _clientService = null;
        private ZalbenexClientLoadouts _clientLoadouts = null;
        private IPlayerCache _playerCache = null;
        private RoundEndStats _roundStats = null;
        private ISBMLog _logger = null;

        [Inject]
        private IZalbenexClientService ZalbenexClientService
        {
            set => _clientService = value;
        }

        [Inject]
        private ZalbenexClientLoadouts ZalbenexClientLoadouts
        {
            set { _clientLoadouts = value; }
        }

        [Inject]
        private IPlayerCache PlayerCache
        {
            set => _playerCache = value;
        }

        [Inject]
        private RoundEndStats RoundStats
        {
            set => _roundStats = value;
        }

        [Inject]
        private ISBMLog Logger
        {
            set => _logger = value;
        }

        public RoundEndStats RoundEndStats => _roundStats;

        /// <summary>
        /// This is recomputed on every read, so repeated reads scan the slots again.
        /// </summary>
        public BountySlot NewBounty => GetFilledBountySlot();

        public int LevelID => _playerCache.UserData.Profile.LevelID;

        public int XP => _playerCache.UserData.Profile.XP;

        public int Valor => _playerCache.UserData.Profile.Valor;

        public PlayerWeaponType[] WeaponTypes => _playerCache.UserData.WeaponTypes;

        public int LocalPlayerAvatarID => _clientService.LocalPlayer.AvatarID;

        public int LocalPlayerWeaponID => _clientService.LocalPlayer.PrimaryWeaponID;

        public LoadoutInfo[] Loadouts => _clientLoadouts.LocalPlayerLoadout;

        public void Initialize()
        {
            if (_clientService == null)
            {
                _logger.LogError("_clientService is null!");
            }

            if (_clientLoadouts == null)
            {
                _logger.LogError("_clientLoadouts is null!");
            }

            if (_playerCache == null)
            {
                _logger.LogError("_playerCache is null!");
            }

            if (_roundStats == null)
            {
                _logger.LogError("_roundStats is null!");
            }

            if (_logger == null)
            {
                _logger.LogError("_logger is null!");
            }
        }

        public void Dispose()
        {
            _clientService = null;
            _clientLoadouts = null;
            _playerCache = null;
            _roundStats = null;
            _logger = null;
        }

        /// <summary>
        /// Slots 1 to 3 are checked in order, and the first one that is full now but was not full
        /// in PreviousBounties is returned. For example, if slot 1 is unchanged and slot 2 has just
        /// been filled, slot 2 is returned. The result is null when no slot changed.
        /// </summary>
        private BountySlot GetFilledBountySlot()
        {
            BountySlot newFilledSlot = null;

            for (int i = 1; i <= 3; i++)
            {
                BountySlot slot = _playerCache.GetBountySlot(i);

                // PreviousBounties is indexed by the same 1-based slot number, so it needs entries
                // at indices 1 to 3.
                if (slot.IsFull && !_roundStats.PreviousBounties[i].IsFull)
                {
                    newFilledSlot = slot;
                    break;
                }
            }

            return newFilledSlot;
        }
    }
}
