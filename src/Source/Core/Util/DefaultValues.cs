/*
 * Holds sentinel defaults, unit conversions and bit-packing helpers. Each numeric sentinel is its
 * type's minimum value. IsValid treats a point as unset if either coordinate equals the float
 * sentinel.
 */
using UnityEngine;

namespace Source.Core.Util
{
    public static class DefaultValues
    {
        public const int    Int                   = int.MinValue;
        public const byte   Byte                  = byte.MinValue;
        public const sbyte  SByte                 = sbyte.MinValue;
        public const short  Short                 = short.MinValue;
        public const float  Float                 = float.MinValue;
        public const float  ConvertToUnityCoord   = 1.0f / 64.0f;
        public const float ConvertToAS           = 64.0f;
        public const int    DefaultVariant        = 0;
        public const float  MovementScaleConversion = 0.5f;
        public const int    FPS = 120;

        public static string String = string.Empty;

        /// <summary>
        /// Reverses CreateBundle: the low 12 bits are the ID and the remaining bits the variant. A
        /// short bundle widened to int is sign-extended, so CreateBundle(5, 15) gives -4091, whose
        /// shift yields -1. Adding 16 restores 15, while the mask still gives 5.
        /// </summary>
        public static void GetBundleData(int number, out int id, out int variant)
        {
            id = number & 4095; // Mask of low bits.
            variant = number >> 12;

            if (variant < 0)
                variant += 16;
        }

        public static bool IsValid(Vector2 point)
        {
            return !(point.x == Float || point.y == Float);
        }

        /// <summary>
        /// The low byte is the primary count; all higher bits form the secondary count.
        /// </summary>
        public static void GetAmmoBundleData(int number, out int primary, out int secondary)
        {
            primary     = number & 255; // Mask of low bits.
            secondary   = number >> 8;
        }

        /// <summary>
        /// Splits the int into four bytes, lowest first: kills, deaths, assists, suicides.
        /// </summary>
        public static void GetKillBundleData(int number, out int kills, out int deaths, out int assists, out int suicides)
        {
            kills    = number & 255;
            deaths   = (number & 65280)  >> 8;
            assists  = (number & 16711680) >> 16;
            suicides = (int)(number & 4278190080) >> 24;
        }

        public static sbyte ToSByte(byte value)
        {
            return (sbyte)value;
        }

        /// <summary>
        /// Divides by 64, so 128 becomes 2.0 in Unity units.
        /// </summary>
        public static float ConvertPositionX(short x)
        {
            return x * ConvertToUnityCoord;
        }

        public static short CreateBundle(int id, int variant)
        {
            return (short)(id | (variant << 12));
        }
    }
}
