namespace Source.Core.WebServices.Data {
    /// <summary>
    /// The kind of deed a directive counts.
    /// </summary>
    public enum DirectiveArchetype {
        Journeyman,
        Champion,
        Ally,
        Commander,
        Soldier
    }
}
