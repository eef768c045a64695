/*
 * Writes values as indented JSON through Newtonsoft.Json and reads a T back from a file. File
 * writes use UTF-8; stream writes use UTF-8 without a byte order mark. The instance ToFile
 * serializes the JSONSerial object itself, so a derived class writes out its own public members.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
    /// <summary>
    /// Reads and writes an object of type T as indented JSON.
    /// </summary>
    public class JSONSerial<T>
    {
        public static T FromFile(string fileName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
        }

        public void ToFile(string fileName)
        {
            ToFile(fileName, this);
        }

        public static void ToFile(string fileName, object value)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(value, Formatting.Indented), Encoding.UTF8);
        }

        public static void ToStream(Stream stream, object value)
        {
            // leaveOpen is true, so the caller's stream stays open after the text is flushed; the
            // 1024 is the buffer size.
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            ToStreamWriter(writer, value);
        }

        public static void ToStreamWriter(StreamWriter writer, object value)
        {
            writer.Write(JsonConvert.SerializeObject(value, Formatting.Indented));
            writer.Flush();
        }
    }
}
