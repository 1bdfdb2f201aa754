/*
 * A scenario command that sets one property of a target object through reflection. FirstParameter
 * names the property, and SecondParameter carries the value. GetSelectionList offers every public
 * property name of the target as a parameter with a null value, for choosing FirstParameter.
 * Execute looks up that property, converts the value's string form through
 * ExpressionAdapter.TryParse, and assigns the result only when parsing succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InterfaceLibrary.Adapters;
using InterfaceLibrary.Objects;
using InterfaceLibrary.Scenarios;

namespace BMS.Scenarios.Commands
{
    [Serializable]
    public class SetValueCommand : IActionCommand
    {
        private string _name;
        private CommandParameter _firstParameter;
        private CommandParameter _secondParameter;
        private INamedIdentifiedPropertyChangedObject _targetObject;

        public string Name
        {
            // A null name is replaced by defaultName on first read and kept, so assigning null
            // brings back the default on the next read.
            get
            {
                if (_name == null) _name = defaultName;
                return _name;
            }
            set { _name = value; }
        }

        public INamedIdentifiedPropertyChangedObject TargetObject { get => _targetObject; private set => _targetObject = value; }

        public CommandParameter FirstParameter
        {
            get
            {
                return _firstParameter;
            }
            set
            {
                _firstParameter = value;
            }
        }

        public CommandParameter SecondParameter
        {
            get
            {
                return _secondParameter;
            }
            set
            {
                _secondParameter = value;
            }
        }

        private string defaultName = "Set value";

        /// <summary>
        /// Leaves TargetObject null. Its setter is private, so within this class only the
        /// three-argument constructor sets it. With no target, Execute does nothing and
        /// GetSelectionList throws.
        /// </summary>
        public SetValueCommand()
        {
        }

        public SetValueCommand(INamedIdentifiedPropertyChangedObject device, CommandParameter firstParam, CommandParameter secondParam)
        {
            TargetObject = device;
            FirstParameter = firstParam;
            SecondParameter = secondParam;
        }

        // выполнение команды
        public void Execute()
        {
            if (TargetObject != null & FirstParameter != null)
            {
                var propInfo = TargetObject.GetType().GetProperty(FirstParameter.Name);
                // Throws when the target's runtime type has no public property with the name held
                // in FirstParameter.
                if (propInfo == null) throw new ArgumentNullException("PropertyInfo", string.Format("PropertyInfo of {0} is null", TargetObject.Name));
                // A missing SecondParameter or a null value leaves the property unchanged and
                // raises no error.
                if (SecondParameter?.Value != null)
                {
                    object result;
                    // The value is passed as text, for example 5 becomes "5", and parsed against
                    // the property. A failed parse is silently skipped.
                    if (ExpressionAdapter.TryParse(propInfo, SecondParameter.Value.ToString(), out result))
                    {
                        propInfo.SetValue(TargetObject, result);
                    }
                }
            }
        }

        public List<CommandParameter> GetSelectionList()
        {
            List<CommandParameter> names = new List<CommandParameter>();
            // Checked before any list is built, so a command without a target cannot list
            // properties.
            if (TargetObject == null) throw new ArgumentNullException("Device", "Device is null");
            CommandParameter newParam;
            foreach (var prop in TargetObject.GetType().GetProperties().Select(x => x.Name).ToList())
            {
                // Only the name is filled in. The value stays null until SecondParameter supplies
                // one for Execute.
                newParam = new CommandParameter(prop, null);
                names.Add(newParam);
            }
            return names;
        }
    }
}
