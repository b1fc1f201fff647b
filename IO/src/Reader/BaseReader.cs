using System.IO;
namespace IO.Reader
{
    /// <summary>
    /// Starts with BufferPosition past the end so the first ReadNext loads a chunk.
    /// </summary>
    public abstract class BaseReader<T> : BaseDataHandler<T>
    {
        //Position in the stream right after the chunk currently held in the buffer
        protected long StreamPosition;

        protected BaseReader(string fileName, int byteSize, int bufferSize, bool randomAccess) : base(fileName, byteSize, bufferSize)
        {
            BufferPosition = int.MaxValue;
            Stream = WaitForFile(fileName, false, randomAccess);
            // Value count is derived from the file length; subclasses with headers or variable
            // records override it.
            this.ValueCount = (int)(Stream.Length / byteSize);
        }

        /// <summary>
        /// Loads the aligned chunk that holds the value at index (unless the buffer holds it) and
        /// points BufferPosition at that value, as LongReader.ReadAt does.
        /// </summary>
        protected void PositionAt(int index)
        {
            int byteIndex = index * ByteSize;
            if ((byteIndex >= this.StreamPosition) || (byteIndex < (this.StreamPosition - BufferSizeInByte)))
            {
                long jump = byteIndex / this.BufferSizeInByte * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new System.Exception("End of Stream was reached");
                }
                this.StreamPosition = jump + this.BufferSizeInByte;
            }
            BufferPosition = byteIndex % BufferSizeInByte;
        }

        public abstract T ReadNext();
        public abstract T ReadAt(int index);
        public virtual int Count()
        {
            return ValueCount;
        }
        public override void Close()
        {
            if (Stream != null)
            {
                base.Close();
            }
        }

        /// <summary>
        /// Releases the file handle for readers that were never closed explicitly.
        /// </summary>
        ~BaseReader()
        {
            this.Close();
        }
    }
}
