/*
 * Declares an empty internal sealed class with no members or behavior.
 */
namespace Source.Game.UI.Menus.Settings
{
    internal sealed class SteamSettings
    {
    }
}
