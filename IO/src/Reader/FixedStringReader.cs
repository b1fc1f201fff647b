/*
 * Reads fixed-width records in which the first byte holds the character count and the following
 * bytes hold ASCII text. The record width matches FixedStringWriter. BufferSizeInByte is
 * bufferSize times the record width, so a record never crosses a chunk boundary.
 */
using System;
using System.IO;
using System.Text;
using static System.Math;

namespace IO.Reader
{
    public class FixedStringReader : StringReader
    {
        protected int MaxChar;
        /// <summary>
        /// With maxCharactersPerString 10, each record is 21 bytes: one length byte and 20 bytes of
        /// room. Any value above 255 is capped to 255, giving 511 bytes.
        /// </summary>
        public FixedStringReader(string fileName, int maxCharactersPerString, int bufferSize, bool randomAccess)
            : base(fileName, (Min(maxCharactersPerString, 255) * 2) + 1, bufferSize, randomAccess)
        {
            this.MaxChar = Min(maxCharactersPerString, 255);
        }
        public override string ReadAt(int index)
        {
            int byteIndex = index * ByteSize;
            byte length;
            if ((byteIndex >= this.StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                long jump = byteIndex / this.BufferSizeInByte * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + this.BufferSizeInByte;
                BufferPosition = 0;
            }
            BufferPosition = byteIndex % BufferSizeInByte;
            // The length byte says how many of the following bytes hold text. The rest of the
            // record is unused.
            length = Buffer[BufferPosition];

            var toRet = System.Text.Encoding.ASCII.GetString(Buffer, (BufferPosition + 1), (int)length);
            // Stepping past the record lets a following ReadNext continue with the next one.
            this.BufferPosition += this.ByteSize;
            return toRet;
        }
        public override string ReadNext()
        {
            // The first call finds int.MaxValue here and loads the first chunk.
            if (this.BufferPosition >= BufferSizeInByte)
            {
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached at Pos: " + this.StreamPosition.ToString());
                }
                this.StreamPosition += BufferSizeInByte;
                BufferPosition = 0;
            }
            var length = Buffer[BufferPosition];

            var toRet = Encoding.ASCII.GetString(Buffer, (BufferPosition + 1), (int)length);
            this.BufferPosition += this.ByteSize;
            return toRet;
        }
    }
}
