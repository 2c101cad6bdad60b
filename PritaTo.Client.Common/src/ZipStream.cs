/*
 * Wraps DeflateStream so that compressed output gets a two-byte header in front and a big-endian
 * Adler-32 checksum of the uncompressed input after it. Reads skip the same two header bytes.
 * Every byte passes through an inner counting stream whose Length gives CompressedSize once Close
 * has run.
 */
using System;
using System.IO;
using System.IO.Compression;
namespace PritaTo.Client.Common
{
	public class ZipStream : DeflateStream
	{
		const UInt32 MOD_ADLER = 65521;
		/// <summary>
		/// Running Adler-32 sums, starting at a = 1 and b = 0 as the algorithm requires; Write
		/// updates them.
		/// </summary>
		UInt32 a = 1, b = 0;
		CompressionMode _mode;
		long _compressedSize;
		private bool _bFirstOp = true;
		private bool _bClosed = false;

		private ZipStream(Stream stream, CompressionMode mode)
			: base(new CountLengthStream(stream), mode)
		{
			_mode = mode;
		}

		public ZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
			: base(new CountLengthStream(stream), mode, leaveOpen)
		{
			_mode = mode;
		}

		/// <summary>
		/// The two header bytes are skipped unchecked before the first inflate read.
		/// </summary>
		public override int Read(byte[] array, int offset, int count)
		{
			if (_bFirstOp)
			{
				byte[] header = new byte[2];
				BaseStream.Read(header, 0, 2);
				_bFirstOp = false;
            }
			return base.Read(array, offset, count);
		}

		public override void Write(byte[] array, int offset, int count)
		{
			if (_bFirstOp)
			{
				byte[] header = new byte[] { 0x58, 0x85 };
				BaseStream.Write(header, 0, 2);
				_bFirstOp = false;
			}
			// The checksum covers the uncompressed bytes, so it is updated before they go to the
			// compressor.
			AdlerInput(array, offset, count);
			base.Write(array, offset, count);
		}

		public override void Flush()
		{
			base.Flush();
		}

		public override void Close()
		{
			if (_bClosed)
				return;
			_bClosed = true;
			Stream baseStream = BaseStream;
			// The base close flushes the last compressed block first, so the checksum lands after
			// all compressed data. CompressedSize stays 0 in decompress mode and when nothing was
			// written.
			base.Close();
			if (_mode == CompressionMode.Compress && baseStream.Length > 0)
			{
				int adler = (int)AdlerComplete();
				byte[] full_adler = { (byte)((adler >> 24) & 255),
					(byte)((adler >> 16) & 255),
					(byte)((adler >> 8) & 255),
					(byte)(adler & 255)
				};
				baseStream.Write(full_adler, 0, 4);
				_compressedSize = baseStream.Length; // required to get the actual compressed length
			}
		}

		public long CompressedSize
		{
			get { return _compressedSize; }
		}

		void AdlerInput(byte[] buff, int offset, int count)
		{
			while (count > 0)
			{
				// Limiting each run to 5550 bytes lets both 32-bit sums be reduced before they
				// could overflow.
				UInt32 n = (UInt32)((count > 5550) ? 5550 : count);
				count -= (int)n;
				do
				{
					a += (UInt32)buff[offset++];
					b += a;
				} while (--n > 0);
				// Since 65536 ≡ 15 (mod 65521), the high half folds into the low half times 15;
				// for example, a = 65541 gives 5 + 1 * 15 = 20, which is 65541 mod 65521.
				a = (a & 0xffff) + (a >> 16) * (65536 - MOD_ADLER);
				b = (b & 0xffff) + (b >> 16) * (65536 - MOD_ADLER);
			}
			if (a >= MOD_ADLER) a -= MOD_ADLER;
			b = (b & 0xffff) + (b >> 16) * (65536 - MOD_ADLER);
			if (b >= MOD_ADLER) b -= MOD_ADLER;
		}

		UInt32 AdlerComplete()
		{
			// Packs b into the high 16 bits and a into the low; with no input this gives 1, and
			// for the single byte 97 it gives 0x00620062.
			return (b << 16) | a;
		}

		/// <summary>
		/// Counts bytes in either direction so the compressed size is known without relying on the
		/// underlying stream's Length; positioning is unsupported.
		/// </summary>
		class CountLengthStream : Stream
		{
			Stream _stream;
			long _len = 0;

			public CountLengthStream(Stream stream)
			{
				_stream = stream;
			}

			public override bool CanRead
			{
				get { return _stream.CanRead; }
			}

			public override bool CanSeek
			{
				get { return _stream.CanSeek; }
			}

			public override bool CanWrite
			{
				get { return _stream.CanWrite; }
			}

			public override void Flush()
			{
				_stream.Flush();
			}

			public override long Length
			{
				get { return _len; }
			}

			public override long Position
			{
				get
				{
					throw new NotImplementedException("The method or operation is not implemented.");
				}
				set
				{
					throw new NotImplementedException("The method or operation is not implemented.");
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int bytesRead = _stream.Read(buffer, offset, count);
				_len += bytesRead;
				return bytesRead;
			}

			public override long Seek(long offset, System.IO.SeekOrigin origin)
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}

			public override void SetLength(long value)
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				_stream.Write(buffer, offset, count);
				_len += count;
			}
		}
	}
}
