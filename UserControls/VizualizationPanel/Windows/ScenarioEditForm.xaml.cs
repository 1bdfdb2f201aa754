/*
 * A window for editing the condition, action and alternative action rows held by a
 * ScenarioPredicateWrapper. The constructor stores the wrapper and makes the window its own
 * DataContext, so the XAML bindings resolve through the ScenarioPredicateWrapper property. Once
 * the window has loaded, both action grids are walked row by row. Each row's equipment, command,
 * parameter and value controls are set from the matching entry in ActionRows or AltActionRows. The
 * button handlers add rows to, or remove rows from, the wrapper's collections directly, and the
 * two visual-tree helpers find controls inside generated rows and cells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using InterfaceLibrary.Scenarios;
using System.Runtime.CompilerServices;
using InterfaceLibrary.Adapters;

using ActionRow = UserControls.VizualizationPanel.ActionRow;
using ConditionRow = UserControls.VizualizationPanel.ConditionRow;
using UserControls.SystemPanel;


namespace UserControls.VizualizationPanel.Windows
{
    /// <summary>
    /// Interaction logic for ScenarioEditForm.xaml
    /// </summary>
    public partial class ScenarioEditForm : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ScenarioPredicateWrapper; it is replaced only through the property
        /// setter, so every change raises PropertyChanged.
        /// </summary>
        private ScenarioPredicateWrapper _scenarioPredicateWrapper;


        public ScenarioPredicateWrapper ScenarioPredicateWrapper
        {
            get => this._scenarioPredicateWrapper;
            // Raises PropertyChanged with the name that ExpressionAdapter.GetPropertyName takes
            // from the lambda, so bindings to this property refresh when a new wrapper is
            // assigned.
            set { this._scenarioPredicateWrapper = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ExpressionAdapter.GetPropertyName(() => this.ScenarioPredicateWrapper))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The wrapper is assigned and DataContext set before InitializeComponent, so bindings
        /// created from the XAML already find the wrapper. Loaded is hooked here, so the grid
        /// restore runs after the visual tree exists.
        /// </summary>
        public ScenarioEditForm(ScenarioPredicateWrapper scenarioPredicateWrapper)
        {
            this.ScenarioPredicateWrapper = scenarioPredicateWrapper;
            this.DataContext = this;
            Loaded += ScenarioEditForm_Loaded;
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the window's visual tree is built, when row containers and their templated
        /// controls can be looked up. Actions are processed before alternative actions.
        /// </summary>
        void ScenarioEditForm_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateGridBindings(dgrActions, true);
            UpdateGridBindings(dgrAltActions, false);
        }

        /// <summary>
        /// Grid item i is assumed to match entry i of ActionRows (IsActions true) or AltActionRows
        /// (false). For each row the code gets the row container and its cells presenter, reads the
        /// selected command's name, first parameter name and second parameter value, then sets the
        /// controls in columns 1 to 4 from those values.
        /// </summary>
        void UpdateGridBindings(DataGrid dataGrid, bool IsActions)
        {
            for (int i = 0; i < dataGrid.Items.Count; i++)
            {
                DataGridRow dataGridRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(dataGridRow);

                // These start empty, so any value the lookup below fails to reach stays empty and
                // later matches nothing by name.
                string comParameter = string.Empty, comName = string.Empty;
                string value = string.Empty;
                // Any exception stops the reads at that point, and the values already read are
                // kept. For example, if FirstParameter is null, comName is set but comParameter
                // and value stay empty.
                try
                {
                    if (IsActions == true)
                    {
                        comName = ScenarioPredicateWrapper.ActionRows[i].SelectedActionEquipmentCommand.Name;
                        comParameter = ScenarioPredicateWrapper.ActionRows[i].SelectedActionEquipmentCommand.FirstParameter.Name;
                        value = Convert.ToString(ScenarioPredicateWrapper.ActionRows[i].SelectedActionEquipmentCommand.SecondParameter.Value);
                    }
                    else
                    {
                        comName = ScenarioPredicateWrapper.AltActionRows[i].SelectedActionEquipmentCommand.Name;
                        comParameter = ScenarioPredicateWrapper.AltActionRows[i].SelectedActionEquipmentCommand.FirstParameter.Name;
                        value = Convert.ToString(ScenarioPredicateWrapper.AltActionRows[i].SelectedActionEquipmentCommand.SecondParameter.Value);
                    }
                }
                catch { }
                
                // Columns are addressed by index; column 0 and any column past 4 are left
                // untouched.
                for (int j = 0; j < dataGrid.Columns.Count; j++)
                {
                    DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(j);

                    switch (j)
                    {

                        // The selected index is the position of SelectedActionEquipment in
                        // ActionEquipments, found by reference.
                        case 1: //ActionEquipmentName

                            var cbActionEquipmentName = this.FindVisualChild<ComboBox>(cell, "cbActionEquipmentName");
                            if (IsActions == true)
                                cbActionEquipmentName.SelectedIndex = ScenarioPredicateWrapper.ActionRows[i].ActionEquipments.IndexOf(ScenarioPredicateWrapper.ActionRows[i].SelectedActionEquipment);
                            else
                                cbActionEquipmentName.SelectedIndex = ScenarioPredicateWrapper.AltActionRows[i].ActionEquipments.IndexOf(ScenarioPredicateWrapper.AltActionRows[i].SelectedActionEquipment);
                            break;

                        // The command is matched by name, not by reference. If the list holds
                        // commands A, B and C and the selected command is named B, the index is 1.
                        case 2: //ActionEquipmentCommands
                            var cbActionCommand = this.FindVisualChild<ComboBox>(cell, "cbActionCommand");
                            // Stays -1, meaning no selection, when the row has no selected
                            // command.
                            int comIndex = -1;

                            if (IsActions == true)
                            {
                                if (ScenarioPredicateWrapper.ActionRows[i].SelectedActionEquipmentCommand != null)
                                {
                                    // When no command has that name, FirstOrDefault gives null and
                                    // IndexOf then searches for null.
                                    var com = ScenarioPredicateWrapper.ActionRows[i].ActionEquipmentCommands.Where(x => x.Name == comName).FirstOrDefault();
                                    comIndex = ScenarioPredicateWrapper.ActionRows[i].ActionEquipmentCommands.IndexOf(com);
                                }
                            }
                            else
                            {
                                if (ScenarioPredicateWrapper.AltActionRows[i].SelectedActionEquipmentCommand != null)
                                {
                                    var com = ScenarioPredicateWrapper.AltActionRows[i].ActionEquipmentCommands.Where(x => x.Name == comName).FirstOrDefault();
                                    comIndex = ScenarioPredicateWrapper.AltActionRows[i].ActionEquipmentCommands.IndexOf(com);
                                }
                            }

                            cbActionCommand.SelectedIndex = comIndex;
                            break;

                        case 3: //ActionEquipmentCommandParameters
                            // The index set here is written back through the SelectedItem binding
                            // as the command's FirstParameter.
                            var cbActionEquipmentCommandParameter = this.FindVisualChild<ComboBox>(cell, "cbActionEquipmentCommandParameter");
                            // Reused from the command case and reset, so a row without a selected
                            // command clears the parameter selection.
                            comIndex = -1;

                            if (IsActions == true)
                            {
                                if (ScenarioPredicateWrapper.ActionRows[i].SelectedActionEquipmentCommand != null)
                                {
                                    // The parameter is matched by the first parameter's name, in
                                    // the same way as the command above.
                                    var par = ScenarioPredicateWrapper.ActionRows[i].ActionEquipmentCommandParameters.Where(x => x.Name == comParameter).FirstOrDefault();
                                    comIndex = ScenarioPredicateWrapper.ActionRows[i].ActionEquipmentCommandParameters.IndexOf(par);
                                }
                            }
                            else
                            {
                                if (ScenarioPredicateWrapper.AltActionRows[i].SelectedActionEquipmentCommand != null)
                                {
                                    var par = ScenarioPredicateWrapper.AltActionRows[i].ActionEquipmentCommandParameters.Where(x => x.Name == comParameter).FirstOrDefault();
                                    comIndex = ScenarioPredicateWrapper.AltActionRows[i].ActionEquipmentCommandParameters.IndexOf(par);
                                }
                            }

                            cbActionEquipmentCommandParameter.SelectedIndex = comIndex;
                            break;

                        case 4: //CommandParameterValue
                            // The value comes from the try block above and is set even when the
                            // row has no selected command.
                            var tbActionCommandParameterValue = this.FindVisualChild<TextBox>(cell, "tbActionCommandParameterValue");
                            // The text is written back through the box's binding as
                            // SecondParameter.Value. Convert.ToString turns a null Value into an
                            // empty string.
                            tbActionCommandParameterValue.Text = value;
                            break;
                    }
                }
            }
        }

        //Find a Visual Child of a specific type
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Depth-first search that returns the first descendant of type T. Each child is tested
            // first, then that child's subtree is searched before the next sibling. The parent
            // itself is never tested, and null is returned when nothing matches.
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Pre-order depth-first search for the first descendant that is of type T and has the
        /// given Name. It returns null when no descendant matches, so callers that use the result
        /// directly need the named control to exist in the template.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject obj, string name)
        where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // The type test runs before Name is read. A child of type T with a different name
                // falls through, and its subtree is still searched.
                if (child != null && child is T && (child as FrameworkElement).Name.Equals(name))
                    return (T)child;

                T childOfChild = FindVisualChild<T>(child, name);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// The new condition row is built from the wrapper's BuildingManagementSystem and added to
        /// ConditionRows.
        /// </summary>
        private void btnNewCondition_Click(object sender, RoutedEventArgs e)
        {
            ConditionRow newConditionRow = new ConditionRow(this.ScenarioPredicateWrapper.BuildingManagementSystem);
            this.ScenarioPredicateWrapper.ConditionRows.Add(newConditionRow);
        }

        /// <summary>
        /// Nothing happens when no condition is selected; otherwise the selected row is removed
        /// from ConditionRows.
        /// </summary>
        private void btnDeleteCondition_Click(object sender, RoutedEventArgs e)
        {
            if (dgrConditions.SelectedItem != null)
            {
                ConditionRow selectedConditionRow = dgrConditions.SelectedItem as ConditionRow;
                this.ScenarioPredicateWrapper.ConditionRows.Remove(selectedConditionRow);
            }
        }

        /// <summary>
        /// Adds a new action row, built from the same BuildingManagementSystem, to ActionRows.
        /// </summary>
        private void btnNewAction_Click(object sender, RoutedEventArgs e)
        {
            ActionRow newActionRow = new ActionRow(this.ScenarioPredicateWrapper.BuildingManagementSystem);
            this.ScenarioPredicateWrapper.ActionRows.Add(newActionRow);
        }

        /// <summary>
        /// Removes the selected action row from ActionRows; with no selection nothing changes.
        /// </summary>
        private void btnDeleteAction_Click(object sender, RoutedEventArgs e)
        {
            if (dgrActions.SelectedItem != null)
            {
                ActionRow selectedActionRow = dgrActions.SelectedItem as ActionRow;
                this.ScenarioPredicateWrapper.ActionRows.Remove(selectedActionRow);
            }
        }

        /// <summary>
        /// Alternative actions use the same ActionRow type but are stored in AltActionRows.
        /// </summary>
        private void btnNewAltAction_Click(object sender, RoutedEventArgs e)
        {
            ActionRow newActionRow = new ActionRow(this.ScenarioPredicateWrapper.BuildingManagementSystem);
            this.ScenarioPredicateWrapper.AltActionRows.Add(newActionRow);
        }

        /// <summary>
        /// Removes the selected alternative action row from AltActionRows; with no selection
        /// nothing changes.
        /// </summary>
        private void btnDeleteAltAction_Click(object sender, RoutedEventArgs e)
        {
            if (dgrAltActions.SelectedItem != null)
            {
                ActionRow selectedAltActionRow = dgrAltActions.SelectedItem as ActionRow;
                this.ScenarioPredicateWrapper.AltActionRows.Remove(selectedAltActionRow);
            }
        }

        /// <summary>
        /// Only closes the window. Rows already added or removed by the handlers above remain
        /// changed in the wrapper's collections.
        /// </summary>
        private void btnCancelScenario_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
