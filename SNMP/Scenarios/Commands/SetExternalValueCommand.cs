// ----------------------------------------------------------------------------------------
// Class commands SNMP controller set external value
// ----------------------------------------------------------------------------------------
namespace SNMP.Scenarios.Commands
{
	using System.Collections.Generic;
	using System.Linq;

	using InterfaceLibrary.Scenarios;
	using InterfaceLibrary.Objects;

	/// <summary>
	/// Scenario action that writes a number to one of the connection's external values, chosen by
	/// name through FirstParameter, with the number taken from SecondParameter.
	/// </summary>
	[System.Serializable]
	public class SetExternalValueCommand : IActionCommand
	{
		#region Overrides
		/// <summary>
		/// Name of command
		/// </summary>
		public string Name
		{
			get
			{
				// An unset or null name reads back as the default, so assigning null restores it
				// on the next read.
				if (_name == null) _name = defaultName;

				return _name;
			}
			set { _name = value; }
		}
		#endregion Overrides
		#region Constructors
		public SetExternalValueCommand(SNMPConnection connection, CommandParameter firstParam, CommandParameter secondParam)
		{
			Connection = connection;

			FirstParameter = firstParam;
			SecondParameter = secondParam;
		}
		#endregion
		#region Supported methods
		public void Execute()
		{
			short newValue;

			try
			{
				// The parameter value is turned into text and parsed as a short: "150" gives 150,
				// while "40000" or "abc" fail to parse and Execute does nothing.
				if (short.TryParse(System.Convert.ToString(SecondParameter.Value), out newValue))
				{
					// Value keeps the parsed number even when the connection is not listening.
					Value = newValue;

					if (Connection.IsListening)
					{
						// FirstParameter.Name is matched against ExternalValue names, as
						// GetSelectionList builds them; the ExternalValue setter then clamps to
						// ±32000 and sends the device command. Any exception, such as no matching
						// name, is dropped by the catch.
						var value = Connection.ExternalValues.Where(x => x.Name == FirstParameter.Name).First();
						if (value != null) value.Value = Value;
					}
				}
			}
			catch { }
		}
		public List<CommandParameter> GetSelectionList()
		{
			List<CommandParameter> result = new List<CommandParameter>();

			if (Connection == null) throw new System.ArgumentNullException("Connection", "SNMPConnection is null");
			if (Connection.ExternalValues == null) throw new System.InvalidOperationException("ExternalValues property of connection is null");

			CommandParameter prm;

			// Each external value becomes one option named by its Name and carrying the object
			// itself.
			foreach (var value in Connection.ExternalValues)
			{
				prm = new CommandParameter(value.Name, value);
				result.Add(prm);
			}

			return result;
		}
		#endregion Supported methods
		#region Fields
		// Name of command
		private string _name = null;

		// Parameters of command
		private CommandParameter _firstParameter;
		private CommandParameter _secondParameter;

		// Name of command if name not set
		private string defaultName = "Set external value";
		#endregion
		#region Properties
	
		/// <summary>
		/// Get or set parameter.
		/// </summary>
		public CommandParameter FirstParameter
		{
			get { return _firstParameter; }
			set { _firstParameter = value; }
		}

		/// <summary>
		/// Get or set parameter.
		/// </summary>
		public CommandParameter SecondParameter
		{
			get { return _secondParameter; }
			set { _secondParameter = value; }
		}

		public SNMPConnection Connection { get; private set;  }
		public short Value { get; private set; }
		#endregion Properties
	}
}
