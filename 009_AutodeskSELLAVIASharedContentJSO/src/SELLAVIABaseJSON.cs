using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Web.Script.Serialization;

/// <summary>
/// this namespace contains functions to help read and write JSON files to
/// the JavaScript specifications
/// </summary>
namespace Autodesk.SELLAVIASharedContent.JSONUtils
{
    /// <summary>
    /// this class contains functions to help read and write JSON
    /// objects to the JavaScript specifications
    /// </summary>
    public class SELLAVIABaseJSON
    {
        /// <summary>
        /// the actual dictionary to hold the file data
        /// </summary>
        protected Dictionary<string, object> m_props = null;

        /// <summary>
        /// Last path read from or written to. The parameterless WriteToFile uses it as its target.
        /// </summary>
        private string m_FilePath;

        /// <summary>
        /// default constructor for the JavaScriptJSON object
        /// </summary>
        public SELLAVIABaseJSON()
        {
        }

        public SELLAVIABaseJSON(Dictionary<string, object> props)
        {
            // The dictionary passed in is stored as given and is not copied. Later changes through
            // Properties are seen by the caller's dictionary.
            m_props = props;
        }

        /// <summary>
        /// this function is used to obtain the dictionary that holds the JSON
        /// file after desearalization
        /// </summary>
        /// <returns>properties dictionary of the JSON file</returns>
        [JsonIgnore]
        public virtual IDictionary<string, object> Properties
        {
            get
            {
                // Created lazily, so Properties never returns null, even before any read.
                if (m_props == null)
                {
                    m_props = new Dictionary<string, object>();
                }
                return m_props;
            }
        }

        /// <summary>
        /// this function is used to retrieve a particular property from the 
        /// dictionary and return it in object form
        /// </summary>
        /// <param name="name">the key in the dictionary</param>
        /// <param name="deflt">the default value to return if no key exists</param>
        /// <returns>the dictionary value in object form</returns>
        public virtual object GetPropertyValue(string name, object deflt = null)
        {
            object t = null;

            // A key that is present with a null value returns null, not deflt.
            if (!Properties.TryGetValue(name, out t))
            {
                return deflt;
            }
            return t;
        }

        /// <summary>
        /// Specialized function to handle the double type. In 4.5 it does not
        /// seem that they are able to be serialized as doubles. They are coming
        /// in as decimals
        /// </summary>
        /// <param name="name">Name of the element to return</param>
        /// <param name="deflt">Default value if the requested name is not found</param>
        /// <returns></returns>
        public object GetPropertyValue(string name)
        {
            return GetPropertyValue(name, (object)null);
        }

        public virtual double GetPropertyValue(string name, double deflt = -1)
        {
            object t = null;

            // JavaScriptSerializer gives numbers back as int or decimal, never double, so the
            // value is converted and not cast. A value that is not numeric throws here and is not
            // replaced by deflt.
            if (!Properties.TryGetValue(name, out t) || t == null)
            {
                return deflt;
            }

            return (double)Convert.ChangeType(t, typeof(double));
        }

        /// <summary>
        /// Specialized handling of Guid to resolve bug created b the json serializer.
        /// 
        /// When we encode, we encode a proper Guid as a string, so when we decode, the stored
        /// value is parsed back from its string form into a Guid.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="deflt"></param>
        /// <returns></returns>
        public virtual System.Guid GetPropertyValue(string name, System.Guid deflt)
        {
            object t = null;

            if (!Properties.TryGetValue(name, out t) || t == null)
            {
                return deflt;
            }

            // Guids are stored as strings in JSON, so they are parsed back from their text. Text
            // that is not a GUID throws.
            return new System.Guid(t.ToString());
        }

        /// <summary>
        /// this function allows the retrieval of a dictionary value and type
        /// casts it into the specified type
        /// </summary>
        /// <param name="name">the key in the dictionary</param>
        /// <param name="deflt">the default value to return</param>
        /// <typeparam name="T">the type to cast the dictionary value to</typeparam>
        /// <returns>the dictionary value in the specified type</returns>
        public T GetPropertyValue<T>(string name)
        {
            return GetPropertyValue<T>(name, default(T));
        }

        public virtual T GetPropertyValue<T>(string name, T deflt)
        {
            object t = null;

            if (!Properties.TryGetValue(name, out t))
            {
                return deflt;
            }
            T toRet;            
            // A stored null yields default(T) when no default is given. Otherwise the default
            // itself goes through the conversion below.
            if (t == null)
            {
                if (deflt == null)
                {
                    return default(T);
                }
                else
                {
                    t = deflt;
                }
            }

            try
            {
                toRet = (T) Convert.ChangeType(t, typeof(T));
            }
            catch (InvalidCastException)
            {
                // Guid does not implement IConvertible, so a Guid value is retried as its string
                // form. This lets T = string read a Guid.
                System.Type casttype = t.GetType();
                if (casttype == typeof(System.Guid))
                {
                    t = t.ToString();
                }
                try
                {
                    toRet = (T) Convert.ChangeType(t, typeof(T));
                }
                catch (InvalidCastException)
                {
                    toRet = deflt;
                }                
            }
            return toRet;
        }

        /// <summary>
        /// this function is used to set a dictionary value with the
        /// object
        /// </summary>
        /// <param name="name">the key in the dictionary</param>
        /// <param name="value">the object to add to the dictionary</param>
        public virtual void SetPropertyValue(string name, object value, bool checkOwner = false)
        {
            // checkOwner is not used here and exists for overriding classes. An existing key
            // is overwritten.
            Properties[name] = value;
        }

        public void SetPropertyValue<T>(string name, T value)
        {
            SetPropertyValue(name, (object)value, false);
        }

