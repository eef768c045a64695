/*
 * Part-document subclass of CaDocument. It adds only two static flags, which are shared by all
 * instances and never serialized.
 */
using System;
using Inventor;

namespace SyneLor.Data
{
    [System.Serializable]
    public class CaPartDocument : CaDocument
    {
        /// <summary>
        /// Runs the base parameterless constructor, which binds to the active document.
        /// </summary>
        public CaPartDocument()
        {
        }

        public CaPartDocument(Document document) : base(document)
        {
        }

        public static bool IsPart = true;
        public static bool IsAssembly = false;
    }
}
