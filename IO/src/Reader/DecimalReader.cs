/*
 * Reads decimals sequentially from 16-byte records that hold the four ints decimal.GetBits gives,
 * as DecimalWriter stores them.
 */
using System;

namespace IO.Reader
{
    public partial class DecimalReader : BaseReader<decimal>
    {
        public DecimalReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 16, bufferSize, randomAccess)
        {
        }
        public override decimal ReadNext()
        {
            if (this.BufferPosition >= BufferSizeInByte)
            {
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition += BufferSizeInByte;
                BufferPosition = 0;
            }
            // The ints come out in the order low, mid, high, flags. This matches what the decimal
            // constructor taking an int span expects.
            Span<int> bits = stackalloc int[4];
            for (int i = 0; i < bits.Length; i++)
            {
                bits[i] = BitConverter.ToInt32(Buffer, BufferPosition);
                // Four 4-byte steps move BufferPosition past the whole 16-byte record.
                BufferPosition += 4;
            }
           
            return new decimal(bits);
        }
    }
}
