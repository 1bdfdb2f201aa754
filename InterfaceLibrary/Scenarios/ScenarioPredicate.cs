using System;
using System.Collections.Generic;

namespace InterfaceLibrary.Scenarios
{
    /// <summary>
    /// A scenario: when its conditions hold the actions run, otherwise the alternative actions.
    /// </summary>
    [Serializable()]
    public class ScenarioPredicate
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public List<ScenarioCondition> Conditions { get; set; } = new List<ScenarioCondition>();
        public List<IActionCommand> Actions { get; set; } = new List<IActionCommand>();
        public List<IActionCommand> AltActions { get; set; } = new List<IActionCommand>();
    }
}
