/*
 * Opens the target file with FileMode.Create and collects each subclass's encoded values in
 * Buffer. Flush writes the filled part to the stream, and Close writes what remains before the
 * stream and buffer are released.
 */
using System;
using System.IO;
namespace IO.Writer
{
    public abstract class BaseWriter<T> : BaseDataHandler<T>
    {

        protected BaseWriter(string fileName, int byteSize, int bufferSize) : base(fileName, byteSize, bufferSize)
        {
            this.BufferPosition = 0;
            this.Stream = WaitForFile(fileName, true, true);
        }

        public override void Close()
        {
            if (Stream != null)
            {
                // Without this final flush, values written since the last Flush would be lost.
                if (BufferPosition > 0)
                {
                    Flush();
                }
                base.Close();
            }
        }

        public int Count()
        {
            return this.ValueCount;
        }
        protected void Flush()
        {
            // Only the filled bytes are written, and BufferPosition then starts over at 0.
            Stream.Write(Buffer, 0, BufferPosition);
            BufferPosition = 0;
        }

        ~BaseWriter()
        {
            try
            {
                // The finalizer ignores any exception thrown while closing.
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        public abstract void Write(T value);
    }
}
