/*
 * A grid supply device. Besides the Device values, its detailed constructor stores an active power
 * figure.
 */
using System;
using BMS.Abstract;

namespace BMS.Devices
{
    [Serializable]
    public class PowerGrid: Device
    {
        private double _activePower;
        private double cosY;

        public PowerGrid(): base()
        {}

        public PowerGrid(string _name, string _type, double _power, string _buildingSystemType, double activePower)
            : base(_name, _type, _power, _buildingSystemType)
        {
            _activePower = activePower;
        }
    }
}
