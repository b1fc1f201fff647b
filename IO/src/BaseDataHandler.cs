using System;
using System.Threading;
using System.IO;

namespace IO
{
    /// <summary>
    /// Base for every column file handler: owns one file stream and one byte buffer sized to hold
    /// BufferSize values of ByteSize bytes each.
    /// </summary>
    public abstract class BaseDataHandler<T> : IDisposable{
        public readonly int ByteSize;
        public readonly int BufferSize;

        protected int BufferSizeInByte;
        protected int BufferPosition;
        protected byte[] Buffer;
        protected FileStream Stream;
        protected string DataPath;
        protected int ValueCount;
        //Set here the time to wait before a retry on sharing violation exception ( in milliseconds )
        private readonly int _delayOnRetry_ms = 20;

        public BaseDataHandler(string fileName, int byteSize, int bufferSize)
        {
            ByteSize = byteSize;
            BufferSize = bufferSize;
            // Example: an 8-byte date column with bufferSize 1000 gets an 8000-byte buffer.
            BufferSizeInByte = bufferSize * byteSize;
            Buffer = new byte[BufferSizeInByte];
            this.DataPath = fileName;
            ValueCount = 0;
        }

        /// <summary>
        /// Opens the file for writing (created or truncated) or for reading, allowing other readers
        /// to share it, and retries up to 5 times on transient IO errors.
        /// </summary>
        protected FileStream WaitForFile(string fileName, bool isWrite, bool randomAccess)
        {
            FileStream stream = null;
            int retryCounter = 5;
            // Each failed attempt sleeps 20 ms, so a persistent sharing violation gives up after
            // about 100 ms.
            for (int i = 1; i <= retryCounter; i++)
            {
                try
                {
                    stream = new(fileName, new FileStreamOptions
                    {
                        Access = isWrite ? FileAccess.Write : FileAccess.Read,
                        Mode = isWrite ? FileMode.Create : FileMode.Open,
                        Share = FileShare.Read,
                        Options = randomAccess ? FileOptions.RandomAccess : FileOptions.SequentialScan
                    });
                    return stream;
                }
                catch (DriveNotFoundException)
                {
                    throw;
                }
                catch (DirectoryNotFoundException)
                {
                    throw;
                }
                catch (FileNotFoundException) // the file does not exist, so a retry won't help
                {
                    throw;
                }
                catch (IOException ex) when ((i <= retryCounter))
                {
                    //Other IO errors (e.g. a sharing violation with another process) may be temporary, so wait and retry
                    Thread.Sleep(_delayOnRetry_ms);
                    continue;
                }
                catch
                {
                    //File is unrecoverably unavailable and there are no more attempts to wait until it can be accessed, we throw the exception to the top
                    stream?.Dispose();
                    throw;
                }
            }

            // Reached only when every attempt hit a retryable IO error.
            throw new Exception(string.Format("BaseReader: WaitForFile({0}) failed.", fileName));

        }

        /// <summary>
        /// Safe to call more than once: the stream and buffer are nulled after disposal.
        /// </summary>
        public virtual void Close()
        {
            Stream?.Dispose();
            Stream = null;
            Buffer = null;
        }

        public void Dispose()
        {
            Close();
        }

        public string GetDataPath()
        {
            return this.DataPath;
        }

    }
}
