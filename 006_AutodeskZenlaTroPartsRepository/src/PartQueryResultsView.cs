/*
 * Implements the data-binding list interfaces over a PartQueryResults, but every member returns a
 * fixed value or does nothing. The list reports zero items and is read-only. It advertises no
 * sorting, searching, filtering or change notification. The constructor keeps nothing from its
 * argument, so all instances behave the same whatever result set they were built from.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public class PartQueryResultsView : IDisposable, IListSource, IBindingListView, IBindingList,
        IList, ICollection, IEnumerable, ITypedList, IComparer, ISupportInitialize
    {
        /// <summary>
        /// Chains to the public constructor with a null result set; since that constructor keeps
        /// nothing, null and a real result set give the same view.
        /// </summary>
        internal PartQueryResultsView () :
            this (null) {
        }

        public PartQueryResultsView (PartQueryResults res) {
        }

        #region IDisposable Members

        public virtual void Dispose () {
        }

        #endregion

        #region IListSource Members

        /// <summary>
        /// Returns null rather than this view, so an IListSource consumer gets no list from it;
        /// ContainsListCollection false says the source is not a list of lists.
        /// </summary>
        public virtual IList GetList () {
            return (null);
        }

        public virtual bool ContainsListCollection {
            get {
                return (false);
            }
        }

        #endregion

        #region IList Members

        public virtual bool IsFixedSize {
            get {
                return (false);
            }
        }

        /// <summary>
        /// IsReadOnly is true while IsFixedSize is false; either way, Add, Clear, Insert, Remove
        /// and RemoveAt store or remove nothing.
        /// </summary>
        public virtual bool IsReadOnly {
            get {
                return (true);
            }
        }

        /// <summary>
        /// Every index yields null with no bounds check, so an out-of-range index such as -1 also
        /// returns null instead of throwing; the setter discards the value.
        /// </summary>
        public virtual object this [int idx] {
            get {
                return (null);
            }

            set {
            }
        }

        /// <summary>
        /// Returns 0 as the position of the added item although nothing is stored, so Count is
        /// still 0 afterwards.
        /// </summary>
        public virtual int Add (object value) {
            return (0);
        }

        public virtual void Clear () {
        }

        public virtual bool Contains (object value) {
            return (false);
        }

        /// <summary>
        /// -1 is the IList result for not found, consistent with Contains returning false for every
        /// value.
        /// </summary>
        public virtual int IndexOf (object value) {
            return (-1);
        }

        public virtual void Insert (int index, object value) {
        }

        public virtual void Remove (object value) {
        }

        public virtual void RemoveAt (int index) {
        }

        #endregion

        #region ICollection Members

        public virtual int Count {
            get {
                return (0);
            }
        }

        public virtual bool IsSynchronized {
            get {
                return (false);
            }
        }

        /// <summary>
        /// With IsSynchronized false and SyncRoot null, there is no lock object to synchronize on.
        /// </summary>
        public virtual object SyncRoot {
            get {
                return (null);
            }
        }

        /// <summary>
        /// Copies nothing; the target array is left unchanged and neither argument is checked.
        /// </summary>
        public void CopyTo (Array arr, int index) {
        }

        #endregion

        #region IEnumerable Members

        public virtual IEnumerator<Part> GetEnumerator () {
            return (null);
        }

        /// <summary>
        /// The non-generic enumerator forwards to the typed one, so both return the same null.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator () {
            return (this.GetEnumerator ());
        }

        #endregion

        #region IBindingList Members

        /// <summary>
        /// Handlers passed to add are dropped, matching SupportsChangeNotification false, so no
        /// ListChanged notification reaches them.
        /// </summary>
        public virtual event ListChangedEventHandler ListChanged {
            add {
            }

            remove {
            }
        }

        /// <summary>
        /// The AllowEdit, AllowNew and AllowRemove setters discard their value, so each getter
        /// keeps returning false.
        /// </summary>
        public virtual bool AllowEdit {
            get {
                return (false);
            }

            set {
            }
        }

        public virtual bool AllowNew {
            get {
                return (false);
            }

            set {
            }
        }

        public virtual bool AllowRemove {
            get {
                return (false);
            }

            set {
            }
        }

        public virtual bool SupportsChangeNotification {
            get {
                return (false);
            }
        }

        public virtual bool SupportsSearching {
            get {
                return (false);
            }
        }

        public virtual bool SupportsSorting {
            get {
                return (false);
            }
        }

        public virtual object AddNew () {
            return (null);
        }

        public virtual bool IsSorted {
            get {
                return (false);
            }
        }

        /// <summary>
        /// Reports Ascending, and SortProperty reports null, even though IsSorted is false.
        /// </summary>
        public virtual ListSortDirection SortDirection {
            get {
                return (ListSortDirection.Ascending);
            }
        }

        public virtual PropertyDescriptor SortProperty {
            get {
                return (null);
            }
        }

        public virtual void AddIndex (PropertyDescriptor prop) {
        }

        public virtual void ApplySort (PropertyDescriptor prop, ListSortDirection direction) {
        }

        /// <summary>
        /// Returns 0, which is also the index of a first item, although Count is 0.
        /// </summary>
        public virtual int Find (PropertyDescriptor prop, object key) {
            return (0);
        }

        public virtual void RemoveIndex (PropertyDescriptor prop) {
        }

        public virtual void RemoveSort () {
        }

        #endregion

        #region IBindingListView Members

        public virtual void RemoveFilter () {
        }

        /// <summary>
        /// The setter discards the filter string, so the getter returns null regardless of what was
        /// assigned.
        /// </summary>
        public virtual string Filter {
            get {
                return (null);
            }

            set {
            }
        }

        public virtual void ApplySort (ListSortDescriptionCollection sort) {
        }

        public virtual ListSortDescriptionCollection SortDescriptions {
            get {
                return (null);
            }
        }

        public virtual bool SupportsFiltering {
            get {
                return (false);
            }
        }

        public virtual bool SupportsAdvancedSorting {
            get {
                return (false);
            }
        }

        #endregion

        #region IComparer Members

        /// <summary>
        /// Treats every pair as equal; returning 0 places no ordering between any two items.
        /// </summary>
        public virtual int Compare (object x, object y)  {
            return (0);
        }

        #endregion

        #region ITypedList Members

        /// <summary>
        /// Null descriptors and a null list name give a binder no column or list information from
        /// this view.
        /// </summary>
        public virtual PropertyDescriptorCollection GetItemProperties (PropertyDescriptor[] listAccessors) {
            return (null);
        }

        public virtual string GetListName (PropertyDescriptor[] listAccessors) {
            return (null);
        }

        #endregion

        #region ISupportInitialize Members

        /// <summary>
        /// BeginInit and EndInit do nothing, so no state is deferred between them.
        /// </summary>
        public virtual void BeginInit () {
        }

        public virtual void EndInit () {
        }

        #endregion
    }
}
