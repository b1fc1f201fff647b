using System;
using System.IO;

namespace IO.Reader
{
    /// <summary>
    /// Reads the two-bit encoding of BitBoolWriter: 0 false, 1 true, 2 or 3 DBNull.
    /// </summary>
    public class BitBoolReader : BaseReader<object>
    {
        private int currentBitPos = 0;

        public BitBoolReader(string fileName, int bufferSize, bool randomAccess) : base(fileName, 1, bufferSize, randomAccess)
        {
            byte[] bytes = new byte[4];
            // Consumes the 4-byte header, so sequential reads start at the first packed byte.
            Stream.ReadExactly(bytes);
            this.ValueCount = BitConverter.ToInt32(bytes, 0);
        }

        public override object ReadAt(int index)
        {
            int byteBit = index % 4; //The position (0 - 3) of the 2-bit value inside its byte.
            // Example: index 9 is in byte 9/4 + 4 = 6, at bit offset (9 % 4) * 2 = 2.
            int byteOfIndex = index / 4 * ByteSize + 4; //Gets the byte which contains 4 different values inside it. 4 bool values are encoded in the same byte.
            int value;

            //Determines whether the lookup index(byteOfIndex) is at the current stream position or in one of the stream chunks in the buffer.
            if ((byteOfIndex >= StreamPosition) || (byteOfIndex < (StreamPosition - BufferSizeInByte)))
            {
                //StreamPosition =   ( 8 / 8 ) * 8
                long jump = byteOfIndex / this.BufferSizeInByte * this.BufferSizeInByte;
                Stream.Seek(jump, SeekOrigin.Begin);
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached");
                }
                //StreamPosition = 0 + 8 = 8
                StreamPosition = jump + this.BufferSizeInByte;
                //BufferPosition = 8 % 8 = 0 -> this is done in order to update the chunk position in the buffer. ( needed for check for new read )
                BufferPosition = 0;
            }
            // Offset of the byte inside the loaded chunk.
            BufferPosition = (int)(byteOfIndex - (StreamPosition - BufferSizeInByte));

            //                                 |If int is 2 -> 0010
            //                                 |    and shift << 2 => Result 1000 = 8
            //                                                            | If 1000>>2 => 0010
            //                                                            | and 0010 & 00000011 => 0010= 2
            value = (((Convert.ToInt32(Buffer[BufferPosition])) >> (byteBit * 2)) & 3);
            if (value > 1)
                return DBNull.Value;
            else
                return Convert.ToBoolean(value);

        }

        /// <summary>
        /// Sequential reads continue from the header-consumed stream; mixing them with ReadAt
        /// shares BufferPosition and stream position.
        /// </summary>
        public override object ReadNext()
        {
            //Since we move in bitly manner, all next reads are "in bounds" unless it is the last bit.
            if (currentBitPos == 8)
            {
                currentBitPos = 0;
                BufferPosition++;
            }

            // The initial int.MaxValue BufferPosition triggers the first load here.
            if (this.BufferPosition >= BufferSizeInByte)
            {
                long chunkStart = Stream.Position;
                if (Stream.Read(Buffer, 0, BufferSizeInByte) == 0)
                {
                    throw new Exception("End of Stream was reached at Pos: " + this.StreamPosition.ToString());
                }
                this.StreamPosition = chunkStart + BufferSizeInByte;
                BufferPosition = 0;
            }
            // Values past the stored count read as the zero bits of the last byte, so callers
            // should stop at Count.
            int value = (Convert.ToInt32(Buffer[BufferPosition]) >> currentBitPos) & 3;
            currentBitPos += 2;

            if (value > 1)
                return DBNull.Value;
            else
                return Convert.ToBoolean(value);
        }
    }
}
