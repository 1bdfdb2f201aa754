/*
 * Drives the SNMP connection against the local agent. It covers field validation, start-up that
 * reads the MIB and config and logs in, and reading values, including an error reply and a
 * timeout. It also covers commands and external values that become SETs, and scenarios that run
 * again when a value they read changes, including after a save and reload. All tests share one
 * fixture: the constructor empties Sets for each test, but the log queue keeps growing.
 */
using System.Linq;
using BMS.Systems;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Scenarios;
using SNMP;
using SNMP.Enum;
using SNMP.Scenarios.Commands;
using Xunit;

namespace Tests
{
    public class SnmpTests : IClassFixture<SnmpDeviceFixture>
    {
        readonly SnmpDeviceFixture _device;

        public SnmpTests(SnmpDeviceFixture device)
        {
            _device = device;
            // xUnit creates a new instance for every test, so this drain keeps SawSet and the
            // count checks from seeing an earlier test's SETs.
            while (_device.Sets.TryDequeue(out _)) { }
        }

        [Fact]
        public void ValidationFollowsTheFields()
        {
            var connection = _device.Validated(SnmpDeviceFixture.Address, SnmpDeviceFixture.Mib);
            Assert.True(connection.IsValid);

            // "127.0.57" has only three parts, so the indexer returns an error and IsValid turns
            // false. Restoring the address clears both.
            connection.StringIPAddress = "127.0.57";
            Assert.NotNull(connection["StringIPAddress"]);
            Assert.False(connection.IsValid);
            connection.StringIPAddress = SnmpDeviceFixture.Address;
            Assert.Null(connection["StringIPAddress"]);
            Assert.True(connection.IsValid);

            connection.Name = "";
            Assert.Equal("Name is not valid", connection["Name"]);
            connection.Name = "Generator";
            connection.RootOID = "";
            Assert.NotNull(connection["RootOID"]);
            // An empty RootOID is an error, but null is accepted.
            connection.RootOID = null;
            Assert.Null(connection["RootOID"]);
            connection.MIBFiles.Clear();
            Assert.Equal("Select MIB table file", connection["MIBFiles"]);
            Assert.False(connection.IsValid);
        }

        [Fact]
        public void StartReadsTheMibAndConfigAndLogsIn()
        {
            var connection = _device.Started();
            var changed = new System.Collections.Generic.List<string>();
            connection.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The test expects InitCommands to raise PropertyChanged for ExternalValues.
            connection.InitCommands();
            Assert.Contains("ExternalValues", changed);

            Assert.True(connection.IsConnected);
            // The property's OID is the MIB's short OID placed under Root, which gives eleven
            // properties in all.
            Assert.Equal(SnmpDeviceFixture.Root + "1.8202.0", connection.ConnectionProperties.OfType<SNMPProperty>().Single(x => x.Name == "vfActivePower").OID);
            Assert.Equal(11, connection.ConnectionProperties.Count);
            Assert.Equal(new[] { "Engine start", "Engine stop", "Fault reset", "Horn reset" }, connection.SNMPCommands.Select(x => x.Name));
            Assert.Equal(2, connection.ExternalValues.Count);
            Assert.Equal(new[] { "Binary output 0", "Binary output 1" }, connection.BinaryOutputs.Select(x => x.Name));
            // Logging in during Start writes to these two OIDs. With no user ID set the value is
            // 0, and a later test shows the first OID carries the user ID.
            Assert.True(_device.SawSet("5.24470.0", "0"));
            Assert.True(_device.SawSet("5.24524.0", "0"));
            Assert.Equal(2, connection.Alarms.Count);
        }

        [Fact]
        public void StartFailsWithoutMibFileOrWhenInvalid()
        {
            // A MIB path that does not exist stops Start before it connects, and the reason is
            // logged.
            var missing = _device.Validated(SnmpDeviceFixture.Address, "missing.mib");
            missing.Start();
            Assert.False(missing.IsConnected);
            Assert.True(_device.Logged("MIB file does not exist"));

            // "localhost" is not a dotted address, so validation fails and Start only logs the
            // message.
            var invalid = _device.Validated("localhost", SnmpDeviceFixture.Mib);
            invalid.Start();
            Assert.False(invalid.IsConnected);
            Assert.True(_device.Logged("Check you input values."));
        }

