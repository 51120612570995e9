namespace Source.Core.WebServices.Data {
    /// <summary>
    /// IDs that the game data uses with a fixed meaning.
    /// </summary>
    public static class DataServiceConstants {
        /// <summary>
        /// The stock weapon of a weapon type.
        /// </summary>
        public const int Weapon_Rarity_OriginalID = 0;
        public const int Weapon_Rarity_BaseID = 1;
        public const int Weapon_Rarity_RareID = 2;
        public const int Weapon_Rarity_EpicID = 3;
        public const int Weapon_Rarity_LegendaryID = 4;
    }
}
