/*
 * Backs one row of cascading choices: an equipment type, then a device or connection of that type
 * from the BuildingManagementSystem, then a command for it, then that command's parameters. Each
 * selection setter refills the lists that depend on it, so changing the type rebuilds equipment,
 * commands and parameters, while changing the command rebuilds only parameters. The lists are
 * ObservableCollections cleared and refilled in place, so bound controls see each change. The
 * constructor selects the first equipment type, which fills the lists from the start.
 */
using System;
using System.Linq;
using BMS.Abstract;
using BMS.Enum;
using BMS.Systems;
using System.Collections.ObjectModel;
using System.ComponentModel;
using InterfaceLibrary.PropertyNotifications.Abstract;
using System.Collections.Generic;
using InterfaceLibrary.Objects;
using InterfaceLibrary.Scenarios;
using OxyPlot;
using BMS.Scenarios.Commands;
using InterfaceLibrary.Connections;

namespace UserControls.VizualizationPanel
{
    public class ActionRow : PropertyChangedClass
    {
        #region Properties
        /// <summary>
        /// Set only in the constructor and read when the equipment list is refilled.
        /// </summary>
        private BuildingManagementSystem _buildingManagementSystem;
        private BuildingManagementSystem BuildingManagementSystem { get { return _buildingManagementSystem; } }

        /// <summary>
        /// Builds a new list of every EquipmentType value on each read.
        /// </summary>
        public List<EquipmentType> ActionEquipmentTypes { get { return Enum.GetValues(typeof(EquipmentType)).Cast<EquipmentType>().ToList(); } }

        private ObservableCollection<INotifyPropertyChanged> _actionEquipments = new ObservableCollection<INotifyPropertyChanged>();
        public ObservableCollection<INotifyPropertyChanged> ActionEquipments
        {
            get { return _actionEquipments; }
            set { SetField(ref _actionEquipments, value, () => ActionEquipments); }
        }

        private ObservableCollection<IActionCommand> _actionEquipmentCommands = new ObservableCollection<IActionCommand>();
        public ObservableCollection<IActionCommand> ActionEquipmentCommands
        {
            get { return _actionEquipmentCommands; }
            set { SetField(ref _actionEquipmentCommands, value, () => ActionEquipmentCommands); }
        }

        private ObservableCollection<CommandParameter> _actionEquipmentCommandParameters = new ObservableCollection<CommandParameter>();
        public ObservableCollection<CommandParameter> ActionEquipmentCommandParameters
        {
            get { return _actionEquipmentCommandParameters; }
            set { SetField(ref _actionEquipmentCommandParameters, value, () => ActionEquipmentCommandParameters); }
        }

        private EquipmentType _selectedActionEquipmentType;
        public EquipmentType SelectedActionEquipmentType
        {
            get { return _selectedActionEquipmentType; }
            set
            {
                SetField(ref _selectedActionEquipmentType, value, () => SelectedActionEquipmentType);
                // Order matters: equipment is listed first, then commands, which read
                // SelectedActionEquipment, then parameters, which read
                // SelectedActionEquipmentCommand.
                UpdateActionEquipmentNames();
                UpdateActionEquipmentCommands();
                UpdateActionEquipmentCommandParameters();
            }
        }

        private INamedIdentifiedPropertyChangedObject _selectedActionEquipment;
        public INamedIdentifiedPropertyChangedObject SelectedActionEquipment
        {
            get { return _selectedActionEquipment; }
            set
            {
                SetField(ref _selectedActionEquipment, value, () => SelectedActionEquipment);
                UpdateActionEquipmentCommands();
                UpdateActionEquipmentCommandParameters();
            }
        }

        private IActionCommand _selectedActionEquipmentCommand;
        public IActionCommand SelectedActionEquipmentCommand
        {
            get { return _selectedActionEquipmentCommand; }
            set
            {
                SetField(ref _selectedActionEquipmentCommand, value, () => SelectedActionEquipmentCommand);
                UpdateActionEquipmentCommandParameters();
            }
        }
        #endregion

        #region Constructors
        public ActionRow(BuildingManagementSystem buildingManagementSystem)
        {
            _buildingManagementSystem = buildingManagementSystem;
            // Goes through the property rather than the field so the refresh chain runs; the
            // system is stored first because that chain reads it.
            SelectedActionEquipmentType = ActionEquipmentTypes.FirstOrDefault();
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Clears equipment and commands; types other than VirtualDevice and Connection leave the
        /// equipment list empty.
        /// </summary>
        private void UpdateActionEquipmentNames()
        {
            ActionEquipments.Clear();
            ActionEquipmentCommands.Clear();
            switch (SelectedActionEquipmentType)
            {
                case EquipmentType.VirtualDevice:
                    foreach (Device device in BuildingManagementSystem.GetDevices()) { ActionEquipments.Add(device); }
                    break;
                case EquipmentType.Connection:
                    foreach (IConnection connection in BuildingManagementSystem.Connections) { ActionEquipments.Add(connection); }
                    break;
            }
        }

        /// <summary>
        /// A selected VirtualDevice gets one SetValueCommand whose two parameters, Device property
        /// and Value, start unset; a Connection supplies its own commands; with nothing selected
        /// the list stays empty.
        /// </summary>
        private void UpdateActionEquipmentCommands()
        {
            ActionEquipmentCommands.Clear();
            switch (SelectedActionEquipmentType)
            {
                case EquipmentType.VirtualDevice:
                    if (SelectedActionEquipment != null)
                        ActionEquipmentCommands.Add(new SetValueCommand(SelectedActionEquipment, new CommandParameter("Device property", null), new CommandParameter("Value", null)));
                    break;

                case EquipmentType.Connection:
                    // The cast yields null when the selection is not an IConnection, and then no
                    // commands are added.
                    IConnection connection = SelectedActionEquipment as IConnection;
                    if (connection != null)
                        connection.GetActionCommands().ForEach(command => { this.ActionEquipmentCommands.Add(command); });
                    break;
            }
        }

        /// <summary>
        /// Filled from the selected command's GetSelectionList, or left empty when no command is
        /// selected.
        /// </summary>
        private void UpdateActionEquipmentCommandParameters()
        {
            ActionEquipmentCommandParameters.Clear();
            if (SelectedActionEquipmentCommand != null)
                SelectedActionEquipmentCommand.GetSelectionList().ForEach(parameter => { this.ActionEquipmentCommandParameters.Add(parameter); });
        }
        #endregion
    }
}
