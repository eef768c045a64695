/*
 * Data context for one part class. It exposes the catalog's families of that class and raises a
 * change notification for Families whenever a family of that class is added to or removed from the
 * parent catalog. It subscribes to the parent's FamilyTemplates in the constructor and
 * unsubscribes in Dispose, so Dispose must be called to detach it from the parent collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    public class PartClassContext : DataContextBase, IDisposable
    {
        public PartClassContext(CatalogTemplate parent, PartClassSchema partClassSchema)
            : base()
        {
            Parent = parent;
            ClassSchema = partClassSchema;

            // The handler is kept in a field so Dispose can remove exactly this delegate.
            m_collectionChangedHandler = new NotifyCollectionChangedEventHandler(FamilyTemplates_CollectionChanged);
            Parent.FamilyTemplates.CollectionChanged += m_collectionChangedHandler;
        }

        private NotifyCollectionChangedEventHandler m_collectionChangedHandler;

        public IEnumerable<PartFamilyTemplate> Families
        {
            get { 
                // Recomputed on every read by filtering the parent's families by class name;
                // nothing is cached.
                return Parent.FindFamilies(string.Empty, ClassSchema.Name); 
            }
        }
        
        public CatalogTemplate Parent { get; set; }

        public PartClassSchema ClassSchema { get; set; }

        private void FamilyTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PartFamilyTemplate familyTemplate = null;
            // Only the first added item, or the first removed one when none were added, decides
            // whether to notify. Reset events carry neither, so they raise nothing.
            if(e.NewItems != null && e.NewItems.Count > 0)
            {
                familyTemplate = e.NewItems[0] as PartFamilyTemplate;
            }
            else if(e.OldItems != null && e.OldItems.Count > 0 )
            {
                familyTemplate = e.OldItems[0] as PartFamilyTemplate;
            }

            if (familyTemplate != null && familyTemplate.ClassName == ClassSchema.Name)
            {
                NotifyPropertyChanged(nameof(Families));
            }
        }

        public void Dispose()
        {
            Parent.FamilyTemplates.CollectionChanged -= m_collectionChangedHandler;
        }
    }
}
