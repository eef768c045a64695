/*
 * Top-level XML object pairing a vendor name with the parts it serializes.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace AdiCtC3DConverter.Model
{
    [Serializable]
    public class RootDocument
    {
        public RootDocument()
        {
            Parts = new List<Part>();
        }

        /// <summary>
        /// Keeps the caller's list reference as Parts instead of copying it.
        /// </summary>
        public RootDocument(string vendor, List<Part> parts)
        {
            Parts = parts;
            Vendor = vendor;
        }

        public string Vendor { get; set; }
        public List<Part> Parts { get; set; }
    }
}
