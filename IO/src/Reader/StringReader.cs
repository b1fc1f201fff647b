/*
 * Gives string readers a common base that fixes T to string and passes through each subclass's
 * record size and buffer.
 */
namespace IO.Reader
{
    public abstract class StringReader : BaseReader<string>
    {
        public StringReader(string fileName, int byteSize, int bufferSize, bool randomAccess) : base(fileName, byteSize, bufferSize, randomAccess)
        {
        }
    }
}
