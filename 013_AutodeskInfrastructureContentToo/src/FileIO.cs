/*
 * Small file-system helpers: a recursive directory copy that strips chosen attributes from each
 * copied file, a file-name sanitizer, and a chunked stream copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	public class FileIO
	{
		public static void CopyDirectory(string srcDir, string dstDir, bool recursive, bool overwrite = false, FileAttributes attribsToRemove = FileAttributes.ReadOnly)
		{
			DirectoryInfo di = new DirectoryInfo(srcDir);
			if (!di.Exists)
			{
				throw new DirectoryNotFoundException(srcDir);
			}
			if (!Directory.Exists(dstDir))
			{
				Directory.CreateDirectory(dstDir);
			}
			// Masking with the complement clears only the requested bits, so with the default a
			// read-only source file becomes a writable copy.
			FileAttributes stayBits = ~attribsToRemove;
			foreach (FileInfo file in di.GetFiles())
			{
				string tgtFile = Path.Combine(dstDir, file.Name);
				// With overwrite false, an existing target file makes CopyTo throw, which stops
				// the copy part-way.
				file.CopyTo(tgtFile, overwrite);
				File.SetAttributes(tgtFile, File.GetAttributes(tgtFile) & stayBits);
			}
			if (!recursive)
			{
				return;
			}
			foreach (DirectoryInfo dSub in di.GetDirectories())
			{
				FileIO.CopyDirectory(dSub.FullName, Path.Combine(dstDir, dSub.Name), recursive, overwrite, attribsToRemove);
			}
		}

		public static string PathQuote(string path)
		{
			StringBuilder sb = new StringBuilder(path.Length);
			sb.Append(path);
			// Replaces every character that is not allowed in a file name, directory separators
			// included, so on Windows "a/b:c" becomes "a_b_c".
			foreach (char ch in Path.GetInvalidFileNameChars())
			{
				sb.Replace(ch, '_');
			}
			return sb.ToString();
		}

		public static void CopyStream(Stream src, Stream dst)
		{
			// Copies from the current position of src until Read returns 0, and neither stream is
			// flushed or rewound.
			byte[] buff = new byte[8192];
			int read = 0;
			while ((read = src.Read(buff, 0, 8192)) > 0)
			{
				dst.Write(buff, 0, read);
			}
		}
	}
}
