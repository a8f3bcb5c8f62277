/*
 * Timing flags Daily and Weekly, plus Monthly, numbered one to three.
 */
using System;

namespace Zenvelin.SBR2
{
    [Flags]
    public enum EventTimingType
    {
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
}
