// Stand-in helper: the stand-in members of the Veldevik editor core and debugger engine (not in this commit) have no
// behaviour; calling one throws.
using System;

namespace Veldevik
{
    public static class StandIn
    {
        public static Exception NotAvailable() => new NotSupportedException("Veldevik editor core / debugger engine stand-in: not available.");
    }
}
