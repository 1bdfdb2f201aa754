/*
 * Checks how a scenario condition compares a named object's property with a given value: numbers,
 * strings with exact and pattern matching, booleans, types it does not compare, and missing
 * properties or null values. The last test checks how a device collection relays its items'
 * property changes and lets a listener cancel one. Every condition goes through the Evaluate
 * helper, which always uses the And operator, so only the comparison itself is under test.
 */
using BMS.Devices;
using BMS.Enum;
using BMS.Systems;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Scenarios;
using Xunit;

namespace Tests
{
    public class ScenarioConditionTests
    {
        /// <summary>
        /// The cast throws InvalidCastException for any operand that is not an INamedObject, so
        /// each object passed here must implement that interface.
        /// </summary>
        static bool Evaluate(object operand, string property, BoolCompareOperator op, object value)
        {
            return new ScenarioCondition(BoolOperator.And, (InterfaceLibrary.Objects.INamedObject)operand, property, op, value).Evaluate();
        }

        [Fact]
        public void NumbersCompareWithEveryOperator()
        {
            var gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10);
            // The expected value may be text or a number. With Power at 100, both "100" and 99
            // take part in a numeric comparison, while text that does not parse makes Equal false
            // rather than throwing.
            Assert.True(Evaluate(gen, "Power", BoolCompareOperator.Equal, "100"));
            Assert.True(Evaluate(gen, "Power", BoolCompareOperator.NotEqual, 99));
            Assert.True(Evaluate(gen, "Power", BoolCompareOperator.More, 99));
            Assert.False(Evaluate(gen, "Power", BoolCompareOperator.Less, 100));
            Assert.True(Evaluate(gen, "Power", BoolCompareOperator.LessOrEqual, 100));
            Assert.True(Evaluate(gen, "Power", BoolCompareOperator.MoreOrEqual, 100));
            Assert.False(Evaluate(gen, "Power", BoolCompareOperator.Equal, "not a number"));
        }

        [Fact]
        public void StringsCompareWithEqualAndBothLikeForms()
        {
            var gen = new GenSet("AB12", "GenSet", 100, "ElectricSystem", 10);
            Assert.True(Evaluate(gen, "Name", BoolCompareOperator.Equal, "AB12"));
            Assert.True(Evaluate(gen, "Name", BoolCompareOperator.NotEqual, "AB13"));
            // In the braced form the pattern is expected to match by length: AB followed by two
            // stars matches the four-character name AB12, one star does not, and the prefix AC
            // fails.
            Assert.True(Evaluate(gen, "Name", BoolCompareOperator.Like, "{0:AB**}"));
            Assert.False(Evaluate(gen, "Name", BoolCompareOperator.Like, "{0:AC**}"));
            Assert.False(Evaluate(gen, "Name", BoolCompareOperator.Like, "{0:AB*}"));
            // Without braces, Like is expected to match a substring, so B1 inside AB12 holds and C
            // does not.
            Assert.True(Evaluate(gen, "Name", BoolCompareOperator.Like, "B1"));
            Assert.False(Evaluate(gen, "Name", BoolCompareOperator.Like, "C"));
        }

        [Fact]
        public void BooleansAndUnhandledTypes()
        {
            var gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10) { Enabled = true };
            // A boolean property accepts the text "True" as well as a bool. Text that is not a
            // boolean, such as "yes", makes Equal false.
            Assert.True(Evaluate(gen, "Enabled", BoolCompareOperator.Equal, "True"));
            Assert.True(Evaluate(gen, "Enabled", BoolCompareOperator.NotEqual, false));
            Assert.False(Evaluate(gen, "Enabled", BoolCompareOperator.Equal, "yes"));
            // The ID's type is not one of the compared kinds, so the condition is false even
            // against the object's own ID.
            Assert.False(Evaluate(gen, "ID", BoolCompareOperator.Equal, gen.ID));
            var bms = new BuildingManagementSystem { Name = "Current BMS" };
            // The management system offers only Name as a property that a condition can test.
            Assert.Equal(new[] { "Name" }, bms.OperandProperties);
            Assert.True(Evaluate(bms, "Name", BoolCompareOperator.Equal, "Current BMS"));
        }

        [Fact]
        public void MissingPropertiesAndUnsetValuesEvaluateFalse()
        {
            var gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10);
            // A connection that has not been started has no properties loaded, so vfFrequency is
            // missing and the result is false.
            Assert.False(Evaluate(new SNMP.SNMPConnection(), "vfFrequency", BoolCompareOperator.Equal, "50"));
            Assert.False(Evaluate(gen, "Missing", BoolCompareOperator.Equal, "50"));
            // A null expected value gives false whatever the property's type is.
            Assert.False(Evaluate(gen, "Power", BoolCompareOperator.Equal, null));
            Assert.False(Evaluate(gen, "Name", BoolCompareOperator.Equal, null));
            Assert.False(Evaluate(gen, "Enabled", BoolCompareOperator.Equal, null));
        }

        [Fact]
        public void DeviceCollectionListenerCanVetoAPropertyChange()
        {
            var system = new LoadSystem();
            var pump = new PowerConsumer("Pump", "Consumer", 20, "LoadSystem", SupplyPriority.Low);
            system.Devices.Add(pump);
            // The veto applies only to a negative Power, so the listener cancels -1 and lets 30
            // through.
            system.Devices.OnItemPropertyChanging += (s, e) => e.Cancel = e.PropertyName == "Power" && (double)e.NewValue < 0;

            pump.Power = -1;
            Assert.Equal(20, pump.Power);
            pump.Power = 30;
            Assert.Equal(30, pump.Power);

            // a cleared collection neither vetoes nor relays its former items' changes
            int relayed = 0;
            system.Devices.OnItemPropertyChanged += (s, e) => relayed++;
            // A second collection holds the same pump, so clearing must release the item from each
            // collection that holds it.
            var list = new InterfaceLibrary.Collections.ObservablePropertyChangedCollection<PowerConsumer> { pump };
            list.OnItemPropertyChanged += (s, e) => relayed++;
            system.Devices.Clear();
            list.Clear();
            // Once both collections are cleared, neither cancels nor relays this change, so -1 is
            // kept and the counter stays at zero.
            pump.Power = -1;
            Assert.Equal(-1, pump.Power);
            Assert.Equal(0, relayed);
        }
    }
}
