/*
 * Names the bit offsets for input and state flags kept in a BitMask. The offsets run from 0 to 7,
 * and MaxBits equals BitMask's default length of 8.
 */
namespace Source.Core.BitMasking
{
    public class InputMaskBits
    {
        //Lowest bit index
        public const int MoveJump = 0;
        public const int MoveUp = 1;
        public const int MoveLeft = 2;
        public const int MoveRight = 3;
        public const int Shoot = 4;
        public const int Weapon = 5;
        public const int MoveSpecial = 6;
        public const int OnFloor = 7;

        public const int MaxBits = 8;
    }
}
