using InterfaceLibrary.Scenarios;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SNMP.Scenarios.Commands
{
    [Serializable]
    public class SetRemoteSwitchCommand : IActionCommand
    {
        private string _name;
        private string defaultName = "Set remote switch";
        /// <summary>
        /// The friendly name, which is shown to the user
        /// </summary>
        public string Name
        {
            get
            {
                // A null name, whether stored or assigned, reads as the default.
                if (_name == null) _name = defaultName;
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// The SNMP connection, on which this Action should be executed
        /// </summary>
        public SNMPConnection Connection
        {
            get;
            private set;
        }

        /// <summary>
        /// The state, that the remote switch should be set on
        /// </summary>
        public bool Enabled
        {
            get;
            private set;
        }

        /// <summary>
        /// The remote switch, which the user chooses
        /// </summary>
        public InterfaceLibrary.Scenarios.CommandParameter FirstParameter
        {
            get;
            set;
        }

        /// <summary>
        /// Should the remote switch be enabled or disabled?
        /// </summary>
        public InterfaceLibrary.Scenarios.CommandParameter SecondParameter
        {
            get;
            set;
        }

        /// <summary>
        /// Connection has a private setter, so only the other constructor sets it; here it stays
        /// null.
        /// </summary>
        public SetRemoteSwitchCommand()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetRemoteSwitchCommand" /> class.
        /// </summary>
        /// <param name="connection">The SNMP connection.</param>
        public SetRemoteSwitchCommand(SNMPConnection connection, CommandParameter firstParam, CommandParameter secondParam)
        {
            Connection = connection;
            FirstParameter = firstParam;
            SecondParameter = secondParam;
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        public void Execute()
        {
            bool state;
            // SecondParameter.Value must be non-null. Text other than "true" or "false" in any
            // case keeps the previous Enabled, which starts false.
            if(Boolean.TryParse(SecondParameter.Value.ToString(), out state))
                Enabled = state;
            // Nothing is sent without a connection or while the connection is not listening.
            if (FirstParameter.Value is BinaryOutput & Connection?.IsListening == true)
                (FirstParameter.Value as BinaryOutput).Enabled = Enabled;
        }

        /// <summary>
        /// Get a list of available parameters of BinaryOutput, which the user can choose from.
        /// </summary>
        /// <returns>List of available BinaryOutputs, which should be set.</returns>
        /// <exception cref="System.ArgumentNullException">SNMPConnection is null</exception>
        /// <exception cref="System.InvalidOperationException">BinaryOutputs property of connection is null</exception>
        public List<CommandParameter> GetSelectionList()
        {
            List<CommandParameter> list = new List<CommandParameter>();
            if (Connection == null) throw new ArgumentNullException("Connection", "SNMPConnection is null");
            if (Connection.BinaryOutputs == null) throw new InvalidOperationException("BinaryOutputs property of connection is null");
            // Each item is cast to BinaryOutput, and an empty collection yields an empty list.
            foreach (BinaryOutput item in Connection.BinaryOutputs)
            {
                // The value is the output itself, which Execute later checks and switches.
                CommandParameter param = new CommandParameter(item.Name, item);
                list.Add(param);
            }
            return list;
        }
    }
}
