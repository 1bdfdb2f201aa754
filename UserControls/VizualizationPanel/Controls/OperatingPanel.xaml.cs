/*
 * Shows a building management system as a canvas of device panels and keeps a list of scenario
 * wrappers in step with the system's scenario predicates. The system object is the control's
 * DataContext, and UC_DataContextChanged rebuilds both the canvas and the scenario list from it.
 * Dropping a Device onto the canvas adds a copy to the matching building system and places a panel
 * for it. Dropping an existing panel moves it. Panel positions are stored on the device as
 * percentages and bound to the canvas size, so panels keep their relative place when the canvas
 * resizes. Adding or removing scenario wrappers goes through
 * ScenarioPredicateWrappers_CollectionChanged, which mirrors each change into
 * BMS.ScenarioPredicates.
 */
namespace UserControls.VizualizationPanel.Controls
{
    using Logger.Logging;
    using BMS;
    using BMS.Abstract;
    using BMS.Systems;
    using CircularGauge;
    using InterfaceLibrary;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using InterfaceLibrary.Adapters;
    using System.Xml;
    using System.Xml.Serialization;
    using UserControls.VizualizationPanel.Windows;
    using InterfaceLibrary.Scenarios;
    using System.Collections.Specialized;

    public partial class OperatingPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SelectedDevice; DevicePanelControl_MouseLeftButtonDown sets it on
        /// select and clears it on deselect.
        /// </summary>
        private BMS.Abstract.Device _selectedDevice;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Casts the DataContext, so it is null whenever the DataContext is not a
        /// BuildingManagementSystem; setting it replaces the DataContext.
        /// </summary>
        public BMS.Systems.BuildingManagementSystem BMS
        {
            get { return this.DataContext as BuildingManagementSystem; }
            set { this.DataContext = value; }
        }

