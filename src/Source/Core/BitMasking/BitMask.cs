/*
 * Stores up to 32 flags in one int, with a nominal length that only affects ToString. The set
 * methods shift 1 by the offset, and C# uses only the low five bits of the shift count, so offset
 * 32 acts as 0. The length does not limit which bits can be set.
 */
using System;
using UnityEngine;

namespace Source.Core.BitMasking
{
    public sealed class BitMask : IBitMask
    {
        private int _intValue;
        private int _size;
        private int _maxValue;

        public BitMask()
        {
            _intValue = 0;
            SetLength(8);
        }

        public int Size
        {
            get { return _size; }
        }

        public int IntValue
        {
            get { return _intValue; }
        }

        /// <summary>
        /// The default arguments restore the constructor's state: value 0 and length 8.
        /// </summary>
        public void Reset(int value = 0, int size = 8)
        {
            _intValue = value;
            SetLength(size);
        }

        private void SetLength(int bits)
        {
            _size = bits;
            // _maxValue (2 to the power of the length) is used only to show negative values in
            // ToString.
            _maxValue = (int)Mathf.Pow(2, _size);
        }

        public void SetFalse(int offset)
        {
            _intValue &= ~(1 << offset);
        }

        public void SetTrue(int offset)
        {
            _intValue |= 1 << offset;
        }

        public bool GetBit(int offset)
        {
            return ((_intValue & (1 << offset)) != 0);
        }

        public void SetBit(int offset, bool flag)
        {
            if (flag)
            {
                SetTrue(offset);
            }
            else
            {
                SetFalse(offset);
            }
        }

        public override string ToString()
        {
            // A negative value is shifted by _maxValue. For example, with length 8, -1 becomes
            // 255, which prints as "11111111". Zeros are then added on the left up to the length,
            // so 5 prints as "00000101".
            int value = (_intValue < 0 ? _intValue + _maxValue : _intValue);
            string str = Convert.ToString(value, 2);

            while (str.Length < _size)
            {
                str = "0" + str;
            }

            return str;
        }
    }
}
