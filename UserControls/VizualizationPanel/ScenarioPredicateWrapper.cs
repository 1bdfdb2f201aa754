/*
 * Adapts a ScenarioPredicate for editing by splitting its conditions, actions and alternative
 * actions into observable row collections tied to the building management system. The constructor
 * reads the predicate once and classes each condition and action by whether it targets a
 * connection or a device. GetPredicate writes the rows back into that same predicate instance.
 * Edits made to rows reach the predicate only when GetPredicate is called.
 */
using BMS;
using BMS.Abstract;
using BMS.Enum;
using BMS.Systems;
using InterfaceLibrary.Connections;
using InterfaceLibrary.Equipments;
using InterfaceLibrary.Objects;
using InterfaceLibrary.PropertyNotifications.Abstract;
using InterfaceLibrary.Scenarios;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using BMS.Devices;

namespace UserControls.VizualizationPanel
{
    public class ScenarioPredicateWrapper : PropertyChangedClass
    {
        private ScenarioPredicate _scenarioPredicate;
        /// <summary>
        /// Handed to every row this wrapper creates, and used to map an action's connection onto
        /// the system's own connection instance with the same ID.
        /// </summary>
        private BuildingManagementSystem _bms;

        private ObservableCollection<ConditionRow> _conditionRows;
        private ObservableCollection<ActionRow> _actionRows;
        private ObservableCollection<ActionRow> _altActionRows;


        #region Properties

        public string Name
        {
            get { return _scenarioPredicate.Name; }
            set { _scenarioPredicate.Name = value; }
        }

        public BuildingManagementSystem BuildingManagementSystem
        { get { return _bms; } }

        public System.Guid PredicateID
        { get { return _scenarioPredicate.ID; } }

        public ObservableCollection<ConditionRow> ConditionRows
        {
            get { return _conditionRows; }
            set { SetField(ref _conditionRows, value, () => ConditionRows); }
        }

        public ObservableCollection<ActionRow> ActionRows
        {
            get { return _actionRows; }
            set { SetField(ref _actionRows, value, () => ActionRows); }
        }

        public ObservableCollection<ActionRow> AltActionRows
        {
            get { return _altActionRows; }
            set { SetField(ref _altActionRows, value, () => AltActionRows); }
        }

        #endregion


        #region Constructors

        public ScenarioPredicateWrapper(BuildingManagementSystem bms, ScenarioPredicate predicate)
        {
            this._conditionRows = new ObservableCollection<ConditionRow>();
            this._actionRows = new ObservableCollection<ActionRow>();
            this._altActionRows = new ObservableCollection<ActionRow>();

            this._bms = bms;
            this._scenarioPredicate = predicate;

            // A null predicate yields empty row lists, but GetPredicate then dereferences it and
            // throws.
            if(predicate != null)
            {
                predicate.Conditions.ToList().ForEach(cond =>
                {
                    ConditionRow row = new ConditionRow(bms);
                    row.ScenarioCondition = cond;

                    // Connection is tested before Device, so an operand that is both is classed as
                    // a connection; an operand that is neither keeps the row's default equipment
                    // type.
                    IConnection connection = cond.Operand as IConnection;
                    if(connection != null)
                    {
                        row.SelectedConditionEquipmentType = EquipmentType.Connection;
                    }
                    else
                    {
                        Device device = cond.Operand as Device;
                        if(device != null)
                        {
                            row.SelectedConditionEquipmentType = EquipmentType.VirtualDevice;
                        }
                    }

                    this.ConditionRows.Add(row);
                });

                // Actions keep predicate order. InitActionRow returns null only for a null
                // command, so null commands get no row and are gone after GetPredicate.
                predicate.Actions.ForEach(act =>
                {
                    ActionRow actionRow = InitActionRow(bms, act);
                    if(actionRow != null) this.ActionRows.Add(actionRow);
                });

                predicate.AltActions.ForEach(altAct =>
                {
                    ActionRow actionRow = InitActionRow(bms, altAct);
                    if(actionRow != null) this.AltActionRows.Add(actionRow);
                });
            }
        }

        private ActionRow InitActionRow(BuildingManagementSystem bms, IActionCommand act)
        {
            if(act != null)
            {
                ActionRow row = new ActionRow(bms);

                // Reflection reads every public property of the command and takes the first whose
                // current value is an IDevice.
                PropertyInfo equip = act.GetType().GetProperties()
                                    .Where(x => x.GetValue(act) is IDevice).FirstOrDefault();
                if(equip != null)
                {
                    // The as-cast gives null for an IDevice that is not a Device, leaving the row
                    // with the command but no equipment.
                    Device device = equip.GetValue(act) as Device;
                    row.SelectedActionEquipmentType = EquipmentType.VirtualDevice;
                    row.SelectedActionEquipment = device;
                    row.SelectedActionEquipmentCommand = act;
                }
                else
                {
                    // With no device value, this picks the first property whose declared type
                    // implements IConnection. It is judged by type rather than value, so a
                    // property holding null still matches and is skipped below.
                    PropertyInfo conn = act.GetType().GetProperties()
                                    .Where(x => x.PropertyType.GetInterfaces().Where(iface => iface == typeof(IConnection)).Count() > 0).FirstOrDefault();
                    if(conn != null)
                    {
                        IConnection connection = conn.GetValue(act) as IConnection;
                        if(connection != null)
                        {
                            // The command's connection is swapped for the instance in
                            // bms.Connections with the same ID, so the row refers to the system's
                            // object. With no match, equipment type and equipment stay unset, but
                            // the command is still kept.
                            IConnection foundConn = bms.Connections.Where(x => x.ID == connection.ID).FirstOrDefault();
                            if(foundConn != null)
                            {
                                row.SelectedActionEquipmentType = EquipmentType.Connection;
                                row.SelectedActionEquipment = foundConn;
                            }

                            row.SelectedActionEquipmentCommand = act;
                        }
                    }
                }

                // A command with neither a device nor a matching connection property still yields
                // a row, holding no equipment and no command, so GetPredicate writes a null action
                // for it.
                return row;
            }

            return null;
        }

        #endregion


        public ScenarioPredicate GetPredicate()
        {
            // This is the same object the wrapper was built with, not a copy, so anyone holding
            // that predicate sees the rewrite.
            ScenarioPredicate predicate = _scenarioPredicate;

            predicate.Conditions.Clear();

            predicate.Actions.Clear();

            predicate.AltActions.Clear();

            // Conditions are refilled in row order into the existing collection, while both action
            // lists below are replaced by new lists.
            this.ConditionRows.ToList().ForEach(cond => predicate.Conditions.Add(cond.ScenarioCondition));

            // Each row contributes its SelectedActionEquipmentCommand, so a row whose command was
            // never chosen puts null into the list.
            predicate.Actions = this.ActionRows.Select(x => x.SelectedActionEquipmentCommand).ToList();

            predicate.AltActions = this.AltActionRows.Select(x => x.SelectedActionEquipmentCommand).ToList();

            return predicate;
        }
    }
}
