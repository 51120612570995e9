/*
 * Scene name strings that SceneLoader compares with Unity scene names, so each must match a
 * scene's name exactly.
 */
namespace Source.Core.Scenes
{
    public static class SceneNames
    {
        public static readonly string Menus = "Menus";
        public static readonly string Boot = "Boot";
        public static readonly string Gameplay = "Gameplay";
        public static readonly string Transition = "Transition";
    }
}
