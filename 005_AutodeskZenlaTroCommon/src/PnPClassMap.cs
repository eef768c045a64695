using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Maps one class (Name) to an external object such as a sheet (ExternalObjectName), with its
    /// property pairs keyed by class property name and the key (UID) properties.
    /// </summary>
    [Serializable]
    public class PnPClassMap : PnPCollectionItem
    {
        public string ExternalObjectName { get; set; }
        public StringCollection UIDPropertyNames { get; set; } = new StringCollection();
        public PnPPropertyPairCollection PropertyPairCollection { get; set; } = new PnPPropertyPairCollection();

        public PnPPropertyPair FindPairByClassPropertyName(string name)
        {
            return PropertyPairCollection[name];
        }

        public PnPPropertyPair FindPairByExternalPropertyName(string name)
        {
            foreach (PnPPropertyPair pair in PropertyPairCollection)
                if (string.Compare(pair.ExternalPropertyName, name, true) == 0)
                    return pair;
            return null;
        }
    }

    /// <summary>
    /// Pairs a class property (Name) with an external property, with optional value maps.
    /// </summary>
    [Serializable]
    public class PnPPropertyPair : PnPCollectionItem
    {
        public string ExternalPropertyName { get; set; }
        public bool Used { get; set; } = true;
        public PnPGenericNamedCollection<PnPValueMap> ValueMaps { get; set; } = new PnPGenericNamedCollection<PnPValueMap>();

        public PnPValueMap FindValueMapByName(string name)
        {
            return ValueMaps[name];
        }

        public List<PnPValueMap> FindValueMapByExternalName(string extName)
        {
            List<PnPValueMap> found = new List<PnPValueMap>();
            foreach (PnPValueMap vm in ValueMaps)
                if (vm.ExternalValueName == extName)
                    found.Add(vm);
            return found;
        }
    }

    [Serializable]
    public class PnPPropertyPairCollection : PnPGenericNamedCollection<PnPPropertyPair> { }

    /// <summary>
    /// Maps an internal value (Name) to its external text.
    /// </summary>
    [Serializable]
    public class PnPValueMap : PnPCollectionItem
    {
        public string ExternalValueName { get; set; }
    }

    public class PnPClassMapEnumerator : IEnumerator<PnPClassMap>
    {
        PnPClassMapCollection m_coll;
        int m_index = -1;

        public PnPClassMapEnumerator(PnPClassMapCollection coll) { m_coll = coll; }

        public PnPClassMap Current { get { return m_coll[m_index]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++m_index < m_coll.Count; }
        public void Reset() { m_index = -1; }
        public void Dispose() { }
    }

    public static class Win32APIConstants
    {
        public const int MAX_PATH = 260;
    }
}
