/*
 * A power consumer with no members of its own; both constructors pass through to PowerConsumer.
 */
using System;
using BMS.Abstract;
using BMS.Enum;

namespace BMS.Devices
{
    [Serializable]
    public class Ventilator: PowerConsumer
    {
        public Ventilator(): base()
        {}

        public Ventilator(string _name, string _type, double _power, string _buildingSystemType, SupplyPriority _priority)
            : base(_name, _type, _power, _buildingSystemType, _priority)
        {}
    }
}
