/*
 * Enumerates three controller kinds, numbered zero to two by default.
 */
using System;

namespace BMS.Enum
{
    public enum ControllerType { InteliMains, InteliGen, InteliSys }
}
