/*
 * Writes each DateTime as its 8-byte Ticks, which DateReader passes back to new DateTime(ticks).
 * Kind is not stored.
 */
using System;

namespace IO.Writer
{
    public class DateWriter : BaseWriter<DateTime>
    {
        public DateWriter(string fileName, int bufferSize = 1000) : base(fileName, 8, bufferSize)
        {
        }
        public override void Write(DateTime value)
        {
            ValueCount++;
            Span<byte> temp = stackalloc byte[ByteSize];
            BitConverter.TryWriteBytes(temp, value.Ticks);
            // With a 1000-value buffer (8000 bytes), the flush happens when BufferPosition reaches
            // 7992.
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
