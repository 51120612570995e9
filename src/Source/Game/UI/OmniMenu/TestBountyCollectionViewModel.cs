/*
 * Stands in for a bounty-collection view model by answering from inspector-configured slots rather
 * than a server. Initialize pins ServerTime to a fixed timestamp. The runtime slots are built
 * lazily on the first slot query: each unlock time is offset from that timestamp, and each pack ID
 * comes from the first data-service pack with the slot's rarity. Collect and unlock calls change
 * the slot flags and then call the handler at once with a prebuilt response. An inspector flag
 * makes currency collection report failure.
 */
using Source.Game.UI.Menus.BountyBoxOpen;
using Newtonsoft.Json;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.User;
using System;
using System.Linq;
using UnityEngine;

namespace Source.Game.UI.OmniMenu
{
    public sealed class TestBountyCollectionViewModel : SBMBehaviour, IBountyCollectionViewModel
    {
        /// <summary>
        /// Inspector-editable slot description, turned into a BountySlot by InitializeRuntimeSlots.
        /// </summary>
        [Serializable]
        private sealed class TestBountySlot
        {
            [SerializeField]
            public int SlotID;

            /// <summary>
            /// Offset in seconds added to ServerStartTime to form the slot's ReadyBy.
            /// </summary>
            [SerializeField]
            public long SecondsToUnlock;

            [SerializeField]
            public bool IsFull;

            [SerializeField]
            public bool IsDecrypting;

            [SerializeField]
            public BountyRarity Rarity;
        }

        /// <summary>
        /// Timestamp written to ServerTime in Initialize and used as the base of every ReadyBy. For
        /// example, SecondsToUnlock 60 gives ReadyBy 9061, which is 60 after the pinned server
        /// time.
        /// </summary>
        const int ServerStartTime = 9001;

        [SerializeField]
        int _playerParagon;

        /// <summary>
        /// When true, CollectBountyWithCurrency answers with a 400 failure instead of success.
        /// </summary>
        [SerializeField]
        bool _showOutOfMoneyError;

        [SerializeField]
        TestBountySlot[] _slots;


        [SerializeField]
        private bool _isActionable;

        ServerTime _serverTime;

        IBountyOpenContext _bountyOpenContext;
        IDataService _dataService;

        /// <summary>
        /// Null until the first slot query, which builds it from _slots. Later inspector edits to
        /// _slots are not picked up.
        /// </summary>
        BountySlot[] _runtimeSlots = null;


        [Inject]
        ServerTime ServerTime { set { _serverTime = value; } }

        [Inject]
        IBountyOpenContext BountyOpenContext { set { _bountyOpenContext = value; } }

        [Inject]
        IDataService DataService { set { _dataService = value; } }

        public int PlayerParagon
        {
            get { return _playerParagon; }
        }

        public bool IsActionable
        {
            get { return _isActionable; }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        void InitializeRuntimeSlots()
        {
            // Needs _slots and the injected data service, because it reads _dataService.Packs.
            _runtimeSlots = new BountySlot[_slots.Length];

            for (int i = 0; i < _slots.Length; ++i)
            {
                // Pack ID 1 is kept, and an error logged, when no pack has the slot's rarity.
                int packID = 1;

                Pack firstPack = _dataService.Packs.FirstOrDefault(p => p.Rarity == _slots[i].Rarity);

                if (firstPack != null)
                {
                    packID = firstPack.ID;
                }
                else
                {
                    this.LogError("Couldn't find a pack with a rarity of: " + _slots[i].Rarity);
                }

                _runtimeSlots[i] = new BountySlot()
                {
                    SlotID = _slots[i].SlotID,
                    ReadyBy = ServerStartTime + _slots[i].SecondsToUnlock,
                    IsFull = _slots[i].IsFull,
                    IsDecrypting = _slots[i].IsDecrypting,
                    PackID = packID
                };
            }
        }

        public void Initialize()
        {
            // Pinning server time makes ReadyBy values compare against a known present.
            _serverTime.ServerTimestamp = ServerStartTime;

            if (_bountyOpenContext == null)
            {
                _logger.LogError("_bountyOpenContext is null!");
            }
        }

        public void Dispose()
        {
            _bountyOpenContext = null;
        }

        public BountySlot GetBountySlot(int slotID)
        {
            if (_runtimeSlots == null)
            {
                InitializeRuntimeSlots();
            }

            // Returns null for an ID that no slot has.
            var slot = _runtimeSlots.FirstOrDefault(s => s.SlotID == slotID);

            return slot;
        }

        public void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete)
        {
            if (_runtimeSlots == null)
            {
                InitializeRuntimeSlots();
            }

            var slot = _runtimeSlots.FirstOrDefault(s => s.SlotID == slotID);

            if (slot != null)
            {
                // An unknown slot ID still gets a success response below.
                slot.IsFull = false;
                slot.IsDecrypting = false;
            }

            if (onCollectBountyComplete != null)
            {
                var response = new UnlockBountyResponse();

                // Marks the response successful with status 200. The handler runs synchronously,
                // before this method returns.
                response.Initialize(true, 200);

                onCollectBountyComplete(response);
            }
        }

        public void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete)
        {
            if (_runtimeSlots == null)
            {
                InitializeRuntimeSlots();
            }

            var slot = _runtimeSlots.FirstOrDefault(s => s.SlotID == slotID);

            // The slot is cleared even when the out-of-money branch below reports failure.
            if (slot != null)
            {
                slot.IsFull = false;
                slot.IsDecrypting = false;
            }

            if (_showOutOfMoneyError == false)
            {
                if (onCollectBountyWithCurrencyComplete != null)
                {
                    var response = new UnlockBountyResponse();

                    response.Initialize(true, 200);

                    onCollectBountyWithCurrencyComplete(response);
                }
            }
            else
            {
                if (onCollectBountyWithCurrencyComplete != null)
                {
                    // The failure carries a message and status 400 for the caller's error display.
                    var response = new UnlockBountyResponse()
                    {
                        Error = new ErrorResponse() { Message = "Not enough paragon to unlock the bounty box." }
                    };

                    response.Initialize(false, 400);

                    onCollectBountyWithCurrencyComplete(response);
                }
            }
        }

        public void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete)
        {
            if (_runtimeSlots == null)
            {
                InitializeRuntimeSlots();
            }

            var slot = _runtimeSlots.FirstOrDefault(s => s.SlotID == slotID);

            if (slot != null)
            {
                // Unlocking only starts decrypting; IsFull is left set.
                slot.IsDecrypting = true;
            }

            if (onUnlockBountyComplete != null)
            {
                var response = new UnlockBountyResponse();

                response.Initialize(true, 200);

                onUnlockBountyComplete(response);
            }
        }

        public bool SetBountyOpenContext(int packID, InventoryUpdate[] updates)
        {
            // Ignores its arguments and stores nothing.
            return true;
        }
    }
}
