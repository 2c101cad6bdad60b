/*
 * Turns an inner stream into a read-only stream of its AES-transformed bytes, pulling up to 64 KiB
 * of input per refill. Read hands out bytes from an output buffer and calls Fill when that buffer
 * is used up. Fill reads the next chunk, checks it against the expected input length and runs it
 * through the transform, switching to the final block on the last chunk. Subclasses choose only
 * the direction and the two length limits, through the protected constructor.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Read-only stream that runs an attachment's AES-256-CBC transform (zero padding, IV from
    /// <see cref="SecureMessageSerializer.GenerateIV"/>) over what it reads from an inner stream.
    /// </summary>
    public abstract class AttachmentCryptoStream : Stream
    {
        private const int CHUNK_SIZE = 65536;

        private Stream _inner;
        private bool _leaveOpen;
        private SymmetricAlgorithm _aes;
        private ICryptoTransform _transform;
        private byte[] _input = new byte[CHUNK_SIZE];
        /// <summary>
        /// One 16-byte block larger than a chunk, so the block transform of a full chunk has room;
        /// the final step replaces this array with the one TransformFinalBlock returns.
        /// </summary>
        private byte[] _output = new byte[CHUNK_SIZE + 16];
        private int _outputPos;
        private int _outputLen;
        private bool _finished;
        private long _inputRemaining;
        private long _outputRemaining;
        private bool _inputLengthKnown;

        /// <param name="inputLength">Bytes to read from the inner stream, or -1 to read to its end.</param>
        /// <param name="outputLength">Bytes to return at most, or -1 for all.</param>
        protected AttachmentCryptoStream(Stream inner, bool leaveOpen, Attachment attachment, bool encrypt, long inputLength, long outputLength)
        {
            _inner = inner;
            _leaveOpen = leaveOpen;
            _aes = new AesCryptoServiceProvider();
            _aes.Mode = CipherMode.CBC;
            _aes.Padding = PaddingMode.Zeros;
            byte[] iv = SecureMessageSerializer.GenerateIV(attachment.EncryptionKey);
            _transform = encrypt ? _aes.CreateEncryptor(attachment.EncryptionKey, iv) : _aes.CreateDecryptor(attachment.EncryptionKey, iv);
            // With inputLength -1, a short read is not an error and Fill stops only when the inner
            // stream returns 0. With a known length, a short read throws.
            _inputLengthKnown = inputLength >= 0;
            _inputRemaining = _inputLengthKnown ? inputLength : long.MaxValue;
            _outputRemaining = outputLength >= 0 ? outputLength : long.MaxValue;
        }

        /// <summary>
        /// Read-only and forward-only: the length and position members throw, as Seek and Write do.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Fill runs again while it has left nothing to hand out, until the transform is
            // finished; after that, an empty buffer makes Read return 0.
            while (_outputPos == _outputLen && !_finished)
            {
                Fill();
            }

            // The output cap trims the result. For example, with inputLength 112 and outputLength
            // 100, one Fill transforms all 112 bytes, yet Read returns only 100 in total and then
            // 0.
            int n = (int)Math.Min(Math.Min(count, _outputLen - _outputPos), _outputRemaining);
            Buffer.BlockCopy(_output, _outputPos, buffer, offset, n);
            _outputPos += n;
            _outputRemaining -= n;
            return n;
        }

        private void Fill()
        {
            int wanted = (int)Math.Min(CHUNK_SIZE, _inputRemaining);
            int read = 0;
            while (read < wanted)
            {
                int r = _inner.Read(_input, read, wanted - read);
                if (r == 0)
                {
                    break;
                }
                read += r;
            }

            if (read < wanted && _inputLengthKnown)
            {
                throw new EndOfStreamException("Unexpected end of attachment data.");
            }

            _inputRemaining -= read;
            _outputPos = 0;
            // Only a full chunk with more input still expected goes through TransformBlock; a
            // short chunk, or the chunk that used up a known length, is final. An unknown-length
            // stream that ends on a chunk boundary gets one more Fill, which reads 0 bytes and
            // finishes with an empty final block.
            if (read == CHUNK_SIZE && _inputRemaining > 0)
            {
                _outputLen = _transform.TransformBlock(_input, 0, read, _output, 0);
            }
            else
            {
                // Last chunk: a partial block is zero padded when encrypting.
                _output = _transform.TransformFinalBlock(_input, 0, read);
                _outputLen = _output.Length;
                _finished = true;
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing _transform makes a second Dispose do nothing.
            if (disposing && _transform != null)
            {
                _transform.Dispose();
                _aes.Dispose();
                _transform = null;
                if (!_leaveOpen)
                {
                    _inner.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
