/*
 * Data contexts for an assembly editor: each OccurrenceContext holds the part family chosen for
 * one named occurrence of an AssemblyContext, and each AssemblyRowContext shows one size row
 * across all occurrences. Setting an occurrence's family writes its Guid into the grandparent's
 * geometry JSON, rebuilds the parent's script, then raises change notifications on both the
 * occurrence and the parent. Row cells read sizes from the base occurrence's part records and map
 * each other column to a matching record through the parent. A cell that yields no size turns the
 * row's full-match flag off.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

using ComboBox = System.Windows.Controls.ComboBox;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    //----------------------------------------------------------
    // OccurrenceContext implementation
    //----------------------------------------------------------
    public class OccurrenceContext : DataContextBase
    {
        public readonly bool MayBeBlank;
        PartFamilyTemplate m_family = null;

        public OccurrenceContext( AssemblyContext parent, string className, string occurrenceName, PartFamilyTemplate family = null, bool mayBeBlank = false)
        {
            Parent = parent;
            ClassName = className;
            OccurrenceName = occurrenceName;
            m_family = family;
            MayBeBlank = mayBeBlank;
        }

        public PartFamilyTemplate Family
        {
            get => m_family;
            set
            {
                // Re-assigning the same family returns early, so the JSON write, script rebuild
                // and notifications run only on a real change.
                if(m_family == value) return;
                m_family = value;

                // update JSON metadata
                var listJSON = Parent.Parent.FamilyJSON;
                var geoJSON = listJSON.Geometry;
                // A null family stores a null PartFamilyId. The geometry entry for OccurrenceName
                // must already exist for this lookup.
                geoJSON[OccurrenceName].PartFamilyId = value?.Guid;

                // rebuild overall script
                Parent.FindScript(null, false);

                // notify required properties...
                NotifyPropertyChanged("Family", "Name", "IsSizeMatch");
                // The parent's IsDefined, Rows and IsSizeMatch depend on this occurrence's family,
                // so its listeners are told to re-read them.
                Parent.NotifyPropertyChanged("IsDefined", "Rows", "IsSizeMatch");
            }
        }

        public string Name
            => Family?.PartFamilyDisplayName ?? ClassName;

        /// <summary>
        /// The base occurrence counts as matching itself; any other occurrence is checked by the
        /// parent against its family.
        /// </summary>
        public bool IsSizeMatch
            => this == Parent.BaseOccurrence ? true : Parent.IsSizeMatching(Family);

        // determines if the family 't' is a match to fill the occurrence
        public bool CanAccept(PartFamilyTemplate t)
        {
            if (t==null) return false;

            // An empty or intentionally blank slot takes any non-null family, and dropping the
            // current family again is allowed.
            if (IsUndefined || IsIntentionallyBlank || m_family == t) 
                return true;

            // you can always drop a blank family on an occurrence
            if (t.IsBlank && !m_family.isAssemblyBase) return true;

            // object.Equals also treats two null class names as equal.
            return object.Equals(t.ClassName, ClassName);
        }

        public bool IsUndefined => m_family == null;
        /// <summary>
        /// Blank means the shared NullFamily sentinel, unlike undefined, which is null.
        /// </summary>
        public bool IsIntentionallyBlank => m_family == CurrentCatalogTemplate.NullFamily;

        public AssemblyContext Parent { get; set; }
        public string ClassName { get; set; }
        public string OccurrenceName { get; set; }

    }

    public class AssemblyRowContext: DataContext
    {
        bool m_isFullMatch;

        public AssemblyRowContext(AssemblyContext parent, int sizeIndex)
        {
            Parent = parent;
            SizeIndex = sizeIndex;
            m_isFullMatch = true;
        }

        public int SizeIndex { get; set; }

        public string this[int colIndex]
        {
            get
            {
                // attempt to find matching record for given size
                string size = null;
                var baseTemplate = Parent.BaseOccurrence.Family;

                // Column 0 reads the Size property of the base family's record at SizeIndex.
                if (colIndex==0) // Take 'Size' For the base Family Name
                     size = ((SELLAVIABaseJSON)baseTemplate.FamilyJSON.PartRecords[SizeIndex]).GetPropertyValue<string>("Size");
                else
                {
                    var occurrence = Parent.AllOccurrences[colIndex];
                    if (!occurrence.IsUndefined)
                    {
                        // A blank occurrence shows "." instead of a size, and an undefined one
                        // leaves size null.
                        if (occurrence.IsIntentionallyBlank)
                            size = ".";
                        else
                        {
                            var currentTemplate = occurrence.Family;
                            var index = Parent.FindMatchingPartRecord(baseTemplate, SizeIndex, currentTemplate);
                            // A negative index means the parent found no matching record, so the
                            // cell stays null.
                            if (index >= 0)
                                size = ((SELLAVIABaseJSON)currentTemplate.FamilyJSON.PartRecords[index]).GetPropertyValue<string>("Size");
                        }
                    }
                }

                // This getter has a side effect: full match is cleared only for cells that have
                // been read, and nothing here sets it back to true.
                if (size == null)
                    IsFullMatch = false;

                return size;
            }
        }

        public bool IsFullMatch
        {
            get => m_isFullMatch;
            set
            {
                if (m_isFullMatch == value) return;
                m_isFullMatch = value;
                NotifyPropertyChanged(nameof(IsFullMatch));
            }
        }

        AssemblyContext Parent { get; set; }
    }
}
