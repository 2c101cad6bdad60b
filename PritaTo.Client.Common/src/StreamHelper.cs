/*
 * Reads and writes a binary format on the stream given to the constructor. Integers are
 * big-endian, and strings and byte arrays are a four-byte length followed by the raw bytes, with
 * strings as UTF-8. All instance methods share that one stream, so the writer's Put calls must be
 * matched by the same Read calls in the same order on the reading side. Static helpers join and
 * compare byte arrays and copy one stream into another with progress reports.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PritaTo.Client.Common
{
    public class StreamHelper {
        private Stream _stream;

        public static byte[] Combine(params byte[][] arrays)
        {
            // The result's length is the sum of all inputs, and each array is copied right after
            // the previous one, so {1,2} and {3} give {1,2,3}.
            byte[] combined = new byte[arrays.Sum(a => a.Length)];
            int offset = 0;
            foreach (var array in arrays) {
                Buffer.BlockCopy(array, 0, combined, offset, array.Length);
                offset += array.Length;
            }
            return combined;
        }

        /// <summary>
        /// Copies one stream to another, returns the number of bytes copied.
        /// </summary>
        public static Int64 CopyStream(Stream dest, Stream source, ProgressHandler progressHandler = null)
        {
            Int64 bytesCopied = 0;
            try {
                byte[] buffer = new byte[65536];
                int bytesRead;
                // Reads continue in 64 KB blocks until Read returns 0. The handler gets the
                // running total after each write, for example 65536 and then 100000 for a
                // 100000-byte source.
                while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0) {
                    try {
                        dest.Write(buffer, 0, bytesRead);
                    } catch (Exception e) {
                        // Write errors are wrapped with true and pass unchanged through the outer
                        // catch below, while read errors are wrapped with false, so callers can
                        // tell which side failed.
                        throw new CopyStreamException(true, "Error writing to stream: " + e.Message, e);
                    }
                    bytesCopied += bytesRead;

                    // Report progress.
                    if (progressHandler != null) {
                        progressHandler(bytesCopied);
                    }
                }
            } catch (CopyStreamException) {
                throw;
            } catch (Exception e) {
                throw new CopyStreamException(false, "Error reading from stream: " + e.Message, e);
            }
            try {
                // The flush runs once after the whole copy, and a failure here counts as a
                // destination error.
                dest.Flush();
            } catch (Exception e) {
                throw new CopyStreamException(true, "Error flushing destination stream: " + e.Message, e);
            }
            return bytesCopied;
        }

        public static Boolean Equal(byte[] b1, byte[] b2)
        {
            // Arrays of different length are unequal without comparing any bytes. Otherwise the
            // first byte that differs ends the loop.
            if (b1.Length != b2.Length) {
                return false;
            }

            for (int idx = 0; idx < b1.Length; idx++) {
                if (b1[idx] != b2[idx]) {
                    return false;
                }
            }
            return true;
        }

        public StreamHelper(Stream stream)
        {
            _stream = stream;
        }

        public byte[] ReadBytes(int n)
        {
            byte[] buf = new byte[n];

            // A single Read call may return fewer bytes than asked on network streams, so reads
            // repeat until n bytes arrive or the stream ends.
            int total = 0;
            while (total < n) {
                int read = _stream.Read(buf, total, n - total);
                // Zero from Read means end of stream, so a short stream throws ParseException
                // instead of returning a partly filled buffer.
                if (read <= 0) {
                    throw new ParseException("Unexpected end of data stream");
                }
                total += read;
            }
            return buf;
        }

        public static int byteToInt(byte b)
        {
            return b & 0xff;
        }

        public int ReadInt()
        {
            byte[] buf = ReadBytes(4);            
            // The first byte is the most significant, so bytes 00 00 01 02 give 258.
            return
                (byteToInt(buf[0]) << 24) |
                (byteToInt(buf[1]) << 16) |
                (byteToInt(buf[2]) << 8) |
                (byteToInt(buf[3]) << 0);
        }

        public static long byteToLong(byte b)
        {
            // The long mask keeps the shifts below in 64-bit arithmetic. An int shift would use
            // only the low five bits of counts such as 56.
            return b & 0xffL;
        }

        public long ReadLong()
        {
            byte[] buf = ReadBytes(8);
            return
                (byteToLong(buf[0]) << 56) |
                (byteToLong(buf[1]) << 48) |
                (byteToLong(buf[2]) << 40) |
                (byteToLong(buf[3]) << 32) |
                (byteToLong(buf[4]) << 24) |
                (byteToLong(buf[5]) << 16) |
                (byteToLong(buf[6]) << 8) |
                (byteToLong(buf[7]) << 0);
        }

        public void PutInt(int theValue)
        {
            byte[] buf = new byte[4];
            // Writes the most significant byte first, matching ReadInt, so 258 becomes 00 00 01
            // 02.
            buf[0] = (byte)((theValue >> 24) & 0xff);
            buf[1] = (byte)((theValue >> 16) & 0xff);
            buf[2] = (byte)((theValue >> 8) & 0xff);
            buf[3] = (byte)((theValue >> 0) & 0xff);
            _stream.Write(buf, 0, 4);
        }

        public Int16 ReadShort()
        {
            byte[] buf = ReadBytes(2);
            // Two bytes are read big-endian, so bytes 01 02 give 258.
            return (Int16)(((byteToInt(buf[0]) << 8) |
                            (byteToInt(buf[1]) << 0)) & 0xffff);
        }

        public void PutShort(Int16 theValue)
        {
            byte[] buf = new byte[2];
            buf[0] = (byte)((theValue >> 8) & 0xff);
            buf[1] = (byte)((theValue >> 0) & 0xff);
            _stream.Write(buf, 0, 2);
        }

        public void PutLong(Int64 theValue)
        {
            byte[] buf = new byte[8];
            buf[0] = (byte)((theValue >> 56) & 0xff);
            buf[1] = (byte)((theValue >> 48) & 0xff);
            buf[2] = (byte)((theValue >> 40) & 0xff);
            buf[3] = (byte)((theValue >> 32) & 0xff);
            buf[4] = (byte)((theValue >> 24) & 0xff);
            buf[5] = (byte)((theValue >> 16) & 0xff);
            buf[6] = (byte)((theValue >> 8) & 0xff);
            buf[7] = (byte)((theValue >> 0) & 0xff);
            _stream.Write(buf, 0, 8);
        }

        // Read string from stream - encoded as UTF8.
        public string ReadString()
        {
            // { Int length, Raw data }
            byte[] data = ReadBinary();
            return System.Text.Encoding.UTF8.GetString(data);
        }

        // Write string to stream - encoded as UTF8.
        public void PutString(string theValue)
        {
            byte[] buf = Encoding.UTF8.GetBytes(theValue);
            // The prefix counts UTF-8 bytes, not characters, so "é" writes a length of 2.
            PutInt(buf.Length);
            if (buf.Length > 0) {
                _stream.Write(buf, 0, buf.Length);
            }
        }

        // Read binary from stream (length prefixed).
        public byte[] ReadBinary()
        {
            int length = ReadInt();
            // A negative prefix is rejected before any buffer is allocated.
            if (length < 0) {
                throw new ParseException("Invalid data length.");
            }

            // A non-seekable stream cannot report how much data is left, so the bytes are read in
            // chunks instead of allocating the whole prefixed length up front.
            if (!_stream.CanSeek) {
                return ReadBinaryChunked(length);
            }

            // On a seekable stream, a prefix larger than the remaining bytes throws before the
            // buffer is allocated.
            if (length > _stream.Length - _stream.Position) {
                throw new ParseException("Unexpected end of data stream.");
            }

            byte[] buf = new byte[length];

            if (_stream.Read(buf, 0, length) != length) {
                throw new ParseException("Unexpected end of data stream.");
            }
            return buf;
        }

        // Read a known number of bytes in chunks, so memory grows only with the data actually present.
        private byte[] ReadBinaryChunked(int length)
        {
            using (var ms = new MemoryStream()) {
                // The chunk is at most 64 KB and smaller for short data. A length of 0 gives an
                // empty chunk, skips the loop and returns an empty array.
                byte[] chunk = new byte[Math.Min(length, 65536)];
                int remaining = length;
                while (remaining > 0) {
                    // Each read asks for no more than is still needed, so bytes that belong to the
                    // next value stay in the stream.
                    int read = _stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    if (read <= 0) {
                        throw new ParseException("Unexpected end of data stream.");
                    }
                    ms.Write(chunk, 0, read);
                    remaining -= read;
                }
                return ms.ToArray();
            }
        }

        // Write binary to stream (length prefixed).
        public void PutBinary(byte[] theValue)
        {
            // An empty array writes only the four-byte zero prefix, which ReadBinary reads back as
            // an empty array.
            PutInt(theValue.Length);
            if (theValue.Length > 0) {
                _stream.Write(theValue, 0, theValue.Length);
            }
        }

        // Read byte.
        public byte ReadByte()
        {
            return (byte)(_stream.ReadByte() & 0xff);
        }

        // Write byte.
        public void PutByte(byte b)
        {
            _stream.WriteByte(b);
        }
    }
}
