using System.Collections.Generic;
using System.Text;

namespace ApplicationLogic.IOWrapper.Writer
{
    /// <summary>
    /// Base of the record writers (e.g. CSVWriter): target file, encoding and the number of data records written.
    /// </summary>
    public abstract class BaseWriter : IDisposable
    {
        public string FileName { get; protected set; }

        public Encoding Encoding { get; protected set; }

        /// <summary>
        /// Data records written so far (headers not counted).
        /// </summary>
        public int RecordCounter { get; protected set; }

        protected BaseWriter(string fileName, Encoding encoding)
        {
            FileName = fileName;
            Encoding = encoding;
        }

        public abstract void Dispose();

        public abstract void WriteHeader(string[] header);

        public abstract void WriteHeader(List<string> header);

        public abstract void WriteRecord(object[] record);

        public abstract void WriteRecord(string[] record);

        public abstract void WriteRecord(List<object> record);

        public abstract void WriteRecord(List<string> record);
    }
}
