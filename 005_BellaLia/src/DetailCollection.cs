using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BellaLia
{
    /// <summary>
    /// A collection class that updates in place.
    /// </summary>
    public partial class DetailCollection<TT> : ObservableCollection<TT>
        where TT : IUpdateInPlace<TT>, INotifyPropertyChanged, IEqualityComparer<TT>, new()
     {

        /// <summary>
        /// The set nextSet contains all items we are interested in displaying. This
        /// drops items which are no longer of interest.
        /// </summary>
        /// <param name="nextSet">The complete replacement collection.</param>
        private void DropObsoleteItems(IEnumerable<TT> nextSet)
        {
            // The new instance serves only as the IEqualityComparer, so removals are decided by
            // identity, not by field values.
            TT dummy = new TT();
            // ToArray materializes the list before removing, because Except enumerates this
            // collection lazily and modifying it during enumeration would throw.
            var removals = Enumerable.Except(this, nextSet, dummy).ToArray();
            foreach (var removal in removals)
            {
                Remove(removal);
            }
        }

        /// <summary>
        /// Sequentially update all elements of the current collection,
        /// at the end, sending the reset notification.
        /// </summary>
        /// <param name="nextSet">New items to update into this collection.</param>
        public void UpdateAll(IEnumerable<TT> nextSet)
        {
            // Obsolete items are dropped first, so AddOrUpdate only sees survivors and new items.
            // nextSet is enumerated twice and must give the same items both times.
            DropObsoleteItems(nextSet);
            foreach (var val in nextSet)
            {
                AddOrUpdate(val);
            }

            // Raised after all item-level changes, so views (and their sorting) rebuild once at
            // the end.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
