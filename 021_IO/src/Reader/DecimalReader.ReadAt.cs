using System;
using System.IO;

namespace IO.Reader
{
    public partial class DecimalReader
    {
        /// <summary>
        /// Random read of the value at index, like LongReader.ReadAt with 16-byte values.
        /// </summary>
        public override decimal ReadAt(int index)
        {
            int byteIndex = index * ByteSize;
            if ((byteIndex >= this.StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                long jump = ((int)(byteIndex / this.BufferSizeInByte)) * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + this.BufferSizeInByte;
            }
            BufferPosition = byteIndex % BufferSizeInByte;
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
