using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Summary description for Helpers
    /// </summary>
    public class Helpers
    {
        #region CombineGuids

        /// <summary>
        /// returns the combined GUID of the type name and the uuids given
        /// </summary>
        /// <param name="strOldGuid">the guid to be given as string</param>
        /// <param name="strTypeName">the type name to be added as string</param>
        public static string CombineGuids(string strOldGuid, string strTypeName)
        {
            // The result depends only on the concatenated text, so the same GUID string and type
            // name always give the same combined GUID, taken from the MD5 hash of that text.
            string strConcat = strOldGuid + strTypeName;

            Char[] charArray = strConcat.ToCharArray();

            byte[] byteArray = new byte[charArray.Length];

            for (int i = 0; i < charArray.Length; i++)
                byteArray[i] = Convert.ToByte(charArray[i]);

            MD5 hash = new MD5CryptoServiceProvider();

            // Create hash
            byte[] hashedBytes = hash.ComputeHash(byteArray);

            // Create new GUID
            Guid _uuid = new Guid(hashedBytes);

            // "D" format gives 32 hex digits in hyphenated groups without braces.
            return _uuid.ToString("D");
        }

        /// <summary>
        /// Null or empty input gives DBNull.Value so the result can go straight into a data column.
        /// Any other text must parse as a GUID or the Guid constructor throws.
        /// </summary>
        internal static object GuidFromString(string guidstr)
        {
            if (string.IsNullOrEmpty(guidstr) == true)
                return DBNull.Value;

            return new Guid(guidstr);
        }
        
        #endregion CombineGuids
    }
}
