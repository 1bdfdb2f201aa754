/*
 * Backs one row of a scenario condition editor. The user picks an equipment type, the row lists
 * the matching items from the building management system, and once the condition has an operand it
 * lists that operand's property names. Changing the selected type refills both lists. A handler on
 * the current ScenarioCondition refills the property names whenever its Operand changes. The
 * update methods clear and refill the existing collections rather than replacing them, so the
 * collection instances a view is bound to stay the same.
 */
using BMS.Abstract;
using BMS.Enum;
using BMS.Systems;
using InterfaceLibrary.Adapters;
using InterfaceLibrary.Connections;
using InterfaceLibrary.Enum;
using InterfaceLibrary.Objects;
using InterfaceLibrary.PropertyNotifications.Abstract;
using InterfaceLibrary.Scenarios;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace UserControls.VizualizationPanel
{
    public class ConditionRow : PropertyChangedClass
    {
        private BuildingManagementSystem BuildingManagementSystem
        {
            get
            {
                return _buildingManagementSystem;
            }
        }
        public ObservableCollection<INamedObject> ConditionEquipments
        {
            get
            {
                return _conditionEquipments;
            }
            set
            {
                SetField(ref _conditionEquipments, value, () => ConditionEquipments);
            }
        }
        public ObservableCollection<string> ConditionEquipmentProperties
        {
            get
            {
                return _conditionEquipmentProperties;
            }
            set
            {
                SetField(ref _conditionEquipmentProperties, value, () => ConditionEquipmentProperties);
            }
        }
        /// <summary>
        /// A new list is built from the enum on every read, in the enum's value order. The
        /// constructor takes its first entry as the default type.
        /// </summary>
        public List<EquipmentType> ConditionEquipmentTypes
        {
            get
            {
                return Enum.GetValues(typeof(EquipmentType)).Cast<EquipmentType>().ToList();
            }
        }
        public List<BoolOperator> BoolOperators
        {
            get
            {
                return Enum.GetValues(typeof(BoolOperator)).Cast<BoolOperator>().ToList();
            }
        }
        public List<BoolCompareOperator> BoolCompareOperators
        {
            get
            {
                return Enum.GetValues(typeof(BoolCompareOperator)).Cast<BoolCompareOperator>().ToList();
            }
        }
        public EquipmentType SelectedConditionEquipmentType
        {
            get
            {
                return _selectedConditionEquipmentType;
            }
            set
            {
                SetField(ref _selectedConditionEquipmentType, value, () => SelectedConditionEquipmentType);
                // Both lists are refreshed even when the assigned type equals the current one.
                // Equipments come first, then property names, which also switch on the new type.
                UpdateConditionEquipments();
                UpdateConditionEquipmentProperties();
            }
        }
        private ObservableCollection<INamedObject> _conditionEquipments = new ObservableCollection<INamedObject>();
        private ObservableCollection<string> _conditionEquipmentProperties = new ObservableCollection<string>();
        /// <summary>
        /// Created here so the constructor can subscribe to it directly, without going through the
        /// setter.
        /// </summary>
        private ScenarioCondition _scenarioCondition = new ScenarioCondition();

        private BuildingManagementSystem _buildingManagementSystem;
        private EquipmentType _selectedConditionEquipmentType;

        public ScenarioCondition ScenarioCondition
        {
            get
            {
                return _scenarioCondition;
            }
            set
            {
                // Picking an operand on the newly assigned condition refreshes the names too.
                _scenarioCondition.PropertyChanged -= ScenarioCondition_PropertyChanged;
                value.PropertyChanged += ScenarioCondition_PropertyChanged;
                // The handler is moved before the field changes, so the old condition no longer
                // triggers refreshes. The property refresh runs after SetField so that it reads
                // the new Operand.
                SetField(ref _scenarioCondition, value, () => ScenarioCondition);
                UpdateConditionEquipmentProperties();
            }
        }

        public ConditionRow(BuildingManagementSystem buildingManagementSystem)
        {
            // This must be assigned before the type is selected on the next line, because that
            // setter queries the system for equipment.
            _buildingManagementSystem = buildingManagementSystem;
            SelectedConditionEquipmentType = ConditionEquipmentTypes.FirstOrDefault();
            // The initial condition comes from the field initializer, so the setter's subscription
            // never ran for it.
            ScenarioCondition.PropertyChanged += ScenarioCondition_PropertyChanged;
        }

        private void ScenarioCondition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Operand changes matter here; changes to any other condition property leave the
            // name list as it is.
            if (e.PropertyName == ExpressionAdapter.GetPropertyName(() => ScenarioCondition.Operand))
            {
                UpdateConditionEquipmentProperties();
            }
        }

        private void UpdateConditionEquipments()
        {
            // Because the list is cleared first, a type with no matching case or an empty source
            // leaves the list empty.
            ConditionEquipments.Clear();

            switch (SelectedConditionEquipmentType)
            {
                case EquipmentType.VirtualDevice:
                    foreach (var equipment in BuildingManagementSystem.GetDevices())
                    {
                        ConditionEquipments.Add(equipment);
                    }
                    break;
                case EquipmentType.Connection:
                    foreach (var equipment in BuildingManagementSystem.Connections)
                    {
                        ConditionEquipments.Add(equipment);
                    }
                    break;
                case EquipmentType.BMS:
                    // This renames the shared system object itself each time BMS is chosen, and
                    // that same instance becomes the single entry.
                    BuildingManagementSystem.Name = "Current BMS";
                    ConditionEquipments.Add(BuildingManagementSystem);
                    break;
                default:
                    break;
            }
        }

        private void UpdateConditionEquipmentProperties()
        {
            ConditionEquipmentProperties.Clear();

            // With no operand the list stays empty. The operand is read as it is, so a device
            // operand combined with the Connection type fails the cast and also yields no names.
            if (ScenarioCondition.Operand != null)
            {
                //using reflection to map properties of given equipment
                switch (SelectedConditionEquipmentType)
                {
                    case EquipmentType.VirtualDevice:
                        // Lists every public property name of the operand's runtime type, not of
                        // an interface it is declared through.
                        ScenarioCondition.Operand.GetType().GetProperties().ToList().ForEach(property => ConditionEquipmentProperties.Add(property.Name));
                        break;
                    case EquipmentType.Connection:
                        var connection = ScenarioCondition.Operand as IConnection;
                        if (connection != null)
                        {
                            connection.ConnectionProperties.ToList().ForEach(property => ConditionEquipmentProperties.Add(property.Name));
                        }
                        break;
                    case EquipmentType.BMS:
                        // These names come from the system's own list, so the operand only has to
                        // be non-null.
                        BuildingManagementSystem.OperandProperties.ForEach(prop => ConditionEquipmentProperties.Add(prop));
                        break;
                    default:
                        break;
                }
            }
        }

    }
}
