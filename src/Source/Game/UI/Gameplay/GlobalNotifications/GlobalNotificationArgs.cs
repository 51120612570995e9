/*
 * Holds the read-only data for one global notification: its type, the player concerned, and
 * optional kill details (instigator, streak) or a powerup pickup kind. The two short constructors
 * forward to the full one and fill the slots they skip with null, -1 or SpawnItemType.None.
 */
using NorviRio.Core;

namespace Source.Game.UI.Gameplay.GlobalNotifications
{
    public class GlobalNotificationArgs
    {
        public readonly GlobalNotificationType Type;
        public readonly BasePlayerController   Player  = null;

        // for kill
        public readonly BasePlayerController Instigator = null;
        /// <summary>
        /// Stays -1 when no streak is supplied, both by default and from the pickup constructor.
        /// </summary>
        public readonly int                  CurrentStreak;

        // for powerup
        public readonly SpawnItemType PickupType;

        /// <summary>
        /// Powerup form: instigator becomes null and streak -1.
        /// </summary>
        public GlobalNotificationArgs(
            GlobalNotificationType type,
            BasePlayerController   player,
            SpawnItemType          pickupType)
            : this(type, player, null, -1, pickupType)
        {

        }

        /// <summary>
        /// Streak form: instigator becomes null and pickup None; an int third argument selects this
        /// overload.
        /// </summary>
        public GlobalNotificationArgs(
            GlobalNotificationType type,
            BasePlayerController   player,
            int                    currentStreak)
            : this(type, player, null, currentStreak, SpawnItemType.None)
        {

        }

        public GlobalNotificationArgs(
            GlobalNotificationType type,
            BasePlayerController   player          = null,
            BasePlayerController   instigator      = null,
            int                    currentStreak   = -1,
            SpawnItemType          pickupType      = SpawnItemType.None)
        {
            Type          = type;

            Player        = player;
            Instigator    = instigator;
            CurrentStreak = currentStreak;
            PickupType    = pickupType;
        }
    }
}
