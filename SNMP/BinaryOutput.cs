using SNMP.Abstract;
using System;

namespace SNMP
{
    [Serializable]
    public class BinaryOutput : SNMPValue
    {
        private bool enabled;

        /// <summary>
        /// Gets or sets the value of this BinaryOutput
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                // Every assignment sends a command, even when the value is unchanged. The command
                // runs in the background, so enabled records the request, not the device result.
                if (value == true)
                    this.SetCommand.ExecuteAsync();
                else
                    this.ResetCommand.ExecuteAsync();

                SetField(ref enabled, value);
            }
        }

        /// <summary>
        /// Gets or sets the command to reset this BinaryOutput
        /// </summary>
        public SNMPCommand ResetCommand
        {
            // Must be assigned before Enabled is set to false.
            get; set;
        }
    }
}
