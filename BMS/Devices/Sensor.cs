using System;
using BMS.Enum;

namespace BMS.Devices
{
    /// <summary>
    /// A consumer with no members of its own.
    /// </summary>
    [Serializable]
    public class Sensor: PowerConsumer
    {
        public Sensor()
        {
            
        }

        /// <summary>
        /// Passes the priority through to PowerConsumer.
        /// </summary>
        public Sensor(string _name, string _type, double _power, string _buildingSystemType, SupplyPriority _priority)
            : base(_name, _type, _power, _buildingSystemType, _priority)
        {
            
        }
    }
}
