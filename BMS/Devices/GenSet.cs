/*
 * A generator device that adds its own active power, minimum parallel load and base-load flag to
 * Device. Both constructors set MinParallelLoad to 50.0. Only the detailed constructor stores a
 * rise time in seconds.
 */
using System;
using BMS.Abstract;
using BMS.Enum;

namespace BMS.Devices
{
    [Serializable]
    public class GenSet: Device
    {
        private int _riseTimeSeconds;
        private double _activePower;
        private double _minParallelLoad;
        private bool _isBaseLoad;

        /// <summary>
        /// This is the generator's own stored value. It is separate from the ActivePower total that
        /// BuildingSystem sums from device Power.
        /// </summary>
        public double ActivePower
        {
            get
            {
                return _activePower;
            }
            set
            {
                SetField(ref _activePower, value, () => ActivePower);
            }
        }

        public double MinParallelLoad
        {
            get { return _minParallelLoad; }
            set
            {
                SetField(ref _minParallelLoad, value, () => MinParallelLoad);
            }
        }

        public bool IsBaseLoad
        {
            get { return _isBaseLoad; }
            set
            {
                SetField(ref _isBaseLoad, value, () => IsBaseLoad);
            }
        }

        public GenSet()
        {
            MinParallelLoad = 50.0;
        }

        public GenSet(string _name, string _type, double _power, string _buildingSystemType, int riseTimeSeconds)
            : base(_name, _type, _power, _buildingSystemType)
        {
            _riseTimeSeconds = riseTimeSeconds;
            MinParallelLoad = 50.0;
        }
    }
}
