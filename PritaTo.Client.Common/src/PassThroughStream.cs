/*
 * Wraps a stream and forwards every read, write, seek, flush and property to it, so its
 * capabilities, length and position are those of the inner stream.
 */
using System.IO;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Forwards everything to an inner stream but leaves it open when disposed, so a wrapping CryptoStream
    /// can be disposed without closing the stream beneath it.
    /// </summary>
    public class PassThroughStream : Stream
    {
        /// <summary>
        /// Set once and never replaced; a null stream fails on the first forwarded call rather than
        /// in the constructor.
        /// </summary>
        private Stream _inner;

        public PassThroughStream(Stream inner)
        {
            _inner = inner;
        }

        public override bool CanRead
        {
            get { return _inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _inner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _inner.CanWrite; }
        }

        public override long Length
        {
            get { return _inner.Length; }
        }

        public override long Position
        {
            get { return _inner.Position; }
            // Setting Position moves the inner stream's position; this wrapper keeps no position
            // of its own.
            set { _inner.Position = value; }
        }

        public override void Flush()
        {
            // Flush is passed on, so flushing the wrapper flushes the inner stream even though
            // disposing the wrapper does not close that stream.
            _inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
        }
    }
}
