/*
 * Reads Guids in order from 16-byte records that GuidWriter stores in the byte order of
 * Guid.TryWriteBytes.
 */
using System;

namespace IO.Reader
{
    public partial class GuidReader : BaseReader<Guid>
    {
        public GuidReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 16, bufferSize, randomAccess)
        {
        }
        public override Guid ReadNext()
        {
            if (this.BufferPosition >= BufferSizeInByte)
            {
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached at Pos: " + this.StreamPosition.ToString());
                }
                this.StreamPosition += BufferSizeInByte;
                BufferPosition = 0;
            }
            // The record is copied into a 16-byte stack span because the Guid span constructor
            // reads exactly 16 bytes.
            Span<byte> temp = stackalloc byte[ByteSize];
            for (int i = 0; i < this.ByteSize; i++)
            {
                temp[i] = Buffer[BufferPosition + i];
            }
            BufferPosition += ByteSize;
            return new Guid(temp);
        }
    }
}
