namespace Source.Core.Util
{
    /// <summary>
    /// Configuration contract for various assets to load
    /// i.e. Detail, HUD Sprites, Materials by Team, 
    /// </summary>
    public enum AssetType
    {
        /// <summary>
        /// Values are implicit from zero in declared order. Inserting an entry renumbers those
        /// after it.
        /// </summary>
        PrefabLowRes,
        PrefabHighRes,
        MaterialLowRes,
        MaterialTeamOne,
        MaterialTeamTwo,
        MaterialHighRes,
        MaterialHighResIBL,
        Outline,
        HUDSpriteAtlas,
        CardEffect
    }
}
