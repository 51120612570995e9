namespace Source.Core.WebServices.Data {
    /// <summary>
    /// The values of a RarityID (compared with ints and used as switch cases).
    /// </summary>
    public static class Rarity {
        public const int Basic = DataServiceConstants.Weapon_Rarity_OriginalID;
        public const int Common = DataServiceConstants.Weapon_Rarity_BaseID;
        public const int Rare = DataServiceConstants.Weapon_Rarity_RareID;
        public const int Epic = DataServiceConstants.Weapon_Rarity_EpicID;
        public const int Legendary = DataServiceConstants.Weapon_Rarity_LegendaryID;
    }
}
