/*
 * Writes an object of type T to an XML file with XmlSerializer and reads one back, turning any
 * exception into a false result or a null object instead of throwing.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace AdiCtC3DConverter
{
    public class XmlUtility<T> where T : class
    {
        // Serialize an object to a XML file
        public static bool Serialize(T rootDocument, string outputXmlFileName)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                // FileMode.Create overwrites an existing file, and the stream is closed when the
                // wrapping StreamWriter is disposed.
                FileStream fileStream = new FileStream(outputXmlFileName, FileMode.Create, FileAccess.Write);
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    xmlSerializer.Serialize(streamWriter, rootDocument);
                }
            }
            catch (Exception)
            {
                // A file may already exist here if the failure came during serialization.
                return false;
            }

            return true;
        }

        // Deserialize a XML file to an object
        public static T Deserialize(string inputXmlFileName)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                T rootDocument;
                using (FileStream fileStream = new FileStream(inputXmlFileName, FileMode.Open, FileAccess.Read))
                {
                    rootDocument = (T)xmlSerializer.Deserialize(fileStream);
                }
                return rootDocument;
            }
            catch (Exception)
            {
            }

            // Reached after any exception, so a missing file, malformed XML or a root element of
            // another type all give null.
            return null;
        }
    }
}
