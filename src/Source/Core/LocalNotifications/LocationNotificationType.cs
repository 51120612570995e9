/*
 * Kinds of local notification, each with an explicit number that reordering the members won't
 * change.
 */
namespace Source.Core.LocalNotifications {

    public enum LocalNotificationType {
        Debug = 0,
        BountyReady = 1,
        NewDirectiveAvailable = 2,
        ReturnToGame = 3,
    }
}
