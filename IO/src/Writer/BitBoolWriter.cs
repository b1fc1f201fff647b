/*
 * Packs booleans or DBNull two bits each, four values per byte, after a 4-byte count header. False
 * is 0, true is 1 and DBNull is 2. BitBoolReader reads any value above 1 as DBNull. Close writes
 * the last byte and rewrites the header with the final count.
 */
using System;
using System.IO;
using System.Text;

namespace IO.Writer
{
    public class BitBoolWriter : BaseWriter<object>
    {
        private byte currentByte = 0;
        private int currentBitPos = 0;
        private int countWritten;

        public BitBoolWriter(string fileName, int bufferSize = 1000) : base(fileName, 1, bufferSize)
        {
            // countWritten is still 0 here, so this only reserves the 4 header bytes.
            Stream.Write(BitConverter.GetBytes(this.countWritten), 0, 4);
        }

        public override void Write(object value)
        {
            ValueCount++;
            int valueAsInt = value.Equals(DBNull.Value) ? 2 : Convert.ToInt32(value); //Must be explicitly implemented to enforce consistency with Bit value
            countWritten++;
            // A byte is stored only when the next value arrives, so the current byte stays in
            // currentByte until then or until Close.
            if (currentBitPos == 8)
            {
                this.Buffer[BufferPosition] = currentByte;
                this.BufferPosition += 1;
                if (this.BufferPosition + ByteSize >= BufferSizeInByte)
                    Flush();
                currentByte = 0;
                currentBitPos = 0;
            }
            // For example, a true at currentBitPos 4 gives 1 << 4 = 16, which is ORed into the
            // byte.
            byte forWriting = Convert.ToByte(valueAsInt << currentBitPos);
            currentByte |= forWriting;
            currentBitPos += 2;
        }

        public override void Close()
        {
            if (Stream != null)
            {
                if (this.BufferPosition + ByteSize >= BufferSizeInByte)
                    Flush();
                // A partly filled last byte is stored as it is, and its unused bit pairs stay 0.
                this.Buffer[BufferPosition] = currentByte;
                BufferPosition += 1;
                Flush();
                Stream.Seek(0, SeekOrigin.Begin);
                // The stream must still be open to seek back and overwrite the placeholder count.
                Stream.Write(BitConverter.GetBytes(this.countWritten), 0, 4);
                Stream.Close();
                Stream.Dispose();
                Stream = null;
                Buffer = null;
            }
        }
    }
}
