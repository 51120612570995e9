/*
 * Immutable pair holding a primary and a secondary weapon.
 */
using System;
using NorviRio.Core;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public struct LoadoutInfo
    {
        public readonly Weapon PrimaryWeapon;
        public readonly Weapon SecondaryWeapon;

        public LoadoutInfo(Weapon primaryWeapon, Weapon secondaryWeapon)
        {
            // Both weapons are required. The exception message reports which of the two was null.
            if (primaryWeapon == null || secondaryWeapon == null)
            {
                throw new Exception(string.Format("primaryWeapon == null : {0} | secondaryWeapon == null : {1}",
                    primaryWeapon == null, secondaryWeapon == null));
            }

            PrimaryWeapon = primaryWeapon;
            SecondaryWeapon = secondaryWeapon;
        }
    }
}
