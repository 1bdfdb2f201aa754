/*
 * Holds one building's electric and load systems, its connections and its scenario predicates, and
 * finds devices across both systems by ID. ExecuteActions evaluates a predicate's conditions under
 * a static lock and then runs either Actions or AltActions. While evaluating, it subscribes to
 * item changes of every connection a condition reads. Later, a change to a connection property's
 * Value runs again each predicate whose condition names that property on a listening connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.Abstract;
using InterfaceLibrary.Collections.EventArguments;
using InterfaceLibrary.Connections;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Objects;
using InterfaceLibrary.PropertyNotifications.Abstract;
using InterfaceLibrary.Scenarios;

namespace BMS.Systems
{
    /// <summary>
    /// The building management system that a file holds: its building systems, connections and
    /// scenarios.
    /// </summary>
    [Serializable]
    public class BuildingManagementSystem : PropertyChangedClass, INamedObject
    {
        /// <summary>
        /// Taken while a scenario executes; the program takes it too while it refreshes alarms.
        /// </summary>
        public static readonly object _objExecuteScenario = new object();

        private string _name;
        /// <summary>
        /// Both systems exist from construction, so GetDevices works on a new instance; the setters
        /// replace a whole system and raise PropertyChanged.
        /// </summary>
        private ElectricSystem _electricSystem = new ElectricSystem();
        private LoadSystem _loadSystem = new LoadSystem();

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value, () => Name); }
        }

        public ElectricSystem ElectricSystem
        {
            get { return _electricSystem; }
            set { SetField(ref _electricSystem, value, () => ElectricSystem); }
        }

        public LoadSystem LoadSystem
        {
            get { return _loadSystem; }
            set { SetField(ref _loadSystem, value, () => LoadSystem); }
        }

        public List<IConnection> Connections { get; set; } = new List<IConnection>();

        public List<ScenarioPredicate> ScenarioPredicates { get; set; } = new List<ScenarioPredicate>();

        /// <summary>
        /// Names of this system's own properties whose values ScenarioCondition.Evaluate compares.
        /// </summary>
        public List<string> OperandProperties
        {
            get
            {
                // Only properties of exactly these types are listed, so enum, nullable and object
                // properties are not. GetType() includes a subclass's properties, so Name is
                // listed but ElectricSystem is not.
                Type[] comparable = { typeof(short), typeof(int), typeof(double), typeof(decimal), typeof(string), typeof(bool) };
                return GetType().GetProperties().Where(x => comparable.Contains(x.PropertyType)).Select(x => x.Name).ToList();
            }
        }

        private IEnumerable<BuildingSystem> Systems
        {
            // The fixed order puts electric devices before load devices, an order GetDevices
            // keeps; the round-trip test expects Gen, Pump, Smoke.
            get { return new BuildingSystem[] { ElectricSystem, LoadSystem }; }
        }

        public List<Device> GetDevices()
        {
            // Builds a new list on every call, so adding to or removing from it leaves the systems
            // unchanged.
            return Systems.SelectMany(x => x.Devices).ToList();
        }

        public Device GetDevice(Guid id)
        {
            // Returns null when no device in either system has the ID.
            return GetDevices().FirstOrDefault(x => x.ID == id);
        }

        public void DeleteDevice(Guid id)
        {
            // Every system is searched and the first match in each is removed; an unknown ID
            // changes nothing.
            foreach (BuildingSystem system in Systems)
            {
                Device device = system.Devices.FirstOrDefault(x => x.ID == id);
                if (device != null) system.Devices.Remove(device);
            }
        }

        /// <summary>
        /// Combines the conditions left to right with each later condition's BoolOperator, then
        /// executes Actions when the result is true and AltActions otherwise. A connection that a
        /// condition reads runs the scenario again when the value it reads changes while listening.
        /// </summary>
        public void ExecuteActions(ScenarioPredicate predicate)
        {
            // Monitor locks are re-entrant, so an action that changes a watched Value re-enters
            // ExecuteActions on the same thread without deadlocking.
            lock (_objExecuteScenario)
            {
                // With no conditions the loop never runs and result stays false, so AltActions
                // run.
                bool result = false;
                for (int i = 0; i < predicate.Conditions.Count; i++)
                {
                    ScenarioCondition condition = predicate.Conditions[i];
                    IConnection connection = condition.Operand as IConnection;
                    if (connection != null)
                    {
                        // Removing before adding leaves one subscription of this handler per
                        // connection however often scenarios execute.
                        connection.ConnectionProperties.OnItemPropertyChanged -= ConnectionProperties_OnItemPropertyChanged;
                        connection.ConnectionProperties.OnItemPropertyChanged += ConnectionProperties_OnItemPropertyChanged;
                    }
                    // Every condition is evaluated even once the result is settled, so every
                    // connection read gets subscribed.
                    bool value = condition.Evaluate();
                    // The first condition's BoolOperator is ignored, and later ones fold strictly
                    // left to right with no precedence. For example, true then false with And
                    // gives false, and switching that operator to Or gives true.
                    if (i == 0) result = value;
                    else if (condition.BoolOperator == BoolOperator.And) result = result && value;
                    else result = result || value;
                }

                foreach (IActionCommand action in result ? predicate.Actions : predicate.AltActions)
                {
                    // Null entries in either list are skipped.
                    if (action != null) action.Execute();
                }
            }
        }

        private void ConnectionProperties_OnItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            IConnectionProperty property = e.Item as IConnectionProperty;
            // Only changes to the Value of an IConnectionProperty trigger scenarios; other
            // property names are ignored.
            if (property == null || e.PropertyName != nameof(IConnectionProperty.Value)) return;

            // Iterates over a copy so that an action adding or removing predicates does not break
            // enumeration of the live list.
            foreach (ScenarioPredicate predicate in ScenarioPredicates.ToList())
            {
                // The connection must be listening, must hold this property, and the condition
                // must read the property by the same name.
                if (predicate.Conditions.Any(x => x.Operand is IConnection connection && connection.IsListening
                    && connection.ConnectionProperties.Contains(property) && x.OperandPropertyName == property.Name))
                    ExecuteActions(predicate);
            }
        }
    }
}
