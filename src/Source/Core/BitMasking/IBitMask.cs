namespace Source.Core.BitMasking
{
    /// <summary>
    /// A fixed-size set of flags addressed by zero-based offset. The whole mask is exposed as one
    /// int through IntValue, so a mask wider than 32 bits can't be carried in that value. Calling
    /// Reset with no arguments leaves eight bits, all false.
    /// </summary>
    public interface IBitMask
    {
        /// <summary>
        /// The overall integer value of the bitmask
        /// </summary>
        int IntValue { get; }

        /// <summary>
        /// The size of the given bitmask
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Retrieve a single bit from the bitmask at a given offset
        /// </summary>
        /// <param name="offset">zero based bit-offset from which to retrieve the binary truth value</param>
        /// <returns>true if the pit is true, false otherwise</returns>
        bool GetBit(int offset);

        /// <summary>
        /// Reset the given bitmask to a default integer value and size
        /// </summary>
        /// <param name="value"></param>
        /// <param name="size"></param>
        void Reset(int value = 0, int size = 8);

        /// <summary>
        /// Flip a given bit in the mask to true or false
        /// </summary>
        /// <param name="offset">zero based bit-offset to use to set the given value true or false</param>
        /// <param name="flag">true or false, the flag to set the bit</param>
        void SetBit(int offset, bool flag);

        /// <summary>
        /// Flip a given bit in the mask to false
        /// </summary>
        /// <param name="offset">zero based bit-offset to use to set the given value true or false</param>
        void SetFalse(int offset);

        /// <summary>
        /// Flip a given bit in the mask to true
        /// </summary>
        /// <param name="offset">zero based bit-offset to use to set the given value true or false</param>
        void SetTrue(int offset);

        /// <summary>
        /// Retrieve a string representation of the bitmask containing zeroes and ones
        /// </summary>
        /// <returns>string representing which bits are true and which are false</returns>
        string ToString();
    }
}
