/*
 * Uses xUnit to test BuildingManagementSystem in four areas. It checks a save and read through
 * BinaryFormatter with the program's binder, device listing and deletion with power totals, how
 * scenario conditions combine, and fire-alarm ventilation timing. RoundTrip copies an object as a
 * file would, and PowerScenario builds a one-condition predicate that sets a target's Power.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using BMS.Devices;
using BMS.Enum;
using BMS.Scenarios.Commands;
using BMS.Systems;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Scenarios;
using Xunit;

namespace Tests
{
    public class BmsTests
    {
        internal static T RoundTrip<T>(T value)
        {
            // With this binder in place, a disallowed type fails in Deserialize rather than in
            // Serialize.
            var formatter = new BinaryFormatter { Binder = new BuildingManagementSystemBinder() }; // as the program opens a file
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                // The stream must be rewound, or Deserialize would start reading at the end.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        // A scenario: when the condition on `source` holds, set `target.Power` to `power`; otherwise to `altPower`.
        static ScenarioPredicate PowerScenario(BuildingManagementSystem bms, Guid sourceId, string property, object value, Guid targetId, double power, double altPower)
        {
            var target = bms.GetDevice(targetId);
            var predicate = new ScenarioPredicate { Name = "scenario" };
            // The operand here is a device, not a connection, so ExecuteActions subscribes nothing
            // for this condition.
            predicate.Conditions.Add(new ScenarioCondition(BoolOperator.And, bms.GetDevice(sourceId), property, BoolCompareOperator.Equal, value));
            predicate.Actions.Add(new SetValueCommand(target, new CommandParameter("Power", null), new CommandParameter("Value", power)));
            // The null entry checks that ExecuteActions skips nulls among AltActions.
            predicate.AltActions.Add(null);
            predicate.AltActions.Add(new SetValueCommand(target, new CommandParameter("Power", null), new CommandParameter("Value", altPower)));
            bms.ScenarioPredicates.Add(predicate);
            return predicate;
        }

        [Fact]
        public void SavedFileKeepsDevicesAndScenarioThatStillExecutes()
        {
            var bms = new BuildingManagementSystem();
            var gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10);
            var pump = new PowerConsumer("Pump", "Consumer", 20, "LoadSystem", SupplyPriority.High);
            bms.ElectricSystem.Devices.Add(gen);
            bms.LoadSystem.Devices.Add(pump);
            bms.LoadSystem.Devices.Add(new Sensor("Smoke", "Sensor", 1, "LoadSystem", SupplyPriority.Low));
            PowerScenario(bms, gen.ID, "Enabled", true, pump.ID, 30, 5);

            // The copy holds new device objects, so the lines below look devices up by ID rather
            // than by reference.
            var read = RoundTrip(bms);

            Assert.Equal(new[] { "Gen", "Pump", "Smoke" }, read.GetDevices().Select(x => x.Name));
            var predicate = read.ScenarioPredicates.Single();
            // Setting Enabled on the copied generator makes the scenario true only if the copied
            // condition points at that same copied device.
            read.GetDevice(gen.ID).Enabled = true;
            read.ExecuteActions(predicate);
            // The value 30 comes from Actions; AltActions would have set 5.
            Assert.Equal(30, read.GetDevice(pump.ID).Power);
            // subscriptions come back with the file
            read.GetDevice(pump.ID).Enabled = true;
            // Only the pump is enabled, with Power 30, so ActivePower is 30; the smoke sensor is
            // not enabled and adds nothing.
            Assert.Equal(30, read.LoadSystem.ActivePower);
            // a file holding any other type is not read
            Assert.Throws<SerializationException>(() => RoundTrip(new Version(1, 2)));
        }

        [Fact]
        public void DevicesAreListedFoundAndDeletedWithPowerFollowing()
        {
            var bms = new BuildingManagementSystem();
            var gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10);
            var pump = new PowerConsumer("Pump", "Consumer", 20, "LoadSystem", SupplyPriority.Low);
            var fan = new PowerConsumer("Fan", "Consumer", 5, "LoadSystem", SupplyPriority.Low);
            bms.ElectricSystem.Devices.Add(gen);
            bms.LoadSystem.Devices.Add(pump);
            bms.LoadSystem.Devices.Add(fan);

            Assert.Equal(3, bms.GetDevices().Count);
            Assert.Same(fan, bms.GetDevice(fan.ID));
            // TotalPower counts every device whether enabled or not: 20 + 5 = 25.
            Assert.Equal(25, bms.LoadSystem.TotalPower);

            pump.Enabled = true;
            Assert.Equal(20, bms.LoadSystem.ActivePower);
            gen.Enabled = true;
            // An enabled generator contributes nothing until the system is started.
            Assert.Equal(0, bms.ElectricSystem.ActivePower);
            bms.ElectricSystem.Start();
            Assert.Equal(100, bms.ElectricSystem.ActivePower);

            fan.Power = 10;
            // After the fan's Power changes, the total is 20 + 10 = 30.
            Assert.Equal(30, bms.LoadSystem.TotalPower);
            bms.DeleteDevice(pump.ID);
            Assert.Null(bms.GetDevice(pump.ID));
            // Only the fan is left: its 10 counts toward the total, but active power is 0 because
            // it was never enabled.
            Assert.Equal(10, bms.LoadSystem.TotalPower);
            Assert.Equal(0, bms.LoadSystem.ActivePower);
        }

        [Fact]
        public void ScenarioRunsActionsOrAltActionsAndCombinesConditions()
        {
            var bms = new BuildingManagementSystem();
            var gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10);
            var pump = new PowerConsumer("Pump", "Consumer", 20, "LoadSystem", SupplyPriority.Low);
            bms.ElectricSystem.Devices.Add(gen);
            bms.LoadSystem.Devices.Add(pump);
            var predicate = PowerScenario(bms, gen.ID, "Power", 100, pump.ID, 50, 7);

            // gen.Power is 100, so the condition holds and Actions set the pump to 50.
            bms.ExecuteActions(predicate);
            Assert.Equal(50, pump.Power);

            var falseCondition = new ScenarioCondition(BoolOperator.And, gen, "Name", BoolCompareOperator.Equal, "Other");
            predicate.Conditions.Add(falseCondition);
            // The result is true And false, which is false, so AltActions set 7.
            bms.ExecuteActions(predicate);
            Assert.Equal(7, pump.Power);

            falseCondition.BoolOperator = BoolOperator.Or;
            // The result is now true Or false, which is true, so Actions set 50 again.
            bms.ExecuteActions(predicate);
            Assert.Equal(50, pump.Power);
        }

        [Fact]
        public void FireAlarmVentilatesUntilSmokeIsBelowThresholdThenStops()
        {
            var fire = new FireAlarmSystem();
            var related = new LoadSystem();
            var lamp = new PowerConsumer("Lamp", "Consumer", 1, "LoadSystem", SupplyPriority.Low);
            related.Devices.Add(lamp);
            lamp.SwitchEnabled = true;
            fire.RelatedSystems.Add(related);
            var fan = new Ventilator("Fan", "Ventilator", 150, "FireAlarmSystem", SupplyPriority.High);
            var sensor = new Sensor("Smoke", "Sensor", 1, "FireAlarmSystem", SupplyPriority.High);
            fire.Devices.Add(fan);
            fire.Devices.Add(sensor);

            // Setting smoke to 1200 starts ventilation at once: the fan is switched on and the
            // lamp in the related system is switched off.
            fire.CurrentSmokeRate = 1200;
            Assert.True(fan.SwitchEnabled);
            Assert.False(lamp.SwitchEnabled);

            // Polls for up to 100 × 100 ms, that is 10 s, for ventilation to finish.
            for (int i = 0; i < 100 && fan.SwitchEnabled; i++) Thread.Sleep(100);
            Assert.Equal(900, fire.CurrentSmokeRate);
            Assert.False(fan.SwitchEnabled);
            Assert.True(sensor.SwitchEnabled);

            // another listener of the smoke, and a second alarm while the first ventilates
            fire.OnCurrentSmokeRateChanged += (s, e) => { };
            fire.CurrentSmokeRate = 1100;
            fire.CurrentSmokeRate = 1250;
            for (int i = 0; i < 100 && fan.SwitchEnabled; i++) Thread.Sleep(100);
            // Both runs end 300 below the last value set: 1200 went to 900, and here 1250 went to
            // 950.
            Assert.Equal(950, fire.CurrentSmokeRate);
            fan.SwitchEnabled = true;
            // After 1.5 s the manually switched fan is still on, which shows no alarm timer is
            // left to stop it.
            Thread.Sleep(1500);
            Assert.True(fan.SwitchEnabled); // no alarm timer is left to stop it
            fan.SwitchEnabled = false;
            // A fresh alarm after the fan was turned off switches the fan on again.
            fire.CurrentSmokeRate = 1200;
            Assert.True(fan.SwitchEnabled);
        }
    }
}
