/*
 * Presents the candidate families for one occurrence class of an AssemblyContext. It applies the
 * parent's current Filter on each enumeration and appends the catalog's null family when the class
 * may be blank. It subscribes to the parent's PropertyChanged and re-raises "MatchingFamilies"
 * when "Filter" changes, so bound views re-enumerate.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    public class OccurrenceClassContext : DataContextBase
    {
        private List<PartFamilyTemplate> m_matchingFamilies;
        public readonly bool MayBeBlank;

        public OccurrenceClassContext(AssemblyContext parent, string className, List<PartFamilyTemplate> families, bool mayBeBlank)
        {
            Parent = parent;
            ClassName = className;
            m_matchingFamilies = families;
            Parent.PropertyChanged += new PropertyChangedEventHandler(Parent_PropertyChanged);
            MayBeBlank = mayBeBlank;
        }

        /// <summary>
        /// Filtering happens lazily on each enumeration; the null family is appended afterwards and
        /// never passes through the filter.
        /// </summary>
        public IEnumerable<PartFamilyTemplate> MatchingFamilies
        {
            get
            {
                var filter = Parent.Filter;
                foreach (var f in m_matchingFamilies)
                {
                    if (filter == null || filter(f))
                    {
                        yield return f;
                    }
                }
                if (MayBeBlank)
                {
                    yield return CurrentCatalogTemplate.NullFamily;
                }
            }
        }

        void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Filter":
                    NotifyPropertyChanged("MatchingFamilies");
                    break;
                default:
                    break;
            }
        }

        public string ClassName { get; set; }
        public AssemblyContext Parent { get; set; }
    }
}
