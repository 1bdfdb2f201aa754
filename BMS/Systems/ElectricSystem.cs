/*
 * Keeps frequency and load reserve settings for an electrical building system. It recomputes the
 * system's active power as the sum of the power of its qualifying devices.
 */
using System;
using BMS.Devices;
using BMS.Enum;
using BMS.Interface;

namespace BMS.Systems
{
    [Serializable]
    public class ElectricSystem : Abstract.BuildingSystem
    {
        private int frequency;
        private double loadReserve;

        public int Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }

        public double LoadReserve
        {
            get { return loadReserve; }
            set { loadReserve = value; }
        }

        /// <summary>
        /// An int argument binds to this percent overload and a double to the kW overload below, so
        /// 5 selects percent and 5.0 selects kW.
        /// </summary>
        public void IncreasePower(int percent)
        {

        }

        public void ReducePower(int percent)
        {

        }

        public void IncreasePower(double kW)
        {

        }

        public void ReducePower(double kW)
        {

        }

        public override void RefreshActivePower()
        {
            double activePower = 0;
            // Counts only devices that are both enabled and switched on; an empty list yields
            // zero.
            foreach (var device in Devices)
            {
                if (device.Enabled && device.SwitchEnabled)
                    activePower += device.Power;
            }
            // Assigned once after the loop, so ActivePower never holds a partial sum; e.g.
            // switched-on enabled devices of 2 and 3 plus a disabled 4 give 5.
            this.ActivePower = activePower;
        }
    }
}
