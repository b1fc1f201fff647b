/*
 * Writes each bool as one byte, 1 for true and 0 for false, the form BoolReader reads back.
 */
using System;

namespace IO.Writer
{
    public class BoolWriter : BaseWriter<bool>
    {
        public BoolWriter(string fileName, int bufferSize = 10000) : base(fileName, 1, bufferSize)
        {
        }

        public override void Write(bool value)
        {
            ValueCount++;
            Span<byte> temp = stackalloc byte[ByteSize];
            BitConverter.TryWriteBytes(temp, value);
            // The >= test flushes before the last byte of the buffer is used.
            if (this.BufferPosition + ByteSize >= BufferSizeInByte)
                Flush();
            Buffer[BufferPosition] = temp[0];
            BufferPosition += ByteSize;
        }
    }
}
