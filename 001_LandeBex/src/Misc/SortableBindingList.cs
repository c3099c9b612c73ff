/*
 * Sorts a BindingList in place by one property. Items are ordered with LINQ and written back into
 * the underlying list, then a single Reset event tells bound views to reread it. RemoveSortCore
 * only clears the sort state and leaves the current order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LandeBex.Misc {
    /// <summary>
    /// A BindingList that supports sorting by one property, so a DataGrid bound to it can sort
    /// its columns.
    /// </summary>
    [Serializable]
    public class SortableBindingList<T> : BindingList<T> {
        private bool isSorted;
        private ListSortDirection sortDirection;
        /// <summary>
        /// The sort property is not serialized, so after deserialization isSorted can be true while
        /// the sort property is null.
        /// </summary>
        [NonSerialized]
        private PropertyDescriptor sortProperty;

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => isSorted;
        protected override ListSortDirection SortDirectionCore => sortDirection;
        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction) {
            // OrderBy is stable, so items with equal values keep their relative order. Values are
            // compared with the default comparer, so values of a type that cannot be compared
            // throw.
            List<T> sorted = direction==ListSortDirection.Ascending
                ? Items.OrderBy(item => prop.GetValue(item)).ToList()
                : Items.OrderByDescending(item => prop.GetValue(item)).ToList();
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents=false;
            for(int i = 0; i<sorted.Count; i++)
                Items[i]=sorted[i];
            RaiseListChangedEvents=raise;
            sortProperty=prop;
            sortDirection=direction;
            isSorted=true;
            // Index -1 with Reset tells bound controls that the whole list changed.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset,-1));
        }

        protected override void RemoveSortCore() {
            isSorted=false;
            sortProperty=null;
        }
    }
}
