using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a rarity data that describes the user's total weapon progression.
    /// </summary>
    [Serializable]
    public sealed class PlayerWeaponRarityData {
        /// <summary>
        /// Initializes a new Player Weapon Rarity Data.
        /// </summary>
        /// <param name="rarityID">The rarity ID.</param>
        /// <param name="count">The rarity count.</param>
        /// <param name="maxMods">The max-mod amount.</param>
        public PlayerWeaponRarityData(int rarityID, int count, int maxMods) {
            RarityID = rarityID;
            Count = count;
            MaxNumberOfMods = maxMods;
        }

        /// <summary>
        /// The rarity's ID.
        /// </summary>
        public int RarityID { get; set; }
        /// <summary>
        /// The number of weapons.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// The number of weapons with the max number of mods.
        /// </summary>
        public int MaxNumberOfMods { get; set; }
    }
}
