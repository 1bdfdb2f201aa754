using InterfaceLibrary.PropertyNotifications.Abstract;
using System;

namespace SNMP.Abstract
{
    /// <summary>
    /// Describes a BinaryOutput or AnalogValue
    /// </summary>
    [Serializable]
    public abstract class SNMPValue : PropertyChangedClass
    {
        private string name;

        /// <summary>
        /// Gets or sets the name of this SNMPValue
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                SetField(ref name, value);
            }
        }

        /// <summary>
        /// Gets or sets the command to set this SNMPValue
        /// </summary>
        public SNMPCommand SetCommand
        {
            // No constructor sets this, and BinaryOutput calls it when Enabled becomes true, so
            // assign it before that.
            get; set;
        }
    }
}