        /// <summary>
        /// Keeps reference to the string name of the file we are going to write to in persistant storage.
        /// </summary>
        [JsonIgnore]
        public string FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }

        /// <summary>
        /// this function is used to read JSON data from a file and store
        /// the results in the dictionary
        /// </summary>
        /// <param name="path">the file to read the data from</param>
        public void ReadFromFile(string path)
        {
            // FilePath is set before the read, so it still points at path if the read or parse
            // throws.
            FilePath = path;

            using (StreamReader file = new StreamReader(path))
            {
                ReadFromString(file.ReadToEnd());
            }
        }

        /// <summary>
        /// this function is used to read JSON data from a stream and store
        /// the results in the dictionary
        /// </summary>
        /// <param name="strm">the stream to read the data from</param>
        public void ReadFromStream(StreamReader strm)
        {
            if (strm == null)
                return; // Nothing to do.

            this.ReadFromString(strm.ReadToEnd());
        }

        /// <summary>
        /// this function is used to read JSON data from a string and store
        /// the results in the dictionary
        /// </summary>
        /// <param name="jsonData">the string holding the data</param>
        public virtual void ReadFromString(String jsonData)
        {
            // Empty input leaves the current properties untouched and does not clear them.
            if (string.IsNullOrEmpty(jsonData))
            {
                return;
            }

            JavaScriptSerializer jsSS = new JavaScriptSerializer();

            // this fixed an exception about JSON file too long

            if (jsonData.Length > jsSS.MaxJsonLength)
            {
                jsSS.MaxJsonLength = Convert.ToInt32(jsonData.Length * 1.25);
            }
            // The whole dictionary is replaced, so keys from any earlier read do not survive.
            m_props = jsSS.Deserialize<Dictionary<string, object>>(jsonData);
        }

        /// <summary>
        /// Write out the current file
        /// </summary>
        /// <returns></returns>
        public bool WriteToFile()
        {
            return WriteToFile(FilePath);
        }

        /// <summary>
        /// this function is used to write the JSON object to a file
        /// </summary>
        /// <param name="path">the file to write the object to</param>
        public virtual bool WriteToFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                IDictionary<string, object> output = this.Properties;
                // An empty property set writes nothing, returns false and leaves any existing file
                // as it is.
                if (output.Count > 0)
                {
                    var jsonData = JsonConvert.SerializeObject(output, Newtonsoft.Json.Formatting.Indented);
                    return WriteToFile(path, jsonData);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// this function is used to write the outputData to a file
        /// </summary>
        /// <param name="path">the file to write the data to</param>
        /// <param name="outputData">the data to write to the file</param>
        public bool WriteToFile(string path, SELLAVIADictionary<string, object> outputData)
        {
            if (!string.IsNullOrEmpty(path) && outputData != null)
            {
                var jsonData = JsonConvert.SerializeObject(outputData, Newtonsoft.Json.Formatting.Indented);
                return WriteToFile(path, jsonData);
            }
            return false;
        }

        /// <summary>
        /// this function is used to write the outputData to a file
        /// </summary>
        /// <param name="path">the file to write the data to</param>
        /// <param name="outputData">the data to write to the file</param>
        public bool WriteToFile(string path, Dictionary<string, object> outputData)
        {
            if (!string.IsNullOrEmpty(path) && outputData != null)
            {
                var jsonData = JsonConvert.SerializeObject(outputData, Newtonsoft.Json.Formatting.Indented);
                return WriteToFile(path, jsonData);
            }
            return false;
        }

        /// <summary>
        /// this function is used to write the outputData to a file
        /// </summary>
        /// <param name="path">the file to write the data to</param>
        /// <param name="jsonData">the data to write to the file</param>
        protected bool WriteToFile(string path, string jsonData )
        {
            // Returns true only when the file on disk was created or its content changed.
            // Identical content returns false.
            bool bWrote = false;

            // Do not roll over if nothing to write.
            if ( (!string.IsNullOrEmpty(path)) && (!string.IsNullOrEmpty(jsonData)))
            {
                // A successful call retargets FilePath, so the parameterless WriteToFile goes to
                // this path afterwards.
                this.FilePath = path; // keep track of which file we are writing...
                bWrote = true;

                // Make sure we have a spot to write to.
                string directoryPath = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // We will write to a temp file and only overwrite the one on the disk if different.
                bool bNeedToRoll = false;
                string pathWrite = path;
                // An existing file is first written to a temp file and compared, so unchanged
                // content never touches the original or its backup.
                if (File.Exists(path))
                {
                    bNeedToRoll = true;
                    // generate a temporary filename
                    pathWrite = Path.GetTempFileName();
                    bWrote = false; // we don't really know if we wrote it yet...
                }

                // Write the file out as text.
                // if not Already there, NO ROLL!!!
                using ( StreamWriter outputFile = new StreamWriter(pathWrite ) )
                {
                    outputFile.Write(jsonData);
                    outputFile.Close();
                }

                if ( bNeedToRoll )
                {
                    // Do a byte by byte test for determine the need to roll all our writes back...
                    if (!HelperUtils.FileCompare(pathWrite, path))
                    {
                        // Ok... it is different. Let us roll between a primary file and a
                        // backup file that is older.
                        string fileName_back = this.FilePath + ".bak";
                        // reset old backup copy
                        if (File.Exists(fileName_back))
                            File.Delete(fileName_back);
                        File.Move(this.FilePath, fileName_back);

                        using (StreamWriter outputFile = new StreamWriter(path))
                        {
                            outputFile.Write(jsonData);
                            outputFile.Close();
                        }
                        bWrote = true;
                    }

                    // Clean up the temp file.
                    File.Delete(pathWrite);
                }
            }
            return bWrote;
        }
    }
}
