/*
 * Tests the scenario editor's row models, the system plot model and the shipped devices file. Each
 * test gets a fresh management system with a generator in the electric system, a pump in the load
 * system, and an SNMP connection. The connection is given one command and one property by hand, so
 * no device or MIB is needed. The wrapper test reads an existing predicate into editor rows, edits
 * them, and writes them back to the same predicate, which then runs against the devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using BMS;
using BMS.Abstract;
using BMS.Devices;
using BMS.Enum;
using BMS.Scenarios.Commands;
using BMS.Systems;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Scenarios;
using SNMP;
using SNMP.Scenarios.Commands;
using UserControls.SystemPanel;
using UserControls.VizualizationPanel;
using Xunit;

namespace Tests
{
    public class UserControlsTests
    {
        readonly BuildingManagementSystem _bms = new BuildingManagementSystem();
        readonly GenSet _gen = new GenSet("Gen", "GenSet", 100, "ElectricSystem", 10);
        readonly PowerConsumer _pump = new PowerConsumer("Pump", "Consumer", 20, "LoadSystem", SupplyPriority.Low);
        /// <summary>
        /// Built with an empty MIB list and never started, so it holds only what the constructor
        /// below adds.
        /// </summary>
        readonly SNMPConnection _connection = new SNMPConnection("127.0.0.1", new List<string>()) { Name = "Controller" };

        public UserControlsTests()
        {
            _bms.ElectricSystem.Devices.Add(_gen);
            _bms.LoadSystem.Devices.Add(_pump);
            _bms.Connections.Add(_connection);
            // Only the command's Name is used here, as the single entry a RunCommand can select.
            _connection.SNMPCommands.Add(new SNMPCommand(null, null) { Name = "Engine start" });
            _connection.ConnectionProperties.Add(new SNMPProperty("1.3.6.1.4.1.1.0", "vfFrequency", _connection.IPAddress));
        }

        [Fact]
        public void EditedScenarioIsWrittenBackAndExecutes()
        {
            var predicate = new ScenarioPredicate { Name = "Pump" };
            predicate.Conditions.Add(new ScenarioCondition(BoolOperator.And, _gen, "Enabled", BoolCompareOperator.Equal, true));
            predicate.Actions.Add(new SetValueCommand(_pump, new CommandParameter("Power", null), new CommandParameter("Value", 30)));
            predicate.AltActions.Add(new RunCommand(_connection, null));
            _bms.ScenarioPredicates.Add(predicate);

            var wrapper = new ScenarioPredicateWrapper(_bms, predicate);
            // The wrapper derives each row's equipment type from its operand or target: devices
            // show as VirtualDevice and the SNMP connection as Connection. A RunCommand with a
            // null parameter shows as "Run command".
            Assert.Equal(EquipmentType.VirtualDevice, wrapper.ConditionRows.Single().SelectedConditionEquipmentType);
            Assert.Same(_gen, wrapper.ConditionRows.Single().ScenarioCondition.Operand);
            Assert.Equal(EquipmentType.VirtualDevice, wrapper.ActionRows.Single().SelectedActionEquipmentType);
            Assert.Same(_pump, wrapper.ActionRows.Single().SelectedActionEquipment);
            Assert.Equal(EquipmentType.Connection, wrapper.AltActionRows.Single().SelectedActionEquipmentType);
            Assert.Same(_connection, wrapper.AltActionRows.Single().SelectedActionEquipment);
            Assert.Equal("Run command", wrapper.AltActionRows.Single().SelectedActionEquipmentCommand.Name);

            // as the editor's bindings do: a second action that sets the generator's power
            var row = new ActionRow(_bms) { SelectedActionEquipmentType = EquipmentType.VirtualDevice };
            // Each selection fills the next list, so they are made in this order: device, then the
            // one command a device offers, then its Power parameter. The text "120" is expected to
            // be converted when the action runs.
            row.SelectedActionEquipment = _gen;
            row.SelectedActionEquipmentCommand = row.ActionEquipmentCommands.Single();
            row.SelectedActionEquipmentCommand.FirstParameter = row.ActionEquipmentCommandParameters.Single(x => x.Name == "Power");
            row.SelectedActionEquipmentCommand.SecondParameter.Value = "120";
            wrapper.ActionRows.Add(row);
            // The offered property names follow the operand, so pointing it at the pump lists
            // SupplyPriority before it is pointed back at the generator.
            wrapper.ConditionRows.Single().ScenarioCondition.Operand = _pump;
            Assert.Contains("SupplyPriority", wrapper.ConditionRows.Single().ConditionEquipmentProperties);
            wrapper.ConditionRows.Single().ScenarioCondition.Operand = _gen;
            // The edited value "False" replaces the true the condition was built with. The
            // assertions below expect the main actions, not the alternative ones, to run.
            wrapper.ConditionRows.Single().ScenarioCondition.OperandPropertyValue = "False";

            var written = wrapper.GetPredicate();
            // GetPredicate updates and returns the same predicate instance, which now holds the
            // added row as a second action.
            Assert.Same(predicate, written);
            Assert.Equal(2, written.Actions.Count);
            Assert.Single(written.AltActions);
            // Both SetValue actions run: the pump goes from 20 to 30 and the generator from 100 to
            // 120.
            _bms.ExecuteActions(written);
            Assert.Equal(30, _pump.Power);
            Assert.Equal(120, _gen.Power);
        }

        [Fact]
        public void RowsOfferTheChoicesOfTheirEquipment()
        {
            var action = new ActionRow(_bms);
            // The default equipment type lists devices from every system, generator first, then
            // pump.
            Assert.Equal(new Device[] { _gen, _pump }, action.ActionEquipments);
            action.SelectedActionEquipmentType = EquipmentType.Connection;
            Assert.Equal(new object[] { _connection }, action.ActionEquipments);
            action.SelectedActionEquipment = _connection;
            // A connection offers four action commands, the same four that the SNMP tests list by
            // name.
            Assert.Equal(4, action.ActionEquipmentCommands.Count);
            action.SelectedActionEquipmentCommand = action.ActionEquipmentCommands.OfType<RunCommand>().Single();
            // The RunCommand's parameters are the connection's commands, here only the hand-added
            // Engine start.
            Assert.Equal(new[] { "Engine start" }, action.ActionEquipmentCommandParameters.Select(x => x.Name));
            action.SelectedActionEquipmentType = EquipmentType.BMS;
            // The BMS type offers no equipment for actions, although conditions can use it.
            Assert.Empty(action.ActionEquipments);

            var condition = new ConditionRow(_bms);
            var changed = new List<string>();
            condition.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Assigning a new condition raises PropertyChanged, which a bound editor needs in
            // order to refresh.
            condition.ScenarioCondition = new ScenarioCondition();
            Assert.Contains("ScenarioCondition", changed);
            condition.ScenarioCondition.Operand = _pump;
            Assert.Contains("SupplyPriority", condition.ConditionEquipmentProperties);
            condition.SelectedConditionEquipmentType = EquipmentType.Connection;
            condition.ScenarioCondition.Operand = _connection;
            Assert.Equal(new[] { "vfFrequency" }, condition.ConditionEquipmentProperties);
            condition.SelectedConditionEquipmentType = EquipmentType.BMS;
            // The BMS offers itself as the only condition equipment, under its default name.
            Assert.Equal("Current BMS", condition.ConditionEquipments.Single().Name);
            condition.ScenarioCondition.Operand = _bms;
            Assert.Equal(new[] { "Name" }, condition.ConditionEquipmentProperties);
        }

        [Fact]
        public void SystemPlotMakesSeriesAndExportsFiles()
        {
            var model = new SystemPlotModel();
            DateTime now = DateTime.Now;
            model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Active, 10, now));
            model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Total, 30, now));
            // UpdateModel is called after each pair of points, and each call adds that time's
            // values to the series.
            model.UpdateModel();
            model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Active, 20, now.AddSeconds(3)));
            model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Total, 30, now.AddSeconds(3)));
            model.UpdateModel();

            var series = model.PlotModel.Series.Cast<OxyPlot.Series.LineSeries>().ToList();
            // Series come out as Total, then Active. The Active series holds 10 and then 20.
            Assert.Equal(new[] { "Total", "Active" }, series.Select(x => x.Title));
            Assert.Equal(new[] { 10.0, 20.0 }, series[1].Points.Select(x => x.Y));
            // as the panel trims its oldest measurements
            model.MeasurementPoints.RemoveAll(x => x.MeasureDate == now);
            model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Active, 40, now.AddSeconds(6)));
            model.MeasurementPoints.Add(new MeasurementPoint(ElectricPower.Total, 30, now.AddSeconds(6)));
            model.UpdateModel();
            // The series list was taken before the update, so the same series objects are reused.
            // After the oldest pair is removed and 40 is added, the Active series holds 20 and 40.
            Assert.Equal(new[] { 20.0, 40.0 }, series[1].Points.Select(x => x.Y));

            // GetTempFileName creates both files empty, and the exports overwrite them.
            string svg = Path.GetTempFileName(), pdf = Path.GetTempFileName();
            model.ExportToSVG(svg);
            model.ExportToPDF(pdf);
            Assert.Contains("<svg", File.ReadAllText(svg));
            // The PDF is read as text only to check its header.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        }

        [Fact]
        public void ShippedDevicesFileReadsAndEachDeviceFindsItsSystem()
        {
            string file = Path.Combine(SnmpDeviceFixture.RepoRoot, "QualaDor.Windows", "UserControls", "VizualizationPanel", "Config", "Devices.xml");
            List<BuildingSystemView> views;
            // Prohibiting DTDs and setting no resolver keeps the reader from loading any DTD or
            // external resource while it reads the file.
            using (XmlReader reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                views = (List<BuildingSystemView>)new XmlSerializer(typeof(List<BuildingSystemView>)).Deserialize(reader);

            Assert.Equal(new[] { "Electric System Devices", "Load Devices" }, views.Select(x => x.Name));
            Assert.Equal(new[] { typeof(GenSet), typeof(PowerGrid) }, views[0].Devices.Select(x => x.GetType()));
            Assert.Equal(SupplyPriority.High, ((PowerConsumer)views[1].Devices.Last()).SupplyPriority);
            foreach (Device device in views.SelectMany(x => x.Devices))
                Assert.Single(typeof(BuildingManagementSystem).GetProperties(), x => x.PropertyType.IsSubclassOf(typeof(BuildingSystem)) && x.PropertyType.Name == device.BuildingSystemType);
        }
    }
}
