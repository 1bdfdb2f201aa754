/*
 * Enumerates three equipment kinds, numbered zero to two by default.
 */
using System;

namespace BMS.Enum
{
    public enum EquipmentType { VirtualDevice, Connection, BMS }
}
