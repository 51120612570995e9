/*
 * Nine action names as compile-time string constants, each upper case with spaces between words;
 * being const, their values are copied into calling code when it compiles.
 */
namespace Source.Game.InputDevices
{
    public static class ActionNames
    {
        public const string MoveUp = "MOVE UP";
        public const string MoveLeft = "MOVE LEFT";
        public const string MoveRight = "MOVE RIGHT";
        public const string UsePerk = "USE PERK";
        public const string SwitchWeapons = "SWITCH WEAPONS";
        public const string Fire = "FIRE";
        public const string Dodge = "DODGE";
        public const string Menu = "MENU";
        public const string Select = "SELECT";
    }
}
