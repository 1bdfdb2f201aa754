/*
 * A generating device with an efficiency percentage. GetCurrentPower scales rated Power by that
 * percentage.
 */
using System;
using BMS.Abstract;

namespace BMS.Devices
{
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

        public SolarPanel(string _name, string _type, double _power, string _buildingSystemType, double _efficiency)
            : base(_name, _type, _power, _buildingSystemType)
        {
            // Written straight to the field, bypassing the EfficiencyPercent setter and its
            // SetField call.
            efficiency = _efficiency;
        }

        /// <summary>
        /// Takes the efficiency percent of rated Power; for example 20 percent of Power 100 gives
        /// 20.
        /// </summary>
        public double GetCurrentPower()
        {
            return efficiency/100*Power;
        }
    }
}
