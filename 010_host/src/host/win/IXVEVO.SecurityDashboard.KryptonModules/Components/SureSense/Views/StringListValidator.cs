/*
 * Checks one entry of a string list against the other entries. Validate accepts any value by
 * default, and IsDuplicate compares entries after passing each one through the overridable
 * Normalize, so overriding Normalize changes which entries count as equal.
 */
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public class StringListValidator
    {
        public virtual Task<bool> Validate(string v, string[] values, int index)
        {
            return Task.FromResult(true);
        }

        public virtual string Normalize(string v)
        {
            return v;
        }

        public bool IsDuplicate(string v, string[] values, int index)
        {
            if (values == null)
            {
                return false;
            }

            v = Normalize(v);

            for (int i = 0; i < values.Length; i++)
            {
                // This skips the entry's own position; an index outside the array skips nothing.
                if (i == index)
                {
                    continue;
                }

                if (Normalize(values[i]) == v)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
