/*
 * Lets a scenario set the SNMP controller's mode. GetSelectionList offers every ControllerMode
 * member as a CommandParameter, named by its text and holding the member itself. Execute assigns
 * the chosen parameter's value to Connection.ControllerMode, but only while the connection is
 * listening. The connection and the chosen parameter come in through the two-argument constructor,
 * and both methods need that connection set.
 */
namespace SNMP.Scenarios.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SNMP;
    using SNMP.Enum;
    using InterfaceLibrary.Scenarios;
    using InterfaceLibrary.Objects;


    /// <summary>
    /// Class commands SNMP controller set mode
    /// </summary>
    [Serializable]
    public class SetModeCommand: IActionCommand
    {
        #region Overrides

        public string Name
        {
            get
            {
                if (_name == null) _name = defaultName;

                return _name;
            }
            set { _name = value; }
        }
        #endregion Overrides
        #region Constructors

        /// <summary>
        /// Leaves Connection null, and its private setter allows no assignment from outside, so
        /// Execute and GetSelectionList then throw ArgumentNullException.
        /// </summary>
        public SetModeCommand() { }

        /// <summary>
        /// Constructor of command to set mode 
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="firstParam">Mode of controller</param>
        public SetModeCommand(SNMPConnection connection, CommandParameter firstParam)
        {
            Connection = connection;
            FirstParameter = firstParam;
        }
        #endregion
        #region Supported methods

        public void Execute()
        {
            if(Connection == null) throw new System.ArgumentNullException("Connection", "SNMPConnection is null");

            // FirstParameter must be set, as its Value is read directly; the non-short-circuit &
            // reads IsListening even for a non-mode value, and a value of another type or a
            // connection not listening leaves the mode unchanged.
            if (FirstParameter.Value is ControllerMode & Connection.IsListening) Connection.ControllerMode =  (ControllerMode)FirstParameter.Value;
        }

        public List<CommandParameter> GetSelectionList()
        {
            List<CommandParameter> result = new List<CommandParameter>();

            if (Connection == null) throw new System.ArgumentNullException("Connection", "SNMPConnection is null");

            CommandParameter prm;

            // Enum.GetValues lists members in order of their underlying values, so the options
            // appear in that order, each named by the member's text.
            foreach (ControllerMode mode in Enum.GetValues(typeof(ControllerMode)).Cast<ControllerMode>().ToList())
            {
                prm = new CommandParameter(mode.ToString(), mode);
                result.Add(prm);
            }

            return result;
        }

        #endregion Supported methods
        #region Fields
        // Name of command
        private string _name = null;

        // Connection to SNMP controller
        private SNMPConnection connection;

        // Mode of controller
        private ControllerMode controllerMode;

        // The command
        private CommandParameter firstParam;

        // unusable parameter (Should be not used)
        private CommandParameter secondParam;

        // Default(empty) name of command
        private string defaultName = "Set controller mode";
        #endregion
        #region Properties
        
        public SNMPConnection Connection { get => connection; private set => connection = value; }
        public ControllerMode ControllerMode { get => controllerMode; private set => controllerMode = value; }

        /// <summary>
        /// Get or set property for controller mode
        /// </summary>
        public CommandParameter FirstParameter { get => firstParam; set => firstParam = value; }
        public CommandParameter SecondParameter { get => secondParam; set => secondParam = value; }
        #endregion Properties
    }
}
