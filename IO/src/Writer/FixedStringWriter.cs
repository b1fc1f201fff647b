using System;
using System.Text;
using static System.Math;

namespace IO.Writer
{
    /// <summary>
    /// Each record is one length byte followed by ASCII bytes, padded to a fixed size; length is
    /// capped at 255 characters.
    /// </summary>
    public class FixedStringWriter : StringWriter
    {
        protected int MaxChar;
        /// <summary>
        /// Example: maxCharactersPerString 10 gives records of 21 bytes.
        /// </summary>
        public FixedStringWriter(string fileName, int maxCharactersPerString, int bufferSize = 1000) : base(fileName, (Min(maxCharactersPerString, 255) * 2) + 1, bufferSize)
        {
            this.MaxChar = Min(maxCharactersPerString, 255);
        }

        public override void Write(string value)
        {
            ValueCount++;
            byte[] bytes = new byte[this.ByteSize];
            // Longer strings than MaxChar are only cut to the space in the record and to 255
            // characters; non-ASCII ones are not trimmed here.
            int length = Min(value.Length, Min(ByteSize - 1, 255));
            bytes[0] = Convert.ToByte(length);
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(value), 0, bytes, 1, length);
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
