/*
 * Static helpers that turn an object of type T into XML and back, through a file, a stream or a
 * string, using XmlSerializer. Every method catches all exceptions, so failure shows only as
 * false, an empty string or null, which callers cannot tell apart from a null input.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace LanraLin
{
    public class XmlUtility<T> where T : class
    {
        public static bool Serialize(T rootDocument, string outputXmlFileName)
        {
            try
            {
                XmlSerializer rootSerializer = new XmlSerializer(typeof(T));
                // FileMode.Create makes a new file or truncates an existing one; disposing the
                // StreamWriter also closes this stream.
                FileStream fStream = new FileStream(outputXmlFileName, FileMode.Create, FileAccess.Write);

                using (StreamWriter fWriter = new StreamWriter(fStream))
                {
                    // Serialize rootDocument to fWriter and close the StreamWriter 
                    rootSerializer.Serialize(fWriter, rootDocument);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static string Serialize(T rootDocument, System.Text.Encoding encoding)
        {
            try
            {
                // A null document yields an empty string, the same result as a failed
                // serialization.
                if (rootDocument == null)
                {
                    return String.Empty;
                }

                XmlSerializer rootSerializer = new XmlSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream())
                {
                    rootSerializer.Serialize(ms, rootDocument);
                    // GetBuffer returns the whole backing array, so the length limits decoding to
                    // the bytes written; the caller's encoding decodes them whatever encoding the
                    // serializer used.
                    return encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                }
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        public static T Deserialize(string inputXmlFileName)
        {
            try
            {
                T ret;
                XmlSerializer rootSerializer = new XmlSerializer(typeof(T));
                // The file must exist; FileMode.Open throws otherwise, which turns into a null
                // result.
                using (FileStream fStream = new FileStream(inputXmlFileName, FileMode.Open, FileAccess.Read))
                {
                    // Deserialize from fStream to rootDocument
                    ret = (T)rootSerializer.Deserialize(fStream);
                }
                return ret;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static T Deserialize(Stream inputXmlStream)
        {
            try
            {
                T ret;
                // The stream is read from its current position and is not closed; the caller keeps
                // ownership.
                XmlSerializer rootSerializer = new XmlSerializer(typeof(T));

                // Deserialize from inputXmlStream to rootDocument
                ret = (T)rootSerializer.Deserialize(inputXmlStream);
                return ret;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static T Deserialize(string inputXml, System.Text.Encoding encoding)
        {
            try
            {
                if (string.IsNullOrEmpty(inputXml))
                {
                    return null;
                }
                XmlSerializer rootSerializer = new XmlSerializer(typeof(T));
                // The string is encoded back to bytes with the given encoding before parsing.
                using (MemoryStream ms = new MemoryStream(encoding.GetBytes(inputXml)))
                {
                    // Deserialize from ms to rootDocument
                    T ret = (T)rootSerializer.Deserialize(ms);
                    return ret;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
