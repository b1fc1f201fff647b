using System;

namespace IO.Reader
{
    public partial class GuidReader
    {
        /// <summary>
        /// Random read of the value at index, from the buffered chunk that holds it.
        /// </summary>
        public override Guid ReadAt(int index)
        {
            PositionAt(index);
            Guid value = new Guid(new ReadOnlySpan<byte>(Buffer, BufferPosition, ByteSize));
            BufferPosition += ByteSize;
            return value;
        }
    }
}
