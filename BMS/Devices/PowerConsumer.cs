/*
 * A device with a supply priority, and the shared base for consumer types such as Ventilator and
 * Sensor.
 */
using System;
using BMS.Abstract;
using BMS.Enum;

namespace BMS.Devices
{
    [Serializable]
    public class PowerConsumer: Device
    {
        private SupplyPriority supplyPriority;

        public SupplyPriority SupplyPriority
        {
            get
            {
                return supplyPriority;
            }
            set
            {
                SetField(ref supplyPriority, value, () => SupplyPriority);
            }
        }

        public PowerConsumer()
            : base()
        {}

        public PowerConsumer(string _name, string _type, double _power, string _buildingSystemType, SupplyPriority _supplyPriority)
            : base(_name, _type, _power, _buildingSystemType)
        {
            // Assigned through the property setter, after the base constructor has set name, type,
            // power and system type.
            SupplyPriority = _supplyPriority;
        }

    }
}
