/*
 * Contract for items that can match, and be updated from, another item.
 */
namespace BellaLia
{
    public interface IUpdateInPlace<UU> {

        bool Matches(UU anotherItem);

        void UpdateBeforeAdding();

        void UpdateInPlaceWith(UU anotherItem);
    }
}
