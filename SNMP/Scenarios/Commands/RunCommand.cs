namespace SNMP.Scenarios.Commands
{
    using System.Collections.Generic;

    using SNMP;
    using InterfaceLibrary.Scenarios;
    using InterfaceLibrary.Objects;

    /// <summary>
    /// Class commands SNMP controller run specific command
    /// </summary>
    [System.Serializable]
    public class RunCommand : IActionCommand
    {
        #region Fields

        // Name of command
        private string _name = null;

        // Connection to SNMP controller
        private SNMPConnection connection;

        // The link to command (Protocol command)
        private CommandParameter firstParam;

        // unusable parameter (Should be not used)
        private CommandParameter secondParam;

        // Default(empty) name of command
        private string defaultName = "Run command";

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                // On the first read while unset, the name falls back to "Run command". Assigning
                // null brings the default back on the next read.
                if (_name == null) _name = defaultName;

                return _name;
            }
            set { _name = value; }
        }

        public SNMPConnection Connection { get => connection; private set => connection = value; }

        /// <summary>
        /// Get or set property for command
        /// </summary>
        public CommandParameter FirstParameter { get => firstParam; set => firstParam = value; }

        /// <summary>
        /// Execute and GetSelectionList never read this parameter.
        /// </summary>
        public CommandParameter SecondParameter { get => secondParam; set => secondParam = value; }

        #endregion

        #region Constructors

        /// <summary>
        /// Connection can only be set through the other constructor, so here it stays null and
        /// GetSelectionList throws ArgumentNullException.
        /// </summary>
        public RunCommand() { }

        /// <summary>
        /// Constructor of command for run command
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="firstParam">SNMP command, which should be run</param>
        public RunCommand(SNMPConnection connection, CommandParameter firstParam)
        {
            Connection = connection;
            FirstParameter = firstParam;
        }

        #endregion

        #region Supported methods

        public void Execute()
        {
            // Nothing is sent when no choice is selected, when the selected value is not an
            // SNMPCommand, or when the connection is not listening.
            if (FirstParameter != null)
                if (FirstParameter.Value is SNMPCommand & Connection?.IsListening == true)
                    (FirstParameter.Value as SNMPCommand).ExecuteAsync();
        }

        public List<CommandParameter> GetSelectionList()
        {
            List<CommandParameter> result = new List<CommandParameter>();

            if (Connection == null) throw new System.ArgumentNullException("Connection", "SNMPConnection is null");
            // A connection whose command list is null is reported as a state error, not as an
            // empty choice list.
            if (Connection.SNMPCommands == null) throw new System.InvalidOperationException("SNMPCommands property of connection is null");

            CommandParameter prm;

            foreach (var command in Connection.SNMPCommands)
            {
                // Each choice is labelled with the command name and carries the SNMPCommand itself
                // as its value, which is what Execute checks for.
                prm = new CommandParameter(command.Name, command);
                result.Add(prm);
            }

            return result;
        }

        #endregion Supported methods
    }
}
