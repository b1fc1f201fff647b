using System;

namespace IO.Reader
{
    public partial class DecimalReader
    {
        /// <summary>
        /// Random read of the value at index, from the buffered chunk that holds it.
        /// </summary>
        public override decimal ReadAt(int index)
        {
            PositionAt(index);
            Span<int> bits = stackalloc int[4];
            for (int i = 0; i < bits.Length; i++)
            {
                bits[i] = BitConverter.ToInt32(Buffer, BufferPosition);
                BufferPosition += 4;
            }
            return new decimal(bits);
        }
    }
}
