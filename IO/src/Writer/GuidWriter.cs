/*
 * Writes each Guid as the 16 bytes from Guid.TryWriteBytes, which GuidReader turns back into a
 * Guid with new Guid(span).
 */
using System;

namespace IO.Writer
{
    public class GuidWriter : BaseWriter<Guid>
    {
        public GuidWriter(string fileName, int bufferSize = 1000) : base(fileName, 16, bufferSize)
        {
        }
        public override void Write(Guid value)
        {
            ValueCount++;
            Span<byte> temp = stackalloc byte[ByteSize];
            value.TryWriteBytes(temp);
            // The >= test flushes one record early, so Buffer always has room for a full record.
            if (BufferPosition + ByteSize >= BufferSizeInByte)
                Flush();
            for (int i = 0; i < temp.Length; i++)
            {
                Buffer[BufferPosition + i] = temp[i];
            }
            BufferPosition += ByteSize;
        }
    }
}
