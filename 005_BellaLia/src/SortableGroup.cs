using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BellaLia
{
    /// <summary>
    /// Keeps one sort column and direction shared by several controls, so sorting one re-sorts them
    /// all.
    /// </summary>
    public class SortableGroup
    {
        private string mLastSortBy;
        private ListSortDirection mLastDirection;
        private IEnumerable<ItemsControl> mViews;

        /// <summary>
        /// Helper function that constructs a sortable group out of a set of controls.
        /// (They will be sorted by the column name, in the given sort direction).
        /// </summary>
        /// <param name="sortBy">initial sort column</param>
        /// <param name="direction">lexicographical sort direction</param>
        /// <param name="views">collection of controls which share this sort order</param>
        public SortableGroup(string sortBy, ListSortDirection direction, IEnumerable<ItemsControl> views)
        {
            mLastSortBy = sortBy;
            mLastDirection = direction;
            mViews = views;
            // Sorts at once, so each view's ItemsSource must already be set when the group is
            // built.
            Sort();
        }

        /// <summary>
        /// In the list view control, if the user clicks on the column header, the values currently
        /// displayed will (hopefully!) become re-sorted by that clicked-on column, and the direction
        /// (presumably lexicographical) indicated.
        /// </summary>
        /// <param name="sender">the sending object</param>
        /// <param name="e">event parameters</param>
        public void SortOnColumnClicked(object sender, RoutedEventArgs e)
        {
            // header refers to the header description for a column, in a ListView. ListViews
            // will complain if we attempt to set the sort order by the header description,
            // though, so we use the tag for our sort by column
            var columnHeader = sender as GridViewColumnHeader;
            // Clicks on the padding header (the filler past the last column) and on non-header
            // senders are ignored.
            if (columnHeader == null || columnHeader.Role == GridViewColumnHeaderRole.Padding)
            {
                return;
            }

            // Tag must be set to a property name of the items, as ColumnDesc.Tag provides. A null
            // Tag throws here.
            var tag = columnHeader.Tag.ToString();
            // Clicking the current ascending column flips it to descending. Any other click sorts
            // ascending. For example, three clicks on "Name" give ascending, descending,
            // ascending.
            var direction = (mLastSortBy == tag && mLastDirection == ListSortDirection.Ascending)
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            mLastSortBy = tag;
            mLastDirection = direction;
            Sort();
        }

        /// <summary>
        /// Re-sort the views and inform each that its ItemsSource has been refreshed.
        /// </summary>
        void Sort()
        {
            foreach (ItemsControl view in mViews)
            {
                // The default view is shared by every control bound to the same source, so those
                // controls are re-sorted too.
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(view.ItemsSource);
                // Cleared first so that only one sort key is ever active.
                collectionView.SortDescriptions.Clear();
                collectionView.SortDescriptions.Add(new SortDescription(mLastSortBy, mLastDirection));
                collectionView.Refresh();
            }
        }
    }
}
