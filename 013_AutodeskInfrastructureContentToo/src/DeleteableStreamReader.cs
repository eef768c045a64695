/*
 * Opens a file for text reading while other handles may still read, delete or rename it.
 */
using System.IO;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	public class DeleteableStreamReader : StreamReader
	{
		public DeleteableStreamReader(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
		{
		}
	}
}
