/*
 * Reads 8-byte longs by index or in order. VariableStringReader uses it for its index file of
 * string end offsets and calls ReadAt on it.
 */
using System;
using System.IO;

namespace IO.Reader
{
    public class LongReader : BaseReader<long>
    {
        public LongReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 8, bufferSize, randomAccess)
        {
        }


        public override long ReadAt(int index)
        {
            int byteIndex = index * ByteSize;
            // The chunk is reloaded only when byteIndex is outside the bytes held, from
            // StreamPosition - BufferSizeInByte up to StreamPosition.
            if ((byteIndex >= this.StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                // With bufferSize 1000 (8000 bytes), index 2500 gives byteIndex 20000, which
                // rounds down to a jump of 16000, and StreamPosition becomes 24000.
                long jump = byteIndex / this.BufferSizeInByte * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + this.BufferSizeInByte;
                
                BufferPosition = 0;
            }
            // The offset within the chunk is 20000 % 8000 = 4000.
            BufferPosition = byteIndex % BufferSizeInByte;
            // Steps past the value, as DecimalReader and GuidReader do, so a later ReadNext goes on
            // with the next one.
            long value = BitConverter.ToInt64(Buffer, BufferPosition);
            BufferPosition += ByteSize;
            return value;
        }
        public override long ReadNext()
        {
            // ReadNext only refills when the buffer is used up, and it continues from wherever the
            // stream was left.
            if (this.BufferPosition >= BufferSizeInByte)
            {
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached at Pos: " + this.StreamPosition.ToString());
                }
                this.StreamPosition += BufferSizeInByte;
                BufferPosition = 0;
            }
            long value = BitConverter.ToInt64(Buffer, BufferPosition);
            BufferPosition += this.ByteSize;
            return value;
        }
    }
}
