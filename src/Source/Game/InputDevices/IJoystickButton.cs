/*
 * Four joystick sides, numbered 0 to 3 from Top to Right.
 */
namespace Source.Game.InputDevices
{
    public enum JoystickSide
    {
          Top
        , Bottom
        , Left
        , Right
    }
}
