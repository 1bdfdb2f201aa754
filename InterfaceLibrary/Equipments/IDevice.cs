using InterfaceLibrary.Objects;
using System;

namespace InterfaceLibrary.Equipments
{
    /// <summary>
    /// Класс описывающий устройство.
    /// </summary>
    public interface IDevice : INamedIdentifiedPropertyChangedObject
    {
        /// <summary>
        /// Мощность устройства.
        /// </summary>
        double Power { get; set; }
        /// <summary>
        /// Тип устройства.
        /// </summary>
        string Type { get; set; }
        /// <summary>
        /// Включено или выключено устройство?
        /// </summary>
        bool Enabled { get; set; }
        /// <summary>
        /// Тип здания в котором находится устройство.
        /// </summary>
        string BuildingSystemType { get; set; }
    }
}
