// Stand-in for the AdiCtShortcut assembly (shell shortcut writer), which no registry serves.
// Writes a Shell Link (.lnk) file: the 76-byte header followed by the target path
// (RELATIVE_PATH) and the working folder (WORKING_DIR) as Unicode string data.
using System;
using System.IO;
using System.Text;

namespace AdiCtShortcut
{
    public static class ShortcutExternal
    {
        public static void CreateShortcut(string linkPath, string targetPath, string workingDirectory)
        {
            using (var w = new BinaryWriter(File.Create(linkPath)))
            {
                w.Write(0x4C);                                                    // HeaderSize
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray()); // LinkCLSID
                w.Write(0x08 | 0x10 | 0x80);                                      // HasRelativePath | HasWorkingDir | IsUnicode
                w.Write(File.Exists(targetPath) ? 0x20 : Directory.Exists(targetPath) ? 0x10 : 0); // FileAttributes
                w.Write(new byte[3 * 8 + 4]);                                     // times, FileSize
                w.Write(0); w.Write(1); w.Write((short)0); w.Write((short)0); w.Write(0); w.Write(0); // IconIndex, ShowCommand, HotKey, reserved
                foreach (string s in new[] { targetPath, workingDirectory })
                {
                    w.Write((ushort)s.Length);
                    w.Write(Encoding.Unicode.GetBytes(s));
                }
            }
        }
    }
}
