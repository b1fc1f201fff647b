/*
 * Reads a file of one-byte booleans either in order through ReadNext or by index through ReadAt.
 * Both paths share Buffer and StreamPosition, the stream offset just past the loaded chunk, and
 * whichever call loads a chunk sets them for the other.
 */
using System;
using System.IO;

namespace IO.Reader
{
    public class BoolReader : BaseReader<bool>
    {
        public BoolReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 1, bufferSize, randomAccess)
        {
        }

        public override bool ReadAt(int index)
        {
            int byteIndex = index * ByteSize;
            // The chunk is reloaded only when byteIndex lies outside [StreamPosition -
            // BufferSizeInByte, StreamPosition); with an 8-byte buffer and StreamPosition 16,
            // index 9 is served from the buffer, while index 16 loads the chunk starting at 16.
            if ( (byteIndex >= StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                long jump = byteIndex / BufferSizeInByte * BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + BufferSizeInByte;
                BufferPosition = 0;
            }

            BufferPosition = byteIndex % BufferSizeInByte;
            // BitConverter.ToBoolean yields true for any nonzero byte, so only 0 reads as false.
            return BitConverter.ToBoolean(Buffer, BufferPosition);
        }

        public override bool ReadNext()
        {
            // BaseReader starts BufferPosition at int.MaxValue, so the first ReadNext always loads
            // a chunk.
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
            bool toRet = BitConverter.ToBoolean(Buffer, BufferPosition);
            BufferPosition += this.ByteSize;
            return toRet;

        }
    }
}
