using System;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// A run of bits kept in bytes: bit i is bit i%8 of byte i/8. A range is a view on the vector
    /// it came from, so its reads and writes go to that vector.
    /// </summary>
    internal class BitVector
    {
        private byte[] bytes;
        private int offset;

        /// <summary>
        /// Number of bits in this vector or range.
        /// </summary>
        internal int Length { get; private set; }

        internal BitVector(int lengthInBits)
            : this(new byte[(lengthInBits + 7) / 8], 0, lengthInBits)
        {
        }

        internal BitVector(byte[] data)
            : this(data, 0, data.Length * 8)
        {
        }

        private BitVector(byte[] bytes, int offset, int length)
        {
            this.bytes = bytes;
            this.offset = offset;
            this.Length = length;
        }

        internal bool this[int index]
        {
            get
            {
                int bit = offset + index;
                return (bytes[bit / 8] & (1 << (bit % 8))) != 0;
            }
            set
            {
                int bit = offset + index;
                if (value)
                    bytes[bit / 8] |= (byte)(1 << (bit % 8));
                else
                    bytes[bit / 8] &= (byte)~(1 << (bit % 8));
            }
        }

        /// <summary>
        /// The bits from..to, both included, as a view on this vector.
        /// </summary>
        internal BitVector Range(int from, int to)
        {
            return new BitVector(bytes, offset + from, to - from + 1);
        }

        /// <summary>
        /// The bits as a number, bit 0 lowest.
        /// </summary>
        internal uint GetValue()
        {
            uint value = 0;
            for (int i = Length - 1; i >= 0; i--)
                value = (value << 1) | (this[i] ? 1u : 0u);
            return value;
        }

        /// <summary>
        /// The bits in reverse order: the last bit becomes bit 0.
        /// </summary>
        internal uint GetFlippedValue()
        {
            uint value = 0;
            for (int i = 0; i < Length; i++)
                value = (value << 1) | (this[i] ? 1u : 0u);
            return value;
        }

        /// <summary>
        /// Sets the bits from a number, bit 0 lowest; higher bits of value are dropped.
        /// </summary>
        internal void SetValue(long value)
        {
            for (int i = 0; i < Length; i++)
                this[i] = ((value >> i) & 1) != 0;
        }

        internal void Clear()
        {
            SetValue(0);
        }

        internal byte[] ToArray()
        {
            return Array.ConvertAll(ToWords(8), word => (byte)word);
        }

        /// <summary>
        /// Copies bytes into the vector from bit 0; bits past the given bytes keep their value.
        /// </summary>
        internal void CopyFrom(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                CopyWord(i, 8, data[i]);
        }

        internal uint[] ToArray20()
        {
            return Array.ConvertAll(ToWords(20), word => (uint)word);
        }

        internal void CopyFrom20(uint[] data)
        {
            for (int i = 0; i < data.Length; i++)
                CopyWord(i, 20, data[i]);
        }

        /// <summary>
        /// The vector in words of width bits, the last one filled up with zeros.
        /// </summary>
        private long[] ToWords(int width)
        {
            long[] words = new long[(Length + width - 1) / width];
            for (int i = 0; i < words.Length; i++)
                words[i] = Range(i * width, Math.Min((i + 1) * width, Length) - 1).GetValue();
            return words;
        }

        private void CopyWord(int index, int width, long word)
        {
            if (index * width < Length)
                Range(index * width, Math.Min((index + 1) * width, Length) - 1).SetValue(word);
        }
    }
}
