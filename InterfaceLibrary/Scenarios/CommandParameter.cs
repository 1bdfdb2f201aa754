using System;

namespace InterfaceLibrary.Scenarios
{
    /// <summary>
    /// A named value handed to a scenario command.
    /// </summary>
    [Serializable()]
    public class CommandParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }

        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
