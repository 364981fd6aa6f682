/*
 * Wraps an Optional array of string and unsigned 64-bit pairs as a read-only reputation value,
 * stored exactly as passed.
 */
using System;
using System.Runtime.InteropServices;
using Utils;

namespace WeldeLio
{
    internal class ReputationData : IReputation
    {
        public ReputationData(Optional<Pair<string, UInt64>[]> reputableSites)
        {
            ReputableSites = reputableSites;
        }

        public Optional<Pair<string, ulong>[]> ReputableSites { get; }

    }
}
