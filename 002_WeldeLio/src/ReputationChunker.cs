/*
 * Splits a site array into ReputationChangedV3Message chunks of at most 2000 entries, and gives
 * each chunk its start index and the full array length.
 */
using Utils;
using System.Collections.Generic;
using System.Linq;

namespace WeldeLio
{
    public class ReputationChunker
    {
        private const int chunk_size = 2000;

        public static IEnumerable<ReputationChangedV3Message> Chunk(Pair<string, ulong>[] reputableSites)
        {
            // An empty array still yields one message, with arguments (0, 0, empty).
            if (reputableSites.Length == 0)
            {
                yield return new ReputationChangedV3Message(0, 0, reputableSites);
            }
            else
            {
                // Split reputable sites into chunks of neat size
                for (int i = 0; i < reputableSites.Length; i += chunk_size)
                {

                    // For example, 4500 sites give chunks starting at 0, 2000 and 4000, holding
                    // 2000, 2000 and 500 entries.
                    yield return new ReputationChangedV3Message(i, reputableSites.Length, reputableSites.Skip(i).Take(chunk_size).ToArray());
                }
            }
        }
    }

}
