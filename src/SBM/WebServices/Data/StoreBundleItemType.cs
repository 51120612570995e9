namespace SBM.WebServices.Data
{
    /// <summary>
    /// What a store bundle item grants (StoreBundleItemData.ItemTypeID holds its value).
    /// </summary>
    public enum StoreBundleItemType
    {
        Gold,
        Paragon,
        InGameGold,
        InGameParagon,
        WeaponMod,
        Blueprint,
        Perk,
        Avatar,
        Badge
    }
}
