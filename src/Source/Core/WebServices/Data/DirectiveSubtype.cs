namespace Source.Core.WebServices.Data {
    /// <summary>
    /// What a directive's requirement object (RequirementObjID) is.
    /// </summary>
    public enum DirectiveSubtype {
        None,
        GameModeType,
        WeaponAffiliation,
        WeaponType,
        DamageType
    }
}
