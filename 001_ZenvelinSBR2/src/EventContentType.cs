/*
 * Flag values Time and Score, which can be combined bitwise.
 */
using System;

namespace Zenvelin.SBR2
{
    [Flags]
    public enum EventContentType
    {
        Time = 1,
        Score = 2
    }
}