        [Fact]
        public void ReadsValuesAndFailsAfterRetries()
        {
            var connection = _device.Started();
            // The test changes the agent's value table directly. UpdateModel then refreshes the
            // selected property and reads back 77 as text.
            _device.Device.Values[SnmpDeviceFixture.Root + "1.8202.0"] = new Lextm.SharpSnmpLib.Integer32(77);
            connection.SelectedSNMPProperty = connection.ConnectionProperties.OfType<SNMPProperty>().Single(x => x.Name == "vfActivePower");
            connection.UpdateModel();
            Assert.Equal("77", connection.ConnectionProperties.Single(x => x.Name == "vfActivePower").Value);

            // The agent has no such OID, so the reply is an error and RefreshValue returns false.
            var lacking = new SNMPProperty(SnmpDeviceFixture.Root + "1.1.0", "vfMissing", connection.IPAddress);
            Assert.False(lacking.RefreshValue());
            Assert.True(_device.Logged("Error in response at 127.0.0.57 during refresh of vfMissing"));

            var absent = new SNMPProperty(SnmpDeviceFixture.Root + "1.8202.0", "vfNowhere", System.Net.IPAddress.Parse("127.0.0.58"));
            Assert.False(absent.RefreshValue());
            Assert.True(_device.Logged("Timeout expired at 127.0.0.58 during refresh of vfNowhere"));
        }

        [Fact]
        public void ControllerModeIsReadAndSetModeCommandWritesIt()
        {
            var connection = _device.Started();
            Assert.Equal(ControllerMode.Auto, connection.ControllerMode);

            var command = new SetModeCommand(connection, new CommandParameter("Manual", ControllerMode.Manual));
            connection.IsListening = true;
            command.Execute();
            // Manual reaches the device as 1 on this OID, and only after IsListening is set.
            Assert.True(_device.SawSet("3.8315.0", "1"));
            Assert.Contains(command.GetSelectionList(), x => x.Name == "Test");
        }

        [Fact]
        public void CommandsReachTheDeviceOnlyWhileListening()
        {
            var connection = _device.Started();
            var commands = connection.GetActionCommands();
            Assert.Equal(new[] { "Set external value", "Run command", "Set controller mode", "Set remote switch" }, commands.Select(x => x.Name));

            // The inner command is built with a null parameter only so that its selection list can
            // be read, from which Fault reset is picked.
            var run = new RunCommand(connection, new RunCommand(connection, null).GetSelectionList().Single(x => x.Name == "Fault reset"));
            var external = new SetExternalValueCommand(connection, new CommandParameter("External value 2", null), new CommandParameter("Value", 32767));
            var remote = new SetRemoteSwitchCommand(connection, new SetRemoteSwitchCommand(connection, null, null).GetSelectionList()[1], new CommandParameter("Value", "true"));
            Assert.Equal(new[] { "External value 1", "External value 2" }, external.GetSelectionList().Select(x => x.Name));

            int before = _device.Sets.Count;
            run.Execute();
            external.Execute();
            remote.Execute();
            // The pause gives any late SET time to arrive before the count is compared, which
            // shows that nothing is sent while the connection is not listening.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(before, _device.Sets.Count);

            connection.IsListening = true;
            // Each command writes a value OID and then a code OID. Fault reset sends 3 and 3, the
            // external value's 32767 is expected to reach the device as 32000 with code 17, and
            // the remote switch sends 2 and 2.
            run.Execute();
            Assert.True(_device.SawSet("3.24550.0", "3"));
            Assert.True(_device.SawSet("5.24551.0", "3"));
            external.Execute();
            Assert.True(_device.SawSet("3.24550.0", "32000"));
            Assert.True(_device.SawSet("5.24551.0", "17"));
            remote.Execute();
            Assert.True(_device.SawSet("3.24550.0", "2"));
            Assert.True(_device.SawSet("5.24551.0", "2"));
        }

