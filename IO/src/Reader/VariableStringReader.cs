using System;
using System.IO;
using System.Text;

namespace IO.Reader
{
    public class VariableStringReader : StringReader
    {
        LongReader IndexReader;

        /// <summary>
        /// End offset of the previous string, shared by ReadAt and ReadNext so a sequential read
        /// can follow a random one.
        /// </summary>
        private long from;

        /// <summary>
        /// The data buffer is always 10000 units of 2 bytes, 20000 bytes, whatever bufferSize is.
        /// </summary>
        public VariableStringReader(string fileName, int bufferSize, bool randomAccess) : base(fileName + ".data", 2, 10000, randomAccess)
        {
            IndexReader = new LongReader(fileName, bufferSize, randomAccess);
            this.DataPath = fileName;
        }

        public override string ReadAt(int index)
        {
            // The first string starts at offset 0. Example: offsets 5, 12 make string 1 the 7
            // bytes from 5 to 12.
            from = index > 0 ? IndexReader.ReadAt(index - 1) : 0;
            //The index file holds the end offset of each string, so the previous entry is its start.
            long to = IndexReader.ReadAt(index);

            // Convert.ToInt32 throws if a single string exceeds int range.
            int length = Convert.ToInt32(to - from);
            if (length == 0)
            {
                from = to;
                return "";
            }
            //A string longer than the buffer is read directly from the stream.
            if (length > BufferSizeInByte)
            {
                // The large read does not touch Buffer, yet StreamPosition moves, so the buffer
                // contents no longer match StreamPosition afterwards; it is marked empty for ReadNext.
                Span<byte> bufferSpan = new byte[length];

                Stream.Seek(from, SeekOrigin.Begin);
                if (Stream.Read(bufferSpan) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                this.StreamPosition = from + length;
                this.BufferPosition = BufferSizeInByte;
                var toRet = Encoding.UTF8.GetString(bufferSpan);
                from = to;
                return toRet;
            }

            //Find the rest length to the end of buffer
            BufferPosition = (int)(from - (this.StreamPosition - BufferSizeInByte));

            //If the string is not fully inside the buffer, refill the buffer starting at the string.
            if ((from >= (this.StreamPosition + BufferSizeInByte)) || (from < (this.StreamPosition - BufferSizeInByte)) || ((BufferSizeInByte - BufferPosition) < length))
            {
                Stream.Seek(from, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                // The buffer now starts at the string, not at an aligned offset, unlike the
                // fixed-size readers.
                this.StreamPosition = from + BufferSizeInByte;
                BufferPosition = 0;
            }
            var toRet2 = Encoding.UTF8.GetString(Buffer, BufferPosition, length);
            BufferPosition += length; //so far always have found, that the next read starts in there
            from = to;
            return toRet2;
        }

        /// <summary>
        /// Relies on the stream and buffer state left by the previous read; strings are taken in
        /// file order.
        /// </summary>
        public override string ReadNext()
        {
            //Each text file has same amount of lines as the index file
            long to = IndexReader.ReadNext();
            // from starts at 0, so the first string spans 0 to its end offset.
            int length = Convert.ToInt32(to - from);
            from = to;
            // Clamps the initial int.MaxValue so the splice arithmetic below stays in range.
            if (this.BufferPosition > BufferSizeInByte)
                this.BufferPosition = BufferSizeInByte;

            if ((this.BufferPosition + length) > (BufferSizeInByte))
            {
                //The string crosses the end of the buffer
                byte[] splicedBuff = new byte[length];
                //Copy the part that is still in the buffer
                int leftPart = BufferSizeInByte - BufferPosition;
                Array.Copy(Buffer, BufferPosition, splicedBuff, 0, leftPart);
                // The remainder would not fit in one chunk, so it is read straight from the stream
                // and the buffer is marked empty.
                if (length - leftPart > BufferSizeInByte)
                {
                    Stream.ReadExactly(splicedBuff, leftPart, length - leftPart);
                    this.StreamPosition += length - leftPart;
                    this.BufferPosition = BufferSizeInByte;
                    return Encoding.UTF8.GetString(splicedBuff);
                }
                // The next chunk continues exactly where the last one ended, so the string tail is
                // at its start.
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached at Pos: " + this.StreamPosition.ToString());
                }
                this.StreamPosition += BufferSizeInByte;

                //After the next chunk is read, take the rest of the string from its beginning
                Array.Copy(Buffer, 0, splicedBuff, leftPart, (length - leftPart));
                this.BufferPosition = (length - leftPart);

                return Encoding.UTF8.GetString(splicedBuff);
            }

            var toRet = Encoding.UTF8.GetString(Buffer, BufferPosition, length);
            BufferPosition += length; //so far always have found, that the next read starts in there
            return toRet;
        }

        /// <summary>
        /// The number of strings equals the number of end offsets in the index file.
        /// </summary>
        public override int Count()
        {
            return IndexReader.Count();
        }

        public override void Close()
        {
            if (IndexReader != null)
            {
                IndexReader.Close();
            }
            base.Close();
        }
    }
}
