/*
 * Wraps a byte stream and, while reading, turns each CR LF pair into a single LF, passing lone CR
 * bytes and all other bytes through unchanged. Read pulls from the inner stream in 8096-byte
 * chunks and looks one byte past each CR, refilling the buffer when the CR is its last byte. All
 * other members forward to the inner stream, so Length, Position and Seek describe the raw bytes,
 * not the shorter output.
 */
using System.IO;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	public class EolCanonicalizingInputStream : Stream
	{
		public EolCanonicalizingInputStream(Stream @in)
		{
			this.@in = @in;
		}

		/// <summary>
		/// Example: the 6 input bytes a, CR, LF, b, CR, c come out as the 5 bytes a, LF, b, CR, c.
		/// </summary>
		public override int Read(byte[] bs, int off, int len)
		{
			if (len == 0)
			{
				return 0;
			}
			// cnt is set to -1 once the inner stream is exhausted, and every later call then
			// returns 0.
			if (this.cnt == -1)
			{
				return 0;
			}
			int start = off;
			int end = off + len;
			while (off < end)
			{
				if (this.ptr == this.cnt && !this.FillBuffer())
				{
					break;
				}
				byte b = this.buf[this.ptr++];
				if (b != 13)
				{
					bs[off++] = b;
				}
				else
				{
					// A CR that is the last byte of the input is emitted unchanged.
					if (this.ptr == this.cnt && !this.FillBuffer())
					{
						bs[off++] = 13;
						break;
					}
					if (this.buf[this.ptr] == 10)
					{
						bs[off++] = 10;
						this.ptr++;
					}
					else
					{
						bs[off++] = 13;
					}
				}
			}
			return off - start;
		}

		public override void Close()
		{
			this.@in.Close();
		}

		private bool FillBuffer()
		{
			this.cnt = this.@in.Read(this.buf, 0, this.buf.Length);
			if (this.cnt < 1)
			{
				this.cnt = -1;
				return false;
			}
			this.ptr = 0;
			return true;
		}

		public override bool CanRead
		{
			get
			{
				return this.@in.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return this.@in.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return this.@in.CanWrite;
			}
		}

		public override void Flush()
		{
			this.@in.Flush();
		}

		public override long Length
		{
			get
			{
				return this.@in.Length;
			}
		}

		public override long Position
		{
			get
			{
				return this.@in.Position;
			}
			set
			{
				this.@in.Position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return this.@in.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			this.@in.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.@in.Write(buffer, offset, count);
		}

		private readonly Stream @in;

		private readonly byte[] buf = new byte[8096];

		private int cnt;

		private int ptr;
	}
}
