namespace SNMP
{
    using System;

    using SNMP.Abstract;
    using InterfaceLibrary.Objects;

    /// <summary>
    /// Class provides external value to SNMP
    /// </summary>
    [Serializable]
    public class ExternalValue : SNMPValue
    {
        #region Fields

        // Variable for store value
        private short _value;

        // Min, Max values
        private const short minValue = -32000;
        private const short maxValue = 32000;

        #endregion

        #region Properties

        /// <exception cref="System.ArgumentNullException"></exception>
        public short Value
        {
            get { return _value; }
            set
            {
                // Clamp before sending so the device only ever receives -32000..32000. For
                // example, 32767 is sent as 32000.
                value = value > maxValue ? maxValue : value;
                value = value < minValue ? minValue : value;

                // This check runs after clamping but before anything is stored, so a missing
                // SetCommand leaves Value unchanged.
                if (SetCommand == null) throw new ArgumentNullException("SetCommand");

                SetCommand.DECCommandArgument = value;

                // The value is stored and bound only when the device took it. Otherwise Value keeps
                // its previous number and the binding is told to show that again.
                if (SetCommand.Execute())
                    SetField(ref _value, value, () => Value); // Update binding
                else
                    OnPropertyChanged(() => Value);
            }
        }

        #endregion
    }
}
