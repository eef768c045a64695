/*
 * Gives read-only, seekable access to any stream. A stream that can already seek is used directly
 * unless forceNew is set. Otherwise its remaining content is copied into memory when isSmall is
 * set, or into a temporary file, and the source is then closed. Writes and SetLength are refused,
 * and the other members forward to the chosen stream.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	public class SeekableWrapper : Stream
	{
		public SeekableWrapper(Stream wrappedStream, bool isSmall = false, bool forceNew = false)
		{
			if (wrappedStream.CanSeek && !forceNew)
			{
				this.m_stream = wrappedStream;
				return;
			}
			try
			{
				if (isSmall)
				{
					this.m_stream = new MemoryStream();
				}
				else
				{
					// The temp file is opened with delete sharing and then deleted by name. On
					// Windows it disappears once this handle closes, and its data stays readable
					// until then.
					string tempFileName = Path.GetTempFileName();
					this.m_stream = new FileStream(tempFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
					File.Delete(tempFileName);
				}
				wrappedStream.CopyTo(this.m_stream);
				this.m_stream.Seek(0L, SeekOrigin.Begin);
			}
			finally
			{
				// The source is closed even when the copy fails, so on the copying path the
				// wrapper owns the data from here on.
				wrappedStream.Close();
			}
		}

		public static SeekableWrapper Create(Stream wrappedStream, bool isSmall = false, bool forceNew = false)
		{
			return new SeekableWrapper(wrappedStream, isSmall, forceNew);
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override void Flush()
		{
			this.m_stream.Flush();
		}

		public override long Length
		{
			get
			{
				return this.m_stream.Length;
			}
		}

		public override long Position
		{
			get
			{
				return this.m_stream.Position;
			}
			set
			{
				this.m_stream.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return this.m_stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return this.m_stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Closes the underlying stream, which on the pass-through path is the caller's own stream.
		/// </summary>
		public override void Close()
		{
			this.m_stream.Close();
			base.Close();
		}

		protected Stream m_stream;
	}
}
