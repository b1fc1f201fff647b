/*
 * Gives string writers a common base that fixes T to string and passes through each subclass's
 * record size.
 */
namespace IO.Writer
{
    public abstract class StringWriter : BaseWriter<string>
    {
        public StringWriter(string fileName, int byteSize, int bufferSize) : base(fileName, byteSize, bufferSize)
        {
        }
    }
}
