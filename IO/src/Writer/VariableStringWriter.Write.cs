using System;
using System.Text;

namespace IO.Writer
{
    public partial class VariableStringWriter
    {
        /// <summary>
        /// Appends the UTF-8 bytes of value to the ".data" file and its end offset to the index file.
        /// </summary>
        public override void Write(string value)
        {
            ValueCount++;
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (BufferPosition + bytes.Length > BufferSizeInByte)
                Flush();
            //A string longer than the buffer goes straight to the stream.
            if (bytes.Length > BufferSizeInByte)
            {
                Stream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                Array.Copy(bytes, 0, Buffer, BufferPosition, bytes.Length);
                BufferPosition += bytes.Length;
            }
            FilePosition += bytes.Length;
            IndexWriter.Write(FilePosition);
        }
    }
}
