/*
 * ObservableCollection that sorts in place through Move calls, so bound views see individual item
 * moves rather than a reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort<TKey>(Func<T, TKey> selectorKey, ListSortDirection direction = ListSortDirection.Ascending)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    {
                        doSort(this.Items.OrderBy(selectorKey));
                        break;
                    }
                case ListSortDirection.Descending:
                    {
                        doSort(this.Items.OrderByDescending(selectorKey));
                        break;
                    }
            }
        }

        public void Sort<TKey>(Func<T, TKey> selectorKey, IComparer<TKey> comparer)
        {
            doSort(this.Items.OrderBy(selectorKey, comparer));
        }

        private void doSort(IEnumerable<T> sortedItems)
        {
            // Materialized first because the LINQ query is lazy and Move changes Items. Example:
            // [c,a,b] sorted ascending moves a from 1 to 0, giving [a,c,b], then b from 2 to 1,
            // giving [a,b,c]; c is already at 2.
            var sortedList = sortedItems.ToList();
            foreach (var item in sortedList)
            {
                Move(IndexOf(item), sortedList.IndexOf(item));
            }
        }
    }
}
