/*
 * Shows one loadout row: it sets the row title, then handles the primary and the secondary weapon.
 * For each, it finds the player's new and old weapon-type records, looks for a mod whose level
 * matches the new level, sets animator flags for level and mod upgrades, and passes everything to
 * the matching LoadoutWeaponEntry. The caller's leveled set is shared between rows and between the
 * two slots. The first slot to show a weapon type takes its old record and marks it, while later
 * slots compare the new record with itself and show no upgrade.
 */
#region

using System.Collections.Generic;
using Source.Core.WebServices.Data;
using SBM;
using TMPro;
using Source.Core.WebServices;
using UnityEngine;

#endregion

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class LoadoutEntry : SBMBehaviour
    {
        /// <summary>
        /// Animator bool names set directly in Populate.
        /// </summary>
        private const string PrimaryUpgradeParam = "PrimaryUpgrade";
        private const string SecondaryUpgradeParam = "SecondaryUpgrade";

        private const string PrimaryModUpgradeParam = "PrimaryModUpgrade";
        private const string SecondaryModUpgradeParam = "SecondaryModUpgrade";

        /// <summary>
        /// These are not set on this animator; each is handed to the matching weapon entry, which
        /// passes it on to its XP slider.
        /// </summary>
        private const string PrimaryLevelUpParam = "PrimaryLevelUp";
        private const string SecondaryLevelUpParam = "SecondaryLevelUp";


        #region SerializeFields

        [SerializeField]
        private TMP_Text _loadoutText;
        [SerializeField]
        private LoadoutWeaponEntry _primary;
        [SerializeField]
        private LoadoutWeaponEntry _secondary;
        [SerializeField]
        private Animator _animator;
        #endregion

        protected override void Awake()
        {
            base.Awake();
            if (_loadoutText == null)
                _logger.LogError("_loadoutText is null!");

            if (_primary == null)
                _logger.LogError("_primary is null!");

            if (_secondary == null)
                _logger.LogError("_secondary is null!");

            if (_animator == null)
                _logger.LogError("_animator is null!");
        }

        public void Populate(List<Weapon> allWeapons, HashSet<int> leveledWeaponTypes, string name, WeaponType primaryType, WeaponType secondaryType, Dictionary<int, PlayerWeaponType> oldWeaponTypes, PlayerWeaponType[] newWeaponTypes)
        {
            if (_loadoutText.text is not null)
                _loadoutText.text = name;

            if (_primary != null)
            {
                PlayerWeaponType primary = GetWeaponType(newWeaponTypes, primaryType.ID);

                PlayerWeaponType original;
                // First showing of this type: the baseline is the pre-round record, if the
                // dictionary has one. Marking it here makes any later row or slot with the same
                // type start from the new record instead.
                if (!leveledWeaponTypes.Contains(primaryType.ID))
                {
                    original = GetWeaponType(oldWeaponTypes, primaryType.ID);
                    leveledWeaponTypes.Add(primaryType.ID);
                }
                else
                {
                    //already Populated, primary came from the end
                    original = primary;
                }
                Weapon primaryMod = null;
                // With no new record there is no level to match, so no mod is looked up and the
                // mod flag ends up false.
                if (primary != null)
                    primaryMod = GetUnlockedMod(allWeapons, primaryType.ID, primary.LevelID);

                if (_animator != null)
                {
                    // An upgrade needs both records and a strictly higher new level. For example,
                    // old level 3 and new level 4 set the flag true, while a missing old record
                    // leaves it false.
                    bool primaryWeaponUpgrade = primary != null && original != null && primary.LevelID > original.LevelID;

                    _animator.SetBool(PrimaryUpgradeParam, primaryWeaponUpgrade);
                    _animator.SetBool(PrimaryModUpgradeParam, primaryMod is not null);
                }

                _primary.Populate(PrimaryLevelUpParam, primaryType, primaryMod, original, primary);
            }

            if (_secondary != null)
            {
                PlayerWeaponType secondary = GetWeaponType(newWeaponTypes, secondaryType.ID);

                PlayerWeaponType original;
                // Same rule as the primary slot; if primary and secondary share a type ID, the
                // secondary slot sees it already marked and shows no level change.
                if (!leveledWeaponTypes.Contains(secondaryType.ID))
                {
                    original = GetWeaponType(oldWeaponTypes, secondaryType.ID);
                    leveledWeaponTypes.Add(secondaryType.ID);
                }
                else
                {
                    //already Populated, secondary came from the end
                    original = secondary;
                }

                Weapon secondaryMod = null;
                if (secondary != null)
                    secondaryMod = GetUnlockedMod(allWeapons, secondaryType.ID, secondary.LevelID);

                if (_animator != null)
                {
                    bool secondaryWeaponUpgrade = secondary != null && original != null && secondary.LevelID > original.LevelID;

                    _animator.SetBool(SecondaryUpgradeParam, secondaryWeaponUpgrade);
                    _animator.SetBool(SecondaryModUpgradeParam, secondaryMod is not null);
                }

                _secondary.Populate(SecondaryLevelUpParam, secondaryType, secondaryMod, original, secondary);
            }
        }

        /// <summary>
        /// Linear search returning the first record with a matching ID, or null when none matches.
        /// </summary>
        private PlayerWeaponType GetWeaponType(PlayerWeaponType[] weaponTypes, int weaponTypeID)
        {
            PlayerWeaponType weaponType = null;
            for (int i = 0, count = weaponTypes.Length; i < count; ++i)
            {
                if (weaponTypes[i].ID == weaponTypeID)
                {
                    weaponType = weaponTypes[i];
                    break;
                }
            }

            return weaponType;
        }

        /// <summary>
        /// Returns null for a null dictionary or a missing key rather than throwing.
        /// </summary>
        private PlayerWeaponType GetWeaponType(Dictionary<int, PlayerWeaponType> weaponTypes, int weaponTypeID)
        {
            PlayerWeaponType weaponType = null;
            if (weaponTypes is not null && weaponTypes.ContainsKey(weaponTypeID))
            {
                weaponType = weaponTypes[weaponTypeID];
            }

            return weaponType;
        }

        /// <summary>
        /// Returns the first weapon in list order whose type ID and level both equal the arguments,
        /// or null. The caller reads a non-null result as a mod unlocked at that level.
        /// </summary>
        private static Weapon GetUnlockedMod(List<Weapon> weapons, int weaponTypeID, int level)
        {
            Weapon modWeapon = null;
            for (int i = 0, count = weapons.Count; i < count; ++i)
            {
                Weapon weapon = weapons[i];
                if (weapon.WeaponTypeID == weaponTypeID && weapon.Level == level)
                {
                    modWeapon = weapon;
                    break;
                }
            }

            return modWeapon;
        }
    }
}
