using System;
using System.IO;

namespace IO.Reader
{
    /// <summary>
    /// Reads 2-byte unsigned shorts by index or in order, in the same layout UShortWriter produces.
    /// Both paths share one chunk buffer.
    /// </summary>
    class UShortReader : BaseReader<ushort>
    {
        public UShortReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 2, bufferSize, randomAccess)
        {
        }

        public override ushort ReadAt(int index)
        {
            //Explained in IntReader.ReadAt
            int byteIndex = index * ByteSize;
            // A value is served from the buffer when its byte offset falls within the chunk ending
            // at StreamPosition.
            if ((byteIndex >= StreamPosition) || (byteIndex < (StreamPosition - BufferSizeInByte)))
            {
                // With bufferSize 1000 (2000 bytes), index 1500 gives byteIndex 3000, jump 2000
                // and offset 1000.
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
            // BufferPosition is left on the value rather than past it.
            return BitConverter.ToUInt16(Buffer, BufferPosition);
        }

        public override ushort ReadNext()
        {
            // The first ReadNext sees int.MaxValue from BaseReader and loads a chunk.
            if (this.BufferPosition >= BufferSizeInByte)
            {
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition += BufferSizeInByte;
                BufferPosition = 0;
            }
            ushort value = BitConverter.ToUInt16(Buffer, BufferPosition);
            BufferPosition += this.ByteSize;
            return value;
        }
    }
}
