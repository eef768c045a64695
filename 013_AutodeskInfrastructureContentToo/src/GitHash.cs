/*
 * Computes SHA-1 digests as lowercase hex strings. ForBlob hashes a header made of the type bytes,
 * the decimal content length and a zero byte, followed by the content itself. In text mode it
 * first turns CR LF into LF, so line endings do not change the result. ForStrings hashes the plain
 * concatenation of its strings with no header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	public class GitHash
	{
		public static string ForBlob(string path, bool isText = true)
		{
			string result;
			using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				result = GitHash.ForBlob(fileStream, isText);
			}
			return result;
		}

		public static string ForBlob(Stream strm, bool isText = true)
		{
			string result;
			using (SHA1Cng sha1Cng = new SHA1Cng())
			{
				using (CryptoStream cryptoStream = new CryptoStream(Stream.Null, sha1Cng, CryptoStreamMode.Write))
				{
					// The content is buffered in full because its length, measured after any
					// line-ending change, must be hashed before the content.
					using (MemoryStream memoryStream = new MemoryStream(65536))
					{
						if (isText)
						{
							// Disposing the canonicalizing wrapper closes strm, so in text mode
							// the caller's stream is closed afterwards, while in binary mode it is
							// left open.
							using (EolCanonicalizingInputStream eolCanonicalizingInputStream = new EolCanonicalizingInputStream(strm))
							{
								eolCanonicalizingInputStream.CopyTo(memoryStream);
							}
						}
						else
						{
							strm.CopyTo(memoryStream);
						}
						memoryStream.Seek(0L, SeekOrigin.Begin);
						long length = memoryStream.Length;
						cryptoStream.Write(GitHash.ENCODED_TYPE_BLOB, 0, GitHash.ENCODED_TYPE_BLOB.Length);
						// Example: 12 content bytes put the ASCII digits "12" into the header.
						byte[] bytes = Encoding.ASCII.GetBytes(length.ToString());
						cryptoStream.Write(bytes, 0, bytes.Length);
						cryptoStream.Write(GitHash.ENCODED_EOS, 0, GitHash.ENCODED_EOS.Length);
						memoryStream.CopyTo(cryptoStream);
						cryptoStream.FlushFinalBlock();
					}
					result = GitHash.ByteArrayToHexString(sha1Cng.Hash);
				}
			}
			return result;
		}

		public static string ForStrings(IEnumerable<string> data)
		{
			string result;
			using (SHA1Cng sha1Cng = new SHA1Cng())
			{
				using (CryptoStream cryptoStream = new CryptoStream(Stream.Null, sha1Cng, CryptoStreamMode.Write))
				{
					// StreamWriter encodes as UTF-8 without a byte-order mark, and no separator is
					// written between strings, so ["ab","c"] and ["a","bc"] hash alike.
					using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
					{
						foreach (string text in data)
						{
							streamWriter.Write(text);
						}
						streamWriter.Flush();
						// The hash becomes available only after the final block is flushed, so it
						// is read here, before the streams are disposed.
						cryptoStream.FlushFinalBlock();
						result = GitHash.ByteArrayToHexString(sha1Cng.Hash);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, high nibble first, so byte 163 gives "a3".
		/// </summary>
		public static string ByteArrayToHexString(byte[] Bytes)
		{
			StringBuilder stringBuilder = new StringBuilder(Bytes.Length * 2);
			string text = "0123456789abcdef";
			foreach (byte b in Bytes)
			{
				stringBuilder.Append(text[(int)(b >> 4)]);
				stringBuilder.Append(text[(int)(b & 15)]);
			}
			return stringBuilder.ToString();
		}

		private static readonly byte[] ENCODED_TYPE_BLOB = new byte[] { 98, 108, 111, 98, 32 };

		private static readonly byte[] ENCODED_EOS = new byte[1];
	}
}
