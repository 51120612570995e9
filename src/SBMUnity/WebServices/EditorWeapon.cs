using System;

namespace SBMUnity.WebServices
{
    /// <summary>
    /// The web service's weapon record as edited on a WeaponContainer asset; no member is read in this build.
    /// </summary>
    [Serializable]
    public class EditorWeapon
    {
    }
}
