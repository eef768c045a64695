namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ICPSCCommonMgdRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ICPSCCommonMgdRes() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper.ICPSCCommonMgdRes", typeof(ICPSCCommonMgdRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string IDS_ENTER_VALID_DIR {
            get {
                return ResourceManager.GetString("IDS_ENTER_VALID_DIR", resourceCulture);
            }
        }
        
        internal static string IDS_ENTER_VALID_FILENAME {
            get {
                return ResourceManager.GetString("IDS_ENTER_VALID_FILENAME", resourceCulture);
            }
        }
        
        internal static string IDS_EXCEL_NOSHEETERROR {
            get {
                return ResourceManager.GetString("IDS_EXCEL_NOSHEETERROR", resourceCulture);
            }
        }
        
        internal static string IDS_EXCEL_NOSHEETERROR_CAPTION {
            get {
                return ResourceManager.GetString("IDS_EXCEL_NOSHEETERROR_CAPTION", resourceCulture);
            }
        }
        
        internal static string IDS_EXPORT_ERROR {
            get {
                return ResourceManager.GetString("IDS_EXPORT_ERROR", resourceCulture);
            }
        }
        
        internal static string IDS_EXPORT_REPORT_RESERVED {
            get {
                return ResourceManager.GetString("IDS_EXPORT_REPORT_RESERVED", resourceCulture);
            }
        }
        
        internal static string IDS_KiloByte {
            get {
                return ResourceManager.GetString("IDS_KiloByte", resourceCulture);
            }
        }
        
        internal static string IDS_READ_ONLY {
            get {
                return ResourceManager.GetString("IDS_READ_ONLY", resourceCulture);
            }
        }
        
        internal static string IDS_REPLACE_FILE {
            get {
                return ResourceManager.GetString("IDS_REPLACE_FILE", resourceCulture);
            }
        }
        
        internal static string IDS_REPLACE_FILE_TITLE {
            get {
                return ResourceManager.GetString("IDS_REPLACE_FILE_TITLE", resourceCulture);
            }
        }
        
        internal static string IS_READONLY {
            get {
                return ResourceManager.GetString("IS_READONLY", resourceCulture);
            }
        }
        
        internal static string UNSAVED_DATA {
            get {
                return ResourceManager.GetString("UNSAVED_DATA", resourceCulture);
            }
        }
    }
}
