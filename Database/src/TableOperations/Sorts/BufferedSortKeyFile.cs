/*
 * Reads a file of fixed-length sort keys front to back, one key per GetNext call, through a
 * reusable byte buffer that is refilled from a read-only sequential-scan stream. HasNext must be
 * checked before each GetNext, and Dispose closes the stream.
 */
using System;
using System.IO;

namespace Database.TableOperations.Sorts
{
    internal sealed class BufferedSortKeyFile : IDisposable
    {
        private string _fileName;
        private readonly long _bufferSizeInByte;
        private readonly int _sortKeyLength;
        private byte[] _buffer;
        private int _bufferPos;
        private readonly long _fileSizeInByte;
        private long _filePos;
        private long _usedBuffer;
        private readonly FileStream _stream;

        internal BufferedSortKeyFile(string fileName, int sortKeyLenght, long bufferSizeInByte)
        {
            _fileName = fileName;
            _sortKeyLength = sortKeyLenght;

            // initialize the filestream
            _stream = new FileStream(fileName, new FileStreamOptions()
            {
                Access = FileAccess.Read,
                Mode = FileMode.Open,
                Share = FileShare.Read,
                Options = FileOptions.SequentialScan,
            });

            _fileSizeInByte = _stream.Length;

            // The buffer never exceeds the file size, so a small file is read in a single call.
            _bufferSizeInByte = Math.Min(bufferSizeInByte, _fileSizeInByte);
            _buffer = new byte[_bufferSizeInByte];

            // filling the buffer (array) from the sorkkey-file...
            _usedBuffer = _stream.Read(_buffer);
            _filePos += _usedBuffer;
        }

        /// <summary>
        /// True while unread keys remain in the buffer or unread bytes remain in the file.
        /// </summary>
        public bool HasNext() => _bufferPos * _sortKeyLength < _usedBuffer || _filePos < _fileSizeInByte;

        public ReadOnlySpan<byte> GetNext()
        {
            // A refill happens only when the consumed bytes exactly equal the bytes last read, so
            // key boundaries stay aligned only when each read returns a multiple of the key
            // length. For example, key length 8 with a 64-byte buffer gives 8 keys per refill.
            if (_bufferPos * _sortKeyLength == _usedBuffer)
            {
                // the buffer is completly used..

                _usedBuffer = _stream.Read(_buffer);
                _filePos += _usedBuffer;
                _bufferPos = 0;
            }

            var pos = _bufferPos * _sortKeyLength;
            _bufferPos++;

            // The span points into the shared buffer, so its bytes are overwritten at the next
            // refill.
            return _buffer.AsSpan().Slice(pos, _sortKeyLength);
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _buffer = null;
        }
    }
}
