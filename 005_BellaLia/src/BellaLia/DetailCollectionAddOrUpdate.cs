namespace BellaLia
{
    public partial class DetailCollection<TT>
    {
        /// <summary>
        /// Update the item that matches val in place; if none matches, prepare val and add it.
        /// </summary>
        /// <param name="val">The new state of one item.</param>
        private void AddOrUpdate(TT val)
        {
            foreach (var item in this)
            {
                if (item.Matches(val))
                {
                    item.UpdateInPlaceWith(val);
                    return;
                }
            }

            val.UpdateBeforeAdding();
            Add(val);
        }
    }
}