        [Fact]
        public void ExternalValueSendsNegativeNumbersAndKeepsOnlyWhatTheDeviceTook()
        {
            var external = _device.Started().ExternalValues[0];
            // Setting an external value sends it at once, even while the connection is not
            // listening, and a negative number keeps its sign.
            external.Value = -5;
            Assert.True(_device.SawSet("3.24550.0", "-5"));
            Assert.Equal(-5, external.Value);

            Lextm.SharpSnmpLib.ISnmpData argument;
            // With the OID taken out of the agent the SET fails, so after the OID is put back the
            // value is still the -5 the device last accepted.
            _device.Device.Values.TryRemove(SnmpDeviceFixture.Root + "3.24550.0", out argument);
            external.Value = 7;
            _device.Device.Values[SnmpDeviceFixture.Root + "3.24550.0"] = argument;
            Assert.Equal(-5, external.Value);
        }

        [Fact]
        public void ListeningReRunsTheScenarioWhenTheValueItReadsChanges()
        {
            var connection = _device.Started();
            var bms = new BuildingManagementSystem();
            bms.Connections.Add(connection);
            var predicate = new ScenarioPredicate();
            predicate.Conditions.Add(new ScenarioCondition(BoolOperator.And, connection, "vfFrequency", BoolCompareOperator.Equal, "51"));
            predicate.Actions.Add(new RunCommand(connection, new CommandParameter("Horn reset", connection.SNMPCommands.Single(x => x.Name == "Horn reset"))));
            bms.ScenarioPredicates.Add(predicate);

            Assert.True(connection.LogIn());
            connection.IsListening = true;
            // Here vfFrequency is not 51, so running the predicates once must not send Horn reset,
            // whose code is 4.
            bms.ScenarioPredicates.ForEach(bms.ExecuteActions);
            Assert.False(_device.SawSet("3.24550.0", "4"));
            connection.ConnectionProperties = connection.ConnectionProperties; // as the Edit form's copy loop does

            // Changing the agent's value and refreshing the property is expected to run the
            // scenario again and send Horn reset. This still holds after the collection was
            // assigned to itself.
            _device.Device.Values[SnmpDeviceFixture.Root + "1.8210.0"] = new Lextm.SharpSnmpLib.Integer32(51);
            Assert.True(connection.ConnectionProperties.Single(x => x.Name == "vfFrequency").RefreshValue());
            Assert.True(_device.SawSet("3.24550.0", "4"));
        }

        [Fact]
        public void SavedBmsWithStartedConnectionLogsInAndListensAgain()
        {
            var bms = new BuildingManagementSystem();
            var connection = _device.Started();
            connection.UserIDProperty.Value = "7";
            bms.Connections.Add(connection);
            var predicate = new ScenarioPredicate();
            predicate.Conditions.Add(new ScenarioCondition(BoolOperator.And, connection, "vfVoltage", BoolCompareOperator.Equal, "380"));
            predicate.Actions.Add(new RunCommand(connection, new CommandParameter("Engine stop", connection.SNMPCommands.Single(x => x.Name == "Engine stop"))));
            bms.ScenarioPredicates.Add(predicate);
            connection.IsListening = true;

            // The read-back connection is not listening even though the saved one was, so the test
            // logs in and sets listening again.
            var read = BmsTests.RoundTrip(bms);
            var readConnection = (SNMPConnection)read.Connections.Single();
            Assert.False(readConnection.IsListening);

            Assert.True(readConnection.LogIn());
            // Logging in sends the saved user ID 7 to the OID that received 0 while none was set.
            Assert.True(_device.SawSet("5.24470.0", "7"));
            readConnection.IsListening = true;
            read.ScenarioPredicates.ForEach(read.ExecuteActions);
            _device.Device.Values[SnmpDeviceFixture.Root + "1.8192.0"] = new Lextm.SharpSnmpLib.Integer32(380);
            Assert.True(readConnection.ConnectionProperties.Single(x => x.Name == "vfVoltage").RefreshValue());
            // Voltage 380 meets the condition, so Engine stop is sent with code 2.
            Assert.True(_device.SawSet("3.24550.0", "2"));
        }
    }
}
