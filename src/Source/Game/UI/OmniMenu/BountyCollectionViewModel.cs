/*
 * Sits between the bounty menu and the player cache and client API. Slot lookups come from the
 * cache. Unlock and collect calls go to the API with the caller's callback passed through
 * unchanged. SetBountyOpenContext turns a collect response's inventory updates into the box
 * rarity, reward type and reward ID for the bounty open screen. IsActionable reports whether any
 * chest is ready to collect according to server time.
 */
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.BountyBoxOpen;
using System;

namespace Source.Game.UI.OmniMenu
{
    public sealed class BountyCollectionViewModel : IBountyCollectionViewModel, IInitialize, IDisposable
    {
        #region Component refs

        private IPlayerCache _playerCache;
        private IClientAPIService _api;
        private ISBMLog _logger;
        private IBountyOpenContext _context;
        private Pathing _pathing;
        private IDataService _dataService;

        #endregion Component refs

        [Inject]
        private IPlayerCache PlayerCache { set { _playerCache = value; } }

        [Inject]
        private IClientAPIService API { set { _api = value; } }

        [Inject]
        private ISBMLog Logger { set { _logger = value; } }

        [Inject]
        private IBountyOpenContext Context { set { _context = value; } }

        [Inject]
        private Source.Core.Caches.Pathing Pathing { set { _pathing = value; } }

        [Inject]
        private Source.Core.WebServices.IDataService DataService { set { _dataService = value; } }

        [Inject]
        private ServerTime ServerTime { get; set; }

        #region Data Accessors

        /// <summary>
        /// Reads paragon from the cached profile on every access.
        /// </summary>
        public int PlayerParagon { get { return _playerCache.UserData.Profile.Paragon; } }

        /// <summary>
        /// Always false when server time is unavailable. The ready test is now &gt;= ReadyBy, so a
        /// slot with ReadyBy 500 counts as ready at now 500.
        /// </summary>
        public bool IsActionable
        {
            get
            {
                bool scheduleNotifications = false;

                long now;
                bool gotTime = ServerTime.TryGetServerTime(out now);

                if (gotTime == true)
                {
                    BountySlot[] bountySlots = _playerCache.UserData.BountySlots;
                    for (int i = 0; i < bountySlots.Length; ++i)
                    {
                        if (bountySlots[i].IsFull == true && bountySlots[i].IsDecrypting == true && now >= bountySlots[i].ReadyBy)
                        {
                            scheduleNotifications = true;
                            break;
                        }
                    }
                }

                return scheduleNotifications;
            }
        }
        #endregion Data Accessors

        /// <summary>
        /// Missing dependencies are only logged. Nothing stops later calls from using them.
        /// </summary>
        public void Initialize()
        {
            if (_playerCache == null)
            {
                _logger.LogError("_playerCache is null!");
            }

            if (_api == null)
            {
                _logger.LogError("_api is null!");
            }

            if (_context == null)
            {
                _logger.LogError("_context is null!");
            }

            if (_pathing == null)
            {
                _logger.LogError("_pathing is null!");
            }
        }

        /// <summary>
        /// Only the cache, API and logger references are cleared.
        /// </summary>
        public void Dispose()
        {
            _playerCache = null;
            _api = null;
            _logger = null;
        }

        public BountySlot GetBountySlot(int slotID)
        {
            return _playerCache.GetBountySlot(slotID);
        }

        public void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete)
        {
            _api.UnlockBounty(slotID, onUnlockBountyComplete);
        }

        public void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete)
        {
            _api.CollectBounty(slotID, onCollectBountyComplete);
        }

        public void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete)
        {
            _api.CollectBountyWithCurrency(slotID, onCollectBountyWithCurrencyComplete);
        }

        /// <summary>
        /// Sets the box rarity from the pack, then scans the updates in order. The first path whose
        /// leading token is an array element and whose second token names a matching field becomes
        /// the reward. For example, tokens perks with an Id and then blueprints_collected give
        /// PerkBlueprint with that Id. The return value tells the caller whether to open the reward
        /// screen.
        /// </summary>
        public bool SetBountyOpenContext(int packID, InventoryUpdate[] updates)
        {
            bool validReward = false;

            var pack = _dataService.GetPack(packID);
            if( pack != null )
            {
                _context.BoxRarity = pack.Rarity;
            }
            else
            {
                _logger.LogError("PackID not found: " + packID);
            }

            // The updates array must be non-null. The scan stops at the first recognised reward.
            for(int i = 0; i < updates.Length; i++)
            {
                var pathTokens = _pathing.Pathify(updates[i].Path);
                // Paths need at least two tokens, and the first must carry an array Id, which is
                // used as the reward ID.
                if (pathTokens.Length > 1 && pathTokens[0].IsArray)
                {
                    if (pathTokens[0].Identifier == "badges" && pathTokens[1].Identifier == "is_owned")
                    {
                        validReward = true;
                        _context.RewardType = BountyRewardType.Badge;
                        _context.RewardID = pathTokens[0].Id;
                        break;
                    }
                    else if (pathTokens[0].Identifier == "weapon_types" && pathTokens[1].Identifier == "blueprints_collected")
                    {
                        validReward = true;
                        _context.RewardType = BountyRewardType.WeaponBlueprint;
                        _context.RewardID = pathTokens[0].Id;
                        break;
                    }
                    else if (pathTokens[0].Identifier == "perks" && pathTokens[1].Identifier == "blueprints_collected")
                    {
                        validReward = true;
                        _context.RewardType = BountyRewardType.PerkBlueprint;
                        _context.RewardID = pathTokens[0].Id;
                        break;
                    }
                    else if(pathTokens[0].Identifier == "weapons" && pathTokens[1].Identifier == "amount" )
                    {
                        var weapon = _dataService.GetWeapon(pathTokens[0].Id);
                        if( weapon != null )
                        {
                            // A weapon with RarityID 0 counts as stock and is not a reward, so
                            // scanning continues with the next update.
                            bool isStock = weapon.RarityID == 0;
                            
                            if (isStock == false)
                            {
                                validReward = true;
                                _context.RewardType = BountyRewardType.Mod;
                                _context.RewardID = pathTokens[0].Id;
                                break;
                            }
                        }
                        else
                        {
                            _logger.LogError($"Invalid WeaponID: {pathTokens[0].Id}");
                        }
                    }
                }
            }

            // When nothing matched, every update's path and amount is logged in one message so the
            // unparsed award can be inspected.
            if(validReward == false )
            {
                string error = "Could not parse a bounty award, Updates:";

                for (int i = 0; i < updates.Length; ++i)
                {
                    error += $"\n{i}: {updates[i].Path} = {updates[i].Amount}";
                }

                _logger.LogError(error);
            }
            
            return validReward;
        }
    }
}
