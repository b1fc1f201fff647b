/*
 * Reads DateTime values that are stored as 8-byte tick counts in BitConverter byte order. ReadAt
 * and ReadNext share one chunk buffer, and the chunk held in it is tracked by StreamPosition.
 */
using System;
using System.IO;

namespace IO.Reader
{
    public class DateReader : BaseReader<DateTime>
    {
        public DateReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 8, bufferSize, randomAccess)
        {
        }
        public override DateTime ReadAt(int index)
        {
            int byteIndex = index * ByteSize;
            if ((byteIndex >= this.StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                // The jump rounds down to a multiple of the chunk size. With a 1000-value buffer
                // (8000 bytes), index 1500 gives byteIndex 12000 and jump 8000.
                long jump = byteIndex / this.BufferSizeInByte * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + this.BufferSizeInByte;
                BufferPosition = 0;
            }
            // Offset inside the aligned chunk: 12000 % 8000 = 4000.
            BufferPosition = byteIndex % BufferSizeInByte;
            return new DateTime(BitConverter.ToInt64(Buffer, BufferPosition));
        }
        public override DateTime ReadNext()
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
            // Ticks alone are stored, so every value comes back with DateTimeKind.Unspecified.
            DateTime toRet = new(BitConverter.ToInt64(Buffer, BufferPosition));
            BufferPosition += this.ByteSize;
            return toRet;
        }
    }
}
