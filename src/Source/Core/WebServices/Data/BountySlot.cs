using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a request for updating bounty slots.
    /// </summary>
    [Serializable]
    public sealed class BountySlot : BaseData {
        /// <summary>
        /// Initializes a new Bounty Slot Data.
        /// </summary>
        public BountySlot() { }

        /// <summary>
        /// The bounty slot's ID.
        /// </summary>
        [JsonProperty("slot_id")]
        public int SlotID {
            get { return ID; }
            set { ID = value; }
        }
        /// <summary>
        /// The time in which the slot is full.
        /// </summary>
        [JsonProperty("ready_by")]
        public long ReadyBy { get; set; }
        /// <summary>
        /// Whether the slot is full or not.
        /// </summary>
        [JsonProperty("is_full")]
        public bool IsFull { get; set; }
        /// <summary>
        /// Whether the slot is being decrypted or not.
        /// </summary>
        [JsonProperty("is_unlocking")]
        public bool IsDecrypting { get; set; }
        /// <summary>
        /// The bounty pack's ID.
        /// </summary>
        [JsonProperty("pack_id")]
        public int PackID { get; set; }
    }
}
