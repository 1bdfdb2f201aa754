/*
 * Abstract serializable base for devices that holds a name, type, building system type, power,
 * enabled and switch flags, and X/Y percentages. Each setter except ID hands its backing field by
 * ref, the new value and a lambda naming the property to the base's SetChangingField. Each
 * instance gets a fresh Guid when constructed.
 */
using System;
using System.Linq.Expressions;
using InterfaceLibrary.Equipments;
using InterfaceLibrary.PropertyNotifications.Abstract;

namespace BMS.Abstract
{
    [Serializable]
    public abstract class Device : PropertyClass, IDevice
    {
        #region Fields

        private string _name;
        private string _type;
        private string _buildindSystemType;
        private Guid _id;
        private bool _enabled;
        private bool _switchEnabled;
        private double _power;
        private double _yPercent;
        private double _xPercent;

        #endregion
        #region Properties

        /// <summary>
        /// Unlike the other properties, ID is assigned straight to its field without going through
        /// SetChangingField.
        /// </summary>
        public Guid ID
        {
            set => _id = value;
            get => _id;
        }


        public string Name
        {
            set => SetChangingField(ref _name, value, () => Name);
            get => _name;
        }


        public double Power
        {
            set => SetChangingField(ref _power, value, () => Power);
            get => _power;
        }


        public string Type
        {
            set => SetChangingField(ref _type, value, () => Type);
            get => _type;
        }

        public bool Enabled
        {
            set => SetChangingField(ref _enabled, value, () => Enabled);
            get => _enabled;
        }

        public string BuildingSystemType
        {
            set => SetChangingField(ref _buildindSystemType, value, () => BuildingSystemType);
            get => _buildindSystemType;
        }

        public bool SwitchEnabled
        {
            set => SetChangingField(ref _switchEnabled, value, () => SwitchEnabled);
            get => _switchEnabled;
        }

        public double YPercent
        {
            set => SetChangingField(ref _yPercent, value, () => YPercent);
            // Full precision is stored and only the returned value is rounded to two decimals, so
            // a stored 12.3456 reads back as 12.35.
            get => Math.Round(_yPercent, 2);
        }


        public double XPercent
        {
            set => SetChangingField(ref _xPercent, value, () => XPercent);
            get => Math.Round(_xPercent, 2);
        }
        #endregion
        #region Constructors
        public Device()
        {
            _id = Guid.NewGuid();
        }
        /// <summary>
        /// Assigns backing fields directly rather than through the setters, so SetChangingField is
        /// not called during construction. Enabled, SwitchEnabled and the percentages keep their
        /// default values.
        /// </summary>
        public Device(string name, string type, double power, string buildingSystemType)
        {
            _id = Guid.NewGuid();
            _name = name;
            _type = type;
            _power = power;
            _buildindSystemType = buildingSystemType;
        }
        #endregion
    }
}
