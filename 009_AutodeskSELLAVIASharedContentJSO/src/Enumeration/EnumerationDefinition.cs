/*
 * A plain property bag describing a column. Unlike BaseEnumerationDefinition, it stores Type as
 * given without conversion, defaults Type to "String", and defines no comparison or equality.
 */
using System;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    public class EnumerationDefinition
    {
        // Default constructor.. 
        //  Defaults to a string ..
        public EnumerationDefinition()
        {
            this.Description = null;
            this.ToolTip = null;
            this.Type = "String";
        }

        public string Description { get; set; }
        public string ToolTip { get; set; }
        public int UIOrderNo { get; set; }
        public string Type { get; set; }
        public bool isFilter { get; set; }
        public bool isResult { get; set; }
        public bool isSortProperty { get; set; }
        public bool isToolTip { get; set; }
    }
}
