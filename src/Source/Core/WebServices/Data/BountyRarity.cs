namespace Source.Core.WebServices.Data {
    /// <summary>
    /// The rarity of a bounty pack.
    /// </summary>
    public enum BountyRarity {
        Common = 1,
        Rare = 2,
        Epic = 3,
        Legendary = 4,
        Mythic = 5
    }
}
