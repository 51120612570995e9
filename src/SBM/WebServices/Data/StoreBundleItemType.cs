namespace SBM.WebServices.Data {
    /// <summary>
    /// The kinds of store bundle items (StoreBundleItemData.ItemTypeID); Gold and Paragon also name
    /// the currency a bundle is bought with.
    /// </summary>
    public enum StoreBundleItemType {
        Gold = 1,
        Paragon = 2,
        InGameGold = 3,
        InGameParagon = 4,
        WeaponMod = 5,
        Blueprint = 6,
        Perk = 7,
        Avatar = 8,
        Badge = 9
    }
}
