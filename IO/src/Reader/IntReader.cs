using System;
using System.IO;

namespace IO.Reader
{
    /// <summary>
    /// Reads 4-byte ints written by IntWriter.
    /// </summary>
    public class IntReader : BaseReader<int>
    {
        public IntReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 4, bufferSize, randomAccess)
        {
        }

        public override int ReadAt(int index)
        {
            //These checks are explained in BitBoolReader
            int byteIndex = index * ByteSize;
            // Reloads only when the byte lies outside the cached aligned chunk ending at
            // StreamPosition.
            if ((byteIndex >= StreamPosition) || (byteIndex < (StreamPosition - BufferSizeInByte)))
            {
                // Example: index 300 with bufferSize 100 (400 bytes) gives byte 1200, seeks to
                // 1200, offset 0.
                long jump = byteIndex / BufferSizeInByte * BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                StreamPosition = jump + BufferSizeInByte;
                BufferPosition = 0;
            }

            BufferPosition = byteIndex % BufferSizeInByte;
            // Steps past the value, as DecimalReader and GuidReader do, so a later ReadNext goes on
            // with the next one.
            int value = BitConverter.ToInt32(Buffer, BufferPosition);
            BufferPosition += ByteSize;
            return value;
        }

        public override int ReadNext()
        {
            // A short final read is not tracked, so reading past the stored values returns stale
            // buffer bytes until a read returns 0.
            if (this.BufferPosition >= BufferSizeInByte)
            {
                //Fills the whole Buffer or reads up to the EOF, while return the bytes read ( takes numberOfBytes as maximum argument )
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }

                this.StreamPosition += BufferSizeInByte;
                BufferPosition = 0;
            }
            int value = BitConverter.ToInt32(Buffer, BufferPosition);
            BufferPosition += this.ByteSize;
            return value;
        }
    }
}