        public BMS.Abstract.Device SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                // Raises PropertyChanged on every set, even when the value is unchanged.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(ExpressionAdapter.GetPropertyName<Device>(() => SelectedDevice)));
            }
        }

        public ObservableCollection<ScenarioPredicateWrapper> ScenarioPredicateWrappers { get; set; }

        public OperatingPanel()
        {
            ScenarioPredicateWrappers = new ObservableCollection<ScenarioPredicateWrapper>();
            InitializeComponent();
            IsVisibleChanged += UC_IsVisibleChanged;
        }

        private void UC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is queued at ContextIdle priority, so it runs after pending higher-priority
            // dispatcher work; the control needs focus to receive the Delete key in UC_KeyDown.
            if ((bool)e.NewValue) Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() => { this.Focus(); }));
        }

        /// <summary>
        /// Handles two kinds of drop, picked by the runtime type of the data in the first format: a
        /// Device (a new device from outside) or a DevicePanelControl (a panel already on the
        /// canvas being moved).
        /// </summary>
        private void canDesktop_Drop(object sender, System.Windows.DragEventArgs e)
        {
            Canvas canvas = sender as Canvas;

            if (canvas != null)
            {
                String[] formats = e.Data.GetFormats();
                PercentageConverter pc = new PercentageConverter();
                if (formats.Length > 0)
                {
                    // Only the first format is looked at; its payload type decides which branch
                    // below runs.
                    Type dropType = e.Data.GetData(formats.First()).GetType();
                    var p = e.GetPosition(canvas);

                    if (typeof(Device).IsAssignableFrom(dropType))
                    {
                        Device device = (Device)e.Data.GetData(dropType);
                        // The dropped device is not added itself; a fresh instance of the same
                        // type is made with the parameterless constructor and filled from it.
                        Device newDevice = (Device)Activator.CreateInstance(dropType);
                        DevicePanelControl dpc = null;

                        PropertyInfo[] properties = device.GetType().GetProperties();
                        foreach (PropertyInfo pi in properties)
                        {
                            // Copies every writable property except ID, so the new device keeps
                            // whatever ID its constructor gave it rather than sharing the dropped
                            // one's.
                            if (pi.CanWrite && pi.Name != ExpressionAdapter.GetPropertyName<Guid>(() => device.ID))
                            {
                                var newDevicePI = newDevice.GetType().GetProperty(pi.Name);
                                object value = pi.GetValue(device);
                                newDevicePI.SetValue(newDevice, value);
                            }
                        }

                        dpc = new DevicePanelControl();

                        MenuItem dpcContextMenuItemDelete = new MenuItem();
                        dpcContextMenuItemDelete.Header = "Delete";
                        dpcContextMenuItemDelete.Click += DeleteDeviceMenuItem_Click;

                        dpc.ContextMenu = new ContextMenu();
                        dpc.ContextMenu.Items.Add(dpcContextMenuItemDelete);

                        // Picks the BMS property whose type derives from BuildingSystem and whose
                        // type name equals the device's BuildingSystemType string; if none
                        // matches, the device is not added and no panel appears.
                        PropertyInfo bsPropertyInfo = this.BMS.GetType().GetProperties().Where(x => x.PropertyType.IsSubclassOf(typeof(BuildingSystem)) && newDevice.BuildingSystemType == x.PropertyType.Name).FirstOrDefault();
                        if (bsPropertyInfo != null)
                        {
                            BuildingSystem bs = bsPropertyInfo.GetValue(this.BMS) as BuildingSystem;
                            bs.Devices.Add(newDevice);
                            // The same object is written back to the property after the device is
                            // added.
                            bsPropertyInfo.SetValue(this.BMS, bs);

                            // Removes this panel from the canvas when its device leaves the
                            // building system's Devices collection, matched by ID; only panels
                            // created by a drop get this hook.
                            bs.Devices.CollectionChanged += (s, args) =>
                            {
                                if (args.Action == NotifyCollectionChangedAction.Remove)
                                {
                                    if (args.OldItems != null)
                                    {
                                        foreach (Device d in args.OldItems)
                                        {
                                            if(d.ID == newDevice.ID)
                                            {
                                                canDesktop.Children.Remove(dpc);
                                            }
                                        }
                                    }
                                }
                            };

                            // The canvas size is passed as the converter value and the drop
                            // point's pixel offset, as a string, as the parameter; the result is
                            // kept on the device as XPercent or YPercent.
                            double newXPercent = (double)pc.ConvertBack(canvas.ActualWidth, typeof(double), p.X.ToString(), Thread.CurrentThread.CurrentCulture);
                            double newYPercent = (double)pc.ConvertBack(canvas.ActualHeight, typeof(double), p.Y.ToString(), Thread.CurrentThread.CurrentCulture);
                            newDevice.YPercent = newYPercent;
                            newDevice.XPercent = newXPercent;
                            dpc.DataContext = newDevice;

                            Binding widthBinding = new Binding();
                            widthBinding.Converter = new PercentageConverter();
                            // Left and Top are bound to the canvas ActualWidth and ActualHeight
                            // with the percentage, rounded to two places, as the converter
                            // parameter, so the panel moves in proportion when the canvas resizes.
                            widthBinding.ConverterParameter = Math.Round(newXPercent, 2);
                            widthBinding.Source = canvas;
                            widthBinding.Path = new PropertyPath("ActualWidth");
                            dpc.SetBinding(Canvas.LeftProperty, widthBinding);

                            Binding heightBinding = new Binding();
                            heightBinding.Converter = new PercentageConverter();
                            heightBinding.ConverterParameter = Math.Round(newYPercent, 2);
                            heightBinding.Source = canvas;
                            heightBinding.Path = new PropertyPath("ActualHeight");
                            dpc.SetBinding(Canvas.TopProperty, heightBinding);

                            dpc.MouseLeftButtonDown += DevicePanelControl_MouseLeftButtonDown;

                            // The panel is added only inside the building-system branch, after its
                            // DataContext, bindings and click handler are set.
                            canvas.Children.Add(dpc);
                        }
                    }

                    // Runs independently of the Device branch above; here the dropped data is the
                    // panel itself and only its position changes.
                    if (dropType == typeof(DevicePanelControl))
                    {
                        DevicePanelControl dpc = (DevicePanelControl)e.Data.GetData(dropType);

                        int gridStep = 20;

                        // Snaps the panel's current Top and Left down to the 20-pixel grid, e.g. a
                        // Left of 107 gives 100.
                        int gridVertical = (int)(Canvas.GetTop(dpc) / gridStep) * gridStep;
                        int gridHorizontal = (int)(Canvas.GetLeft(dpc) / gridStep) * gridStep;

                        // Multiplying by gridStep and then integer-dividing by it truncates the
                        // drop point to a whole pixel, e.g. 70.6 becomes 1412 / 20 = 70.
                        int placeVertical = (int)(p.Y * gridStep) / gridStep;
                        int placeHorizontal = (int)(p.X * gridStep) / gridStep;

                        int deltaDevicePlacement = 30;

                        // Moves the panel only if the snapped old position is far enough from the
                        // drop point on either axis. Example: Left 100, width 80, Top 60, height
                        // 40, drop at (150, 70): |100 - 150| - 20 = 30 and |60 - 70| - 10 = 0,
                        // neither above 30, so nothing moves; a drop at (220, 70) gives 100 and
                        // does move it.
                        if (Math.Abs(Math.Abs(gridHorizontal - p.X) - dpc.ActualWidth / 4) > deltaDevicePlacement ||
                            Math.Abs(Math.Abs(gridVertical - p.Y) - dpc.ActualHeight / 4) > deltaDevicePlacement)
                        {
                            // The old Left and Top bindings carry the previous percentages as
                            // fixed converter parameters, so they are cleared before new ones are
                            // set.
                            BindingOperations.ClearAllBindings(dpc);

                            // Centres the panel on the drop point; in the (220, 70) example the
                            // new pixel Left is 220 - 40 = 180 and Top is 70 - 20 = 50, then
                            // converted to percentages.
                            var newXPercent = (double)pc.ConvertBack(canvas.ActualWidth, typeof(double), (placeHorizontal - (int)dpc.ActualWidth / 2).ToString(), Thread.CurrentThread.CurrentCulture);
                            var newYPercent = (double)pc.ConvertBack(canvas.ActualHeight, typeof(double), (placeVertical - (int)dpc.ActualHeight / 2).ToString(), Thread.CurrentThread.CurrentCulture);

                            Binding widthBinding = new Binding();
                            widthBinding.Converter = new PercentageConverter();
                            widthBinding.ConverterParameter = Math.Round(newXPercent, 2);
                            widthBinding.Source = canvas;
                            widthBinding.Path = new PropertyPath("ActualWidth");
                            dpc.SetBinding(Canvas.LeftProperty, widthBinding);

                            (dpc.DataContext as Device).XPercent = newXPercent;

                            // As in the Device branch, the binding uses the percentage rounded to
                            // two places while the device stores the unrounded value.
                            Binding heightBinding = new Binding();
                            heightBinding.Converter = new PercentageConverter();
                            heightBinding.ConverterParameter = Math.Round(newYPercent, 2);
                            heightBinding.Source = canvas;
                            heightBinding.Path = new PropertyPath("ActualHeight");
                            dpc.SetBinding(Canvas.TopProperty, heightBinding);

                            (dpc.DataContext as Device).YPercent = newYPercent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles selection of the clicked panel: clicking a selected panel deselects it; clicking
        /// another selects it and deselects the rest, so at most one panel is selected through this
        /// path.
        /// </summary>
        private void DevicePanelControl_MouseLeftButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DevicePanelControl dpc = sender as DevicePanelControl;
            Device device = dpc.DataContext as Device;
            this.Focus();

            // Border thickness shows selection state: 3 for selected, 2 otherwise.
            if (dpc.IsSelected)
            {
                SelectedDevice = null;
                dpc.IsSelected = false;
                dpc.borDeviceBorder.BorderThickness = new Thickness(2);
            }

            else
            {
                // The children are copied to a list before the loop; the loop only changes
                // properties of the panels.
                foreach (DevicePanelControl dpcLoop in canDesktop.Children.OfType<DevicePanelControl>().ToList())
                {
                    if (!dpcLoop.Equals(dpc) & dpcLoop.IsSelected)
                    {
                        dpcLoop.IsSelected = false;
                        dpcLoop.borDeviceBorder.BorderThickness = new Thickness(2);
                    }
                }

                dpc.IsSelected = true;
                dpc.borDeviceBorder.BorderThickness = new Thickness(3);

                SelectedDevice = device;
            }
        }

        /// <summary>
        /// On Delete, removes the first selected panel's device from the system by ID and then
        /// removes the panel; nothing happens if no panel is selected.
        /// </summary>
        private void UC_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                DevicePanelControl dpc = canDesktop.Children.OfType<DevicePanelControl>().Where(x => x.IsSelected).FirstOrDefault();
                if (dpc != null)
                {
                    Device device = dpc.DataContext as Device;
                    this.BMS.DeleteDevice(device.ID);
                    canDesktop.Children.Remove(dpc);
                }
            }
        }

        private void btnNewScenario_Click(object sender, RoutedEventArgs e)
        {
            // The form edits a wrapper around a new, empty predicate; nothing reaches
            // ScenarioPredicateWrappers until Save is clicked.
            ScenarioEditForm sef = new ScenarioEditForm(new ScenarioPredicateWrapper(this.BMS, new ScenarioPredicate()));
            sef.Title = "New Scenario";

            sef.btnSaveScenario.Click += (s, args) =>
            {
                // Any wrapper with the same PredicateID is removed before the new one is added, so
                // saving replaces the entry; through the collection handler the system's predicate
                // is removed and the new one added.
                ScenarioPredicateWrapper item = this.ScenarioPredicateWrappers.Where(x => x.PredicateID == sef.ScenarioPredicateWrapper.PredicateID).FirstOrDefault();
                if (item != null)
                {
                    this.ScenarioPredicateWrappers.Remove(item);
                }

                // A blank or whitespace name becomes "Untitled scenario" before the wrapper is
                // stored.
                if (string.IsNullOrWhiteSpace(sef.ScenarioPredicateWrapper.Name)) sef.ScenarioPredicateWrapper.Name = "Untitled scenario";
                this.ScenarioPredicateWrappers.Add(sef.ScenarioPredicateWrapper);
                sef.Close();
            };

            sef.Show();
        }

        private void btnDeleteScenario_Click(object sender, RoutedEventArgs e)
        {
            if (dgrScenarioPredicates.SelectedItem != null)
            {
                ScenarioPredicateWrapper item = dgrScenarioPredicates.SelectedItem as ScenarioPredicateWrapper;
                this.ScenarioPredicateWrappers.Remove(item);
            }
        }

        private void btnEditScenario_Click(object sender, RoutedEventArgs e)
        {
            if (dgrScenarioPredicates.SelectedItem != null)
            {
                ScenarioPredicateWrapper predicateWrapper = dgrScenarioPredicates.SelectedItem as ScenarioPredicateWrapper;
                // Looks for a form already open on the same PredicateID and brings it forward
                // instead of opening a second one.
                ScenarioEditForm openForm = Application.Current.Windows.OfType<ScenarioEditForm>().Where(x => x.ScenarioPredicateWrapper.PredicateID == predicateWrapper.PredicateID).FirstOrDefault();

                if (openForm != null)
                {
                    openForm.Activate();
                }
                else
                {
                    ScenarioEditForm sef = new ScenarioEditForm(predicateWrapper);
                    // The Save button is hidden and disabled here; changes are taken when the
                    // window closes.
                    sef.btnSaveScenario.Visibility = System.Windows.Visibility.Hidden;
                    sef.btnSaveScenario.IsEnabled = false;

                    // On close the wrapper is removed and added again, so the collection handler
                    // drops the old predicate from the system by ID and adds whatever GetPredicate
                    // returns now.
                    sef.Closed += (s, args) =>
                    {
                        ScenarioPredicateWrapper item = this.ScenarioPredicateWrappers.Where(x => x.PredicateID == sef.ScenarioPredicateWrapper.PredicateID).FirstOrDefault();
                        if (item != null)
                        {
                            this.ScenarioPredicateWrappers.Remove(item);
                        }

                        this.ScenarioPredicateWrappers.Add(sef.ScenarioPredicateWrapper);
                    };
                    sef.Title = string.Format("Edit scenario {0}", predicateWrapper.Name);
                    sef.Show();
                }
            }
        }

        /// <summary>
        /// Mirrors wrapper changes into BMS.ScenarioPredicates: added wrappers contribute their
        /// predicate when GetPredicate returns non-null, and removed wrappers take out the system
        /// predicate with the same ID.
        /// </summary>
        private void ScenarioPredicateWrappers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ScenarioPredicateWrapper item in e.NewItems)
                {
                    var wrapperPredicate = item.GetPredicate();
                    if (wrapperPredicate != null) this.BMS.ScenarioPredicates.Add(wrapperPredicate);
                }
            }
            
            // A Reset, as raised by Clear, carries no OldItems, so clearing the collection leaves
            // the system's predicates untouched.
            if (e.OldItems != null)
            {
                foreach (ScenarioPredicateWrapper item in e.OldItems)
                {
                    ScenarioPredicate wrapperPredicate = this.BMS.ScenarioPredicates.Where(x => x.ID == item.PredicateID).FirstOrDefault();
                    if (wrapperPredicate != null) this.BMS.ScenarioPredicates.Remove(wrapperPredicate);
                }
            }
        }

        private void UC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A replaced BMS takes its devices and scenarios along; the handler is attached again
            // below, once.
            ScenarioPredicateWrappers.CollectionChanged -= ScenarioPredicateWrappers_CollectionChanged;
            ScenarioPredicateWrappers.Clear();
            canDesktop.Children.Clear();
            if (this.BMS != null)
            {
                // Filled only from the config file; the canvas is then built from the system's own
                // devices.
                List<BuildingSystemView> bsViewList = new List<BuildingSystemView>();

                // Resolves to the directory three levels above the working directory. For example,
                // a working directory of R\P\bin\Debug gives R; with fewer levels the file is not
                // found and the catch below logs it.
                string userDirectory = Directory.GetParent(Directory.GetCurrentDirectory())?.Parent?.Parent?.FullName ?? string.Empty;
                // Path of the config file, relative to the directory resolved above.
                string configFileName = Path.Combine(userDirectory, @"UserControls\VizualizationPanel\Config\Devices.xml");

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<BuildingSystemView>));
                try
                {
                    // The handler is still detached at this point, so wrappers built from the
                    // system's existing predicates are not added to BMS.ScenarioPredicates a
                    // second time.
                    foreach(ScenarioPredicate sp in this.BMS.ScenarioPredicates)
                    {
                        ScenarioPredicateWrappers.Add(new ScenarioPredicateWrapper(this.BMS, sp));
                    }

                    ScenarioPredicateWrappers.CollectionChanged += ScenarioPredicateWrappers_CollectionChanged;

                    using (FileStream fs = new FileStream(configFileName, FileMode.Open))
                    using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        bsViewList = (List<BuildingSystemView>)xmlSerializer.Deserialize(reader);
                    }

                    // Device panels are drawn only after the config file reads and deserializes to
                    // a non-null list; the panels themselves come from BMS.GetDevices().
                    if (bsViewList != null)
                    {
                        foreach (BMS.Abstract.Device item in this.BMS.GetDevices())
                        {
                            DevicePanelControl dpc = new DevicePanelControl();
                            dpc.DataContext = item;

                            MenuItem dpcContextMenuItemDelete = new MenuItem();
                            dpcContextMenuItemDelete.Header = "Delete";
                            dpcContextMenuItemDelete.Click += DeleteDeviceMenuItem_Click;

                            dpc.ContextMenu = new ContextMenu();
                            dpc.ContextMenu.Items.Add(dpcContextMenuItemDelete);

                            // Uses the device's stored XPercent and YPercent as they are, so saved
                            // positions are restored relative to the current canvas size.
                            Binding widthBinding = new Binding();
                            widthBinding.Converter = new PercentageConverter();
                            widthBinding.ConverterParameter = item.XPercent;
                            widthBinding.Source = canDesktop;
                            widthBinding.Path = new PropertyPath("ActualWidth");
                            dpc.SetBinding(Canvas.LeftProperty, widthBinding);

                            Binding heightBinding = new Binding();
                            heightBinding.Converter = new PercentageConverter();
                            heightBinding.ConverterParameter = item.YPercent;
                            heightBinding.Source = canDesktop;
                            heightBinding.Path = new PropertyPath("ActualHeight");
                            dpc.SetBinding(Canvas.TopProperty, heightBinding);

                            dpc.MouseLeftButtonDown += DevicePanelControl_MouseLeftButtonDown;

                            canDesktop.Children.Add(dpc);
                        }
                    }
                }
                catch
                {
                    // Any failure in the try block lands here, including a missing file or a
                    // failing deserialize, so no panels are drawn when the config cannot be read.
                    Log.Write(LogLevel.ERROR, string.Format("Cannot read config file: {0}. Try to remove the file and program will re-create it.", configFileName));
                }
            }
        }

        /// <summary>
        /// Finds the panel through the context menu's PlacementTarget, since the menu item's Parent
        /// is the ContextMenu attached to that panel; a failure at any step is logged rather than
        /// thrown.
        /// </summary>
        private void DeleteDeviceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem miDelete = sender as MenuItem;
                DevicePanelControl dpc = (((miDelete.Parent as ContextMenu).PlacementTarget) as DevicePanelControl);

                if (dpc != null)
                {
                    Device device = dpc.DataContext as Device;
                    // Deletes the device from the system by ID first, then removes the panel from
                    // the canvas.
                    this.BMS.DeleteDevice(device.ID);
                    canDesktop.Children.Remove(dpc);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.ERROR, string.Format("Cannot delete device: {0}", ex.Message));
            }
        }
    }
}
