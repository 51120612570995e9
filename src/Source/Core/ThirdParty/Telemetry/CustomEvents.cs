/*
 * Telemetry event names for game clients; the string value is the identifier, and several values
 * are shorter codes than their constant names.
 */
using UnityEngine;
namespace Source.Core.ThirdParty.Telemetry
{
    /// <summary>
    /// List of events to send via telemetry from Game Clients
    /// </summary>
    public static class CustomEvents
    {
        public const string BOOT = "BOOT";

        public const string SCENE = "SCENE";

        public const string SPAWN = "SPAWN";

        public const string KILL = "KILL";

        public const string DEATH = "DEATH";

        /// <summary>
        /// MATCH_END and MATCH_RESULT share a prefix and differ only in the last letter, E versus
        /// R.
        /// </summary>
        public const string MATCH_END = "MATCH_E";

        public const string MATCH_RESULT = "MATCH_R";

        public const string BOUNTY = "BOUNTY";

        public const string BOUNTY_HAD = "B_HAD";

        public const string BOUNTY_KILLED = "B_KILL";

        public const string PLAYER = "PLAYER";

        public const string PLAYER_LVL_UP = "P_LVL_UP";

        public const string WEAPON_TYPE_LVL_UP = "W_T_LVL_UP";

        /// <summary>
        /// These three use mixed-case names and values, unlike the upper-case constants around
        /// them.
        /// </summary>
        public const string PurchaseInit = "Purch_Init";
        public const string PurchaseFailed = "Purch_Failed";
        public const string PurchaseRedeem = "Purch_Redeem";

        public const string PLAY_PRESSED = "PLAY_PRESSED";

        public const string UNLOCK_WEAPON_TYPE = "W_T_UNLOCK";

        public const string COLLECT_DIRECTIVE = "DIR_COLLECT";

        public const string COLLECT_CHALLENGE = "CHA_COLLECT";

        public const string MOD_CRAFT = "MOD_CRAFT";

        public const string MOD_RECYCLE = "MOD_RECYCLE";

        /// <summary>
        /// Distinct from P_LVL_UP and W_T_LVL_UP above, so player, weapon-type and general
        /// level-ups stay separate events.
        /// </summary>
        public const string LEVEL_UP = "LVL_UP";
    }
}
