using System;
using BMS.Abstract;

namespace BMS.Devices
{
    /// <summary>
    /// Serializable panel whose output depends on efficiency.
    /// </summary>
    [Serializable]
    public class SolarPanel: Device
    {
        private double efficiency;

        public double EfficiencyPercent
        {
            get
            {
                return efficiency;
            }
            set
            {
                SetField(ref efficiency, value, () => EfficiencyPercent);
            }
        }

        public SolarPanel()
        {}

        public SolarPanel(string _name, string _type, double _power, string _buildingSystemType, double _effciency)
            : base(_name, _type, _power, _buildingSystemType)
        {
            // Assigned to the field directly, so no change notification fires during construction.
            efficiency = _effciency;
        }

        /// <summary>
        /// Multiplies efficiency by rated Power; for example an efficiency of 0.2 and Power 100
        /// gives 20. A value entered as a whole percent such as 20 would give 2000.
        /// </summary>
        public double GetCurrentPower()
        {
            return efficiency*Power;
        }
    }
}
