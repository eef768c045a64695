/*
 * Marks an assembly subtype of CaDocument through static flags, with constructors that only pass
 * through to the base.
 */
using System;

namespace SyneLor.Data
{
    [Serializable]
    public class CaAssemblyDocument: CaDocument
    {
        public static bool IsPart = false;
        public new static bool IsAssembly = true;

        public CaAssemblyDocument(): base() { }
        public CaAssemblyDocument(Inventor.Document document) : base(document) { }
    }
}
