/*
 * Static helpers for weapon leveling and rarity colors. The XP helpers read WeaponGoals, a map
 * from level to goal, and treat XPRequired as a running total: progress within a level is found by
 * subtracting one level's value from another's. A level missing from the map counts as 0 XP.
 */
using Source.Core.Util;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Armory
{
    public static class WeaponUtils
    {
        /// <summary>
        /// Returns progress within the current level as a numerator and denominator. With goals {1:
        /// 0, 2: 100, 3: 250}, level 2 and 160 XP give 60/150. At max level 3 with 300 XP, the next
        /// goal falls back to level 3's own goal, giving 50/0. A level missing from the map gives
        /// xp/0, and a null type or null goals give 0/0.
        /// </summary>
        public static void CalculateDisplayXPForLevel(WeaponType weaponType, int weaponTypeLevel, int weaponTypeXP, out int numeratorXP, out int denominatorXP)
        {
            if (weaponType != null && weaponType.WeaponGoals != null)
            {
                var weaponGoals = weaponType.WeaponGoals;
                int currentLevelXPTarget = 0;
                int maxLevelXPTarget = 0;

                if (weaponGoals.ContainsKey(weaponTypeLevel))
                {
                    // If the player is at a valid level.
                    WeaponGoal knownLevelGoal = weaponGoals[weaponTypeLevel];
                    WeaponGoal nextLevelGoal;

                    if (weaponGoals.ContainsKey(weaponTypeLevel + 1))
                    {
                        // If the player is still leveling up we can use the specific level goals.
                        nextLevelGoal = weaponGoals[weaponTypeLevel + 1];
                    }
                    else
                    {
                        // If the player is at the max level, use the max level goal.
                        nextLevelGoal = knownLevelGoal;
                    }

                    // Calculate the currently earned XP.
                    currentLevelXPTarget = knownLevelGoal.XPRequired;
                    maxLevelXPTarget = nextLevelGoal.XPRequired;
                }

                numeratorXP = weaponTypeXP - currentLevelXPTarget;
                denominatorXP = maxLevelXPTarget - currentLevelXPTarget;
            }
            else
            {
                numeratorXP = 0;
                denominatorXP = 0;
            }
        }

        /// <summary>
        /// Maps a rarity ID to its card palette, with the Original and Base rarities both using
        /// Common. An unknown ID logs a warning when a logger is given and returns null, and null
        /// customColors returns null without logging.
        /// </summary>
        public static WeaponCardPalette RarityToColorPalette(CustomColors customColors, SBM.Logging.ISBMLog logger, int rarityID)
        {
            WeaponCardPalette weaponCardColors = null;

            if (customColors != null)
            {
                switch (rarityID)
                {
                    case DataServiceConstants.Weapon_Rarity_OriginalID: // fall through
                    case DataServiceConstants.Weapon_Rarity_BaseID:
                        {
                            weaponCardColors = customColors.Common;
                            break;
                        }
                    case DataServiceConstants.Weapon_Rarity_RareID:
                        {
                            weaponCardColors = customColors.Rare;
                            break;
                        }
                    case DataServiceConstants.Weapon_Rarity_EpicID:
                        {
                            weaponCardColors = customColors.Epic;
                            break;
                        }
                    case DataServiceConstants.Weapon_Rarity_LegendaryID:
                        {
                            weaponCardColors = customColors.Legendary;
                            break;
                        }
                    default:
                        {
                            if (logger != null)
                            {
                                logger.LogWarning("Unsupported rarity: " + rarityID);
                            }

                            weaponCardColors = null;
                            break;
                        }
                }
            }

            return weaponCardColors;
        }

        /// <summary>
        /// Returns the XP total needed to reach the given level, or 0 when that level has no goal.
        /// </summary>
        public static int GetLevelXP(WeaponType weaponType, int level)
        {
            int levelXP = 0;
            if (weaponType.WeaponGoals.ContainsKey(level))
            {
                levelXP = weaponType.WeaponGoals[level].XPRequired;
            }

            return levelXP;
        }

        /// <summary>
        /// Returns the next level's XP total, or the given level's own total when no next level
        /// exists, or else 0. With goals {1: 0, 2: 100, 3: 250}, level 2 gives 250 and level 3 also
        /// gives 250, matching GetLevelXP. WeaponXPView uses that match to detect max level.
        /// </summary>
        public static int GetXPToCompleteLevel(WeaponType weaponType, int level)
        {
            int xpToComplete = 0;
            int nextLevel = level + 1;
            if (weaponType.WeaponGoals.ContainsKey(nextLevel))
            {
                xpToComplete = weaponType.WeaponGoals[nextLevel].XPRequired;
            }
            else if (weaponType.WeaponGoals.ContainsKey(level))
            {
                xpToComplete = weaponType.WeaponGoals[level].XPRequired;
            }

            return xpToComplete;
        }
    }
}
