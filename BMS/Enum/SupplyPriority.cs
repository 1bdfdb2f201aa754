/*
 * Ranks Low as 1 up to High as 3, so a default value of 0 names no member.
 */
using System;

namespace BMS.Enum
{
    public enum SupplyPriority { Low = 1, Average, High }
}
