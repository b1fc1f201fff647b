/*
 * Keeps string bytes under fileName + ".data" and a long index under the plain fileName.
 * VariableStringReader opens the same pair.
 */
namespace IO.Writer
{
    public partial class VariableStringWriter : StringWriter
    {
        protected LongWriter IndexWriter;
        protected long FilePosition;

        /// <summary>
        /// The data buffer is always 10000 units, and bufferSize only sizes the index writer.
        /// </summary>
        public VariableStringWriter(string fileName, int bufferSize = 10000) : base(fileName + ".data", 2, 10000)
        {
            IndexWriter = new LongWriter(fileName, bufferSize);
            // DataPath is set back to the plain name, so GetDataPath reports the index file.
            DataPath = fileName;
        }

        public override void Close()
        {
            if (IndexWriter != null)
            {
                IndexWriter.Close();
            }
            base.Close();
        }
    }
}
