using System;
using System.IO;

namespace IO.Reader
{
    public partial class GuidReader
    {
        /// <summary>
        /// Random read of the value at index, like LongReader.ReadAt with 16-byte values.
        /// </summary>
        public override Guid ReadAt(int index)
        {
            int byteIndex = index * ByteSize;
            if ((byteIndex >= this.StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                long jump = ((int)(byteIndex / this.BufferSizeInByte)) * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + this.BufferSizeInByte;
            }
            BufferPosition = byteIndex % BufferSizeInByte;
            Guid value = new Guid(new ReadOnlySpan<byte>(Buffer, BufferPosition, ByteSize));
            BufferPosition += ByteSize;
            return value;
        }
    }
}
