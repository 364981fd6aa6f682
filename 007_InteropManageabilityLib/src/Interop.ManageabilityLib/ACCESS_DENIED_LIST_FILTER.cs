/*
 * Lists three filter kinds for COM callers, numbered 0, 1 and 2 in declaration order.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("49291E13-3F07-43C5-8531-DF482C89322A")]
    public enum ACCESS_DENIED_LIST_FILTER
    {
        FILTER_FILE,
        FILTER_EXE,
        FILTER_RECENT_LIST
    }
}
