/*
 * Holds the add-in's process-wide state in static members: the Inventor application, the current
 * document with its assembly flag, a client id and an assembly-generation flag. It also exposes
 * the shared transaction manager singleton. ActiveDocument is loaded lazily from the application
 * on first read, and its setter classifies each document it is given.
 */
using SyneLor.Processor;


namespace SyneLor.Globals
{
    public static class CaAddInGlobals
    {
        private static dynamic m_Application = null;
        public static bool IsRealInventorServer = false;
        private static dynamic m_Document = null;
        public static bool IsAssembly = false;
        private static bool m_IsAssemblyGeneration = false;

        public static Inventor.InventorServer Application { get => m_Application; set => m_Application = value; }
        public static dynamic ActiveDocument
        {
            get
            {
                // The document is fetched only while nothing is cached, so a later change of the
                // application's active document is not seen here.
                if (m_Document == null && m_Application != null)
                {
                    ActiveDocument = m_Application.ActiveDocument;
                }               
                return m_Document;
            }
            set
            {
                // A null assignment is ignored, so this setter cannot clear the cached document.
                if ( value != null)
                {
                    // The flag is reset first so that only an AssemblyDocument sets it, and an
                    // object that is no Inventor document clears the cache.
                    IsAssembly = false;
                    if (value is Inventor.PartDocument)
                    {
                        m_Document = value as Inventor.PartDocument;
                    }
                    else if (value is Inventor.AssemblyDocument)
                    {
                        m_Document = value as Inventor.AssemblyDocument;
                        IsAssembly = true;
                    }
                    else if (value is Inventor.Document)
                    {
                        m_Document = value as Inventor.Document;
                    }
                    else
                        m_Document = null;
                }
            }
        }


        public static string ClientID { get; set; }
        public static CaTransactionManager CaTransactionManager { get { return CaTransactionManager.Instance; } }

        public static bool IsAssemblyGeneration { get => m_IsAssemblyGeneration; set => m_IsAssemblyGeneration = value; }
    }
}
