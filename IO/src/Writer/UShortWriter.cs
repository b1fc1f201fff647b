using System;

namespace IO.Writer
{
    /// <summary>
    /// Writes 2-byte unsigned shorts in BitConverter byte order, one per Write, the layout
    /// UShortReader reads.
    /// </summary>
    class UShortWriter : BaseWriter<ushort>
    {
        public UShortWriter(string fileName, int bufferSize = 1000) : base(fileName, 2, bufferSize)
        {
        }

        public override void Write(ushort value)
        {
            ValueCount++;
            Span<byte> temp = stackalloc byte[ByteSize];
            BitConverter.TryWriteBytes(temp, value);
            // With a 1000-value buffer (2000 bytes), the flush happens when BufferPosition reaches
            // 1998.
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
