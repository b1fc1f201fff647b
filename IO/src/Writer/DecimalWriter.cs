/*
 * Writes each decimal as 16 bytes: the four ints from decimal.GetBits in order, each in
 * BitConverter byte order, which DecimalReader reassembles.
 */
using System;
using static System.Math;

namespace IO.Writer
{
    public class DecimalWriter : BaseWriter<decimal>
    {
        public DecimalWriter(string fileName, int bufferSize = 1000) : base(fileName, 16, bufferSize)
        {
        }
        public override void Write(decimal value)
        {
            ValueCount++;
            int temp = 0;
            Span<byte> bytes = stackalloc byte[16];
            Span<int> arr = stackalloc int[4];
            Span<byte> temp2 = stackalloc byte[4];
            decimal.GetBits(value, arr);

            // temp is the byte offset of the current int within the record, taking the values 0,
            // 4, 8 and 12.
            foreach (int i in arr)
            {
                BitConverter.TryWriteBytes(temp2, i);
                bytes[temp] = temp2[0];
                bytes[temp + 1] = temp2[1];
                bytes[temp + 2] = temp2[2];
                bytes[temp + 3] = temp2[3];
                temp += 4;
            }

            // With a 1000-value buffer (16000 bytes), the flush happens once BufferPosition
            // reaches 15984.
            if (BufferPosition + ByteSize >= BufferSizeInByte)
                Flush();
            for (int i = 0; i < bytes.Length; i++)
            {
                Buffer[BufferPosition + i] = bytes[i];
            }
            BufferPosition += ByteSize;
        }
    }
}
