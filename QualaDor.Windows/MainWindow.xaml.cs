/*
 * Opens, creates, saves and closes a building management system document kept as a
 * binary-serialized file, and gives the UI commands to edit, delete, manage, start and stop
 * listening on its connections. Starting to listen collects the connection properties used by
 * scenario conditions into _propertiesToRefresh and its alarm properties into
 * _alarmsPropertiesToRefresh. It then logs the connection in, runs the scenario actions and starts
 * a periodic Timer. Each tick dispatches at most one property refresh and one alarm refresh, and
 * an alarm refresh is skipped while a property refresh is running. Volatile flags make the refresh
 * loops return early while a start or stop is changing the dictionaries. One shared cancellation
 * token, cancelled on close or exit, stops work that is still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BMS;
using BMS.Systems;
using BMS.Abstract;
using SNMP;
using QualaDor.Windows;
using System.ComponentModel;
using InterfaceLibrary.Connections;
using InterfaceLibrary.Objects;
using InterfaceLibrary.Scenarios;
using InterfaceLibrary.Collections;
using InterfaceLibrary.Adapters;
using Logger;
using Logger.Logging;
using System.Threading;
using UserControls.VizualizationPanel.Commands;
using System.Windows.Threading;
using UserControls.VizualizationPanel.Controls;
using System.Threading.Tasks;

namespace QualaDor.Windows
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
        #region Constructor

        /// <summary>
        /// The window is its own DataContext, so XAML bindings to BuildingManagementSystem,
        /// FileName and the command properties resolve against it. The docking area stays collapsed
        /// until a document is opened or created.
        /// </summary>
        public MainWindow()
        {
            this.DataContext = this;
            InitializeComponent();

            this.dockingManagerMain.Visibility = Visibility.Collapsed;

            this.Closed += MainWindow_Closed;
        }
        #endregion

        #region Fields
        /// <summary>
        /// _objPropertiesLock guards the test-and-set of the add/remove flags in the listening
        /// handlers and the read of _currentRefreshThreads in timer_Tick. _objAlarmsLock guards the
        /// read of _currentAlarmsRefreshThreads.
        /// </summary>
        public static readonly object _objPropertiesLock = new object();
        public static readonly object _objLock = new object();
        public static readonly object _objAlarmsLock = new object();

        /// <summary>
        /// Reset to false whenever a refresh loop bails out early or a stopped connection's entries
        /// are removed from the refresh dictionaries.
        /// </summary>
        private static volatile bool _refreshCalledFlag = false;

        // Used to avoid multiple remove calls
        private static volatile bool _removePropertiesToRefreshFlag = false;

        // Used to avoid multiple add calls
        private static volatile bool _addPropertiesToRefreshFlag = false;

        // Used so the timer callback does not start work if refresh properties task is still executing
        private static volatile bool _propertyRefreshFlag = false;

        /// <summary>
        /// Counts refreshes that have been dispatched but have not finished yet. Each counter is
        /// incremented before dispatch and decremented in the continuation, and it is compared
        /// against _maxRefreshThreads, so with a limit of 1 at most one refresh of each kind is in
        /// flight.
        /// </summary>
        private static int _currentRefreshThreads = 0;
        private static int _currentAlarmsRefreshThreads = 0;

        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Timer period in milliseconds: the first tick comes 500 ms after listening starts, then
        /// one every 1000 ms.
        /// </summary>
        private const int _refreshPeriod = 1000;
        private const int _maxRefreshThreads = 1;
        private BuildingManagementSystem _buildingManagementSystem;
		/// <summary>
		/// The setter raises PropertyChanged with the name taken from the lambda by
		/// ExpressionAdapter, so bound controls update when a document is loaded or when it is set
		/// to null on close.
		/// </summary>
		public BuildingManagementSystem BuildingManagementSystem
		{
			get { return _buildingManagementSystem; }
			set
			{
				_buildingManagementSystem = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ExpressionAdapter.GetPropertyName<BuildingManagementSystem>(() => BuildingManagementSystem)));
			}
		}
        private string _fileName;
        /// <summary>
        /// Full path used by Save. FileName holds only the short name shown to the user, and
        /// creating a new file sets this path but not FileName.
        /// </summary>
        string CurrentFilePath
        {
            get; set;
        }
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ExpressionAdapter.GetPropertyName<string>(() => FileName)));
            }
        }

        /// <summary>
        /// A single source lives for the whole window. Once it is cancelled it is never replaced,
        /// so later StartNew calls and Dispatcher.Invoke calls that take its token are cancelled
        /// rather than run.
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// A System.Threading.Timer, whose callbacks run on thread-pool threads; that is why
        /// timer_Tick goes back to the UI through the Dispatcher.
        /// </summary>
        private Timer _timer;
        private Task refreshPropertiesTask = null;

        private ICommand _editConnectionCommand;
        /// <summary>
        /// Commands are created lazily on first binding. Their parameter is a connection ID passed
        /// as object and cast to Guid in each handler.
        /// </summary>
        public ICommand EditConnectionCommand
        {
            get
            {
                if (_editConnectionCommand == null)
                    _editConnectionCommand = new RelayCommand(EditConnectionHandler);
                return _editConnectionCommand;
            }
        }

        private ICommand _deleteConnectionCommand;
        public ICommand DeleteConnectionCommand
        {
            get
            {
                if (_deleteConnectionCommand == null)
                    _deleteConnectionCommand = new RelayCommand(DeleteConnectionHandler);
                return _deleteConnectionCommand;
            }
        }

        private ICommand _manageConnectionCommand;
        public ICommand ManageConnectionCommand
        {
            get
            {
                if (_manageConnectionCommand == null)
                    _manageConnectionCommand = new RelayCommand(ManageConnectionHandler);
                return _manageConnectionCommand;
            }
        }

        private ICommand _startListeningCommand;
        public ICommand StartListeningCommand
        {
            get
            {
                if (_startListeningCommand == null)
                    _startListeningCommand = new RelayCommand(StartListeningHandler);
                return _startListeningCommand;
            }
        }

        private ICommand _stopListeningCommand;
        public ICommand StopListeningCommand
        {
            get
            {
                if (_stopListeningCommand == null)
                    _stopListeningCommand = new RelayCommand(StopListeningHandler);
                return _stopListeningCommand;
            }
        }

        /// <summary>
        /// Both dictionaries map a connection ID to the properties to poll for it. The refresh
        /// loops read them on background threads while the start and stop handlers change them, and
        /// the add/remove flags make the loops stop before a change.
        /// </summary>
        Dictionary<Guid, List<IConnectionProperty>> _propertiesToRefresh = new Dictionary<Guid, List<IConnectionProperty>>();
        Dictionary<Guid, List<IConnectionProperty>> _alarmsPropertiesToRefresh = new Dictionary<Guid, List<IConnectionProperty>>();
        #endregion

        #region Event handlers

        /// <summary>
        /// Exceptions from Cancel are swallowed, so Shutdown always runs.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                cancelTokenSource.Cancel();
            }
            catch
            {
            }

            Application.Current.Shutdown();
        }

        private void tbPowerFAS_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any input text that contains a non-digit is marked handled and so never reaches the
            // box: "42" is accepted, while "4a" is rejected as a whole.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        #region Serialization
        //Serialize a single object or a list and save it to a file
        private bool Serialize(object serializedObject, string filePath)
        {
            // Returns true only when both serialization and the file write succeed. An empty or
            // null path returns false without a message, and only SerializationException is caught
            // and reported.
            bool result = false;
            if (!String.IsNullOrEmpty(filePath))
            {
                // Serialize the object into memory first, so the file is rewritten only once
                // serialization has succeeded
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                try
                {
                    binaryFormatter.Serialize(stream, serializedObject);
                    File.WriteAllBytes(filePath, stream.ToArray());
                    result = true;
                }
                catch (SerializationException)
                {
                    MessageBox.Show("Failed to save file");
                }
                finally
                {
                    stream.Close();
                }
            }
            return result;
        }

        //Load a previously serialized object (or list of objects) from a file
        private object Deserialize(string filePath)
        {
            object result = null;
            // The binder decides which types the stored stream is resolved to when loading.
            BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new BuildingManagementSystemBinder() };
            // A missing file gives null without a message. A SerializationException also gives
            // null, after a message, and callers cast with as, so a stream holding another type
            // also ends up as null.
            if (!File.Exists(filePath))
                return null;
            Stream stream = new FileStream(filePath, FileMode.OpenOrCreate);
            try
            {
                result = binaryFormatter.Deserialize(stream);
            }
            catch (SerializationException)
            {
                MessageBox.Show("Failed to open file");
            }
            finally
            {
                stream.Close();
            }
            return result;
        }
        #endregion

        private void InitBuildingManagementSystem()
        {
            // The docking area is shown only when loading produced a system, so a failed open
            // leaves it hidden.
            if(this.BuildingManagementSystem != null)
            {
                this.dockingManagerMain.Visibility = Visibility.Visible;
            }
            
        }

        private void miOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Only one document may be open at a time; Close must clear BuildingManagementSystem
            // first.
            if(BuildingManagementSystem != null)
            {
                MessageBox.Show("Another file is already opened. Close it before opening a new one.");
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.DefaultExt = ".bin";
            dialog.Filter = "BMS Files (*.bin)|*.bin";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // SafeFileName is the bare name shown to the user, while FileName from the dialog
                // is the full path used for later saves.
                FileName = dialog.SafeFileName;
                CurrentFilePath = dialog.FileName;
                BuildingManagementSystem = Deserialize(CurrentFilePath) as BuildingManagementSystem;
                InitBuildingManagementSystem();
            }
        }

        private void miCreateFile_Click(object sender, RoutedEventArgs e)
        {
            if (BuildingManagementSystem != null)
            {
                MessageBox.Show("Another file is already opened. Close it before opening a new one.");
                return;
            }
            var dialog = new SaveFileDialog();
            dialog.DefaultExt = ".bin";
            dialog.Filter = "BMS Files (*.bin)|*.bin";
            dialog.CheckPathExists = true;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                CurrentFilePath = dialog.FileName;
                // The new empty system is written at once, so the file exists and a later Save
                // passes its File.Exists check.
                BuildingManagementSystem = new BuildingManagementSystem();
                Serialize(BuildingManagementSystem, CurrentFilePath);
                InitBuildingManagementSystem();
                this.dockingManagerMain.Visibility = Visibility.Visible;
            }
        }

        private void miSaveFile_Click(object sender, RoutedEventArgs e)
        {
            // Both the path and the system must be set. The non-short-circuit & still evaluates
            // both null checks and gives the same result as &&.
            if(!(CurrentFilePath is null) & !(BuildingManagementSystem is null))
            {
                // Save writes only over a file that is still present at the remembered path; if it
                // was moved or deleted, the user is told and nothing is written.
                if(File.Exists(CurrentFilePath))
                {
                    if (Serialize(BuildingManagementSystem, CurrentFilePath))
                        MessageBox.Show("File saved");
                    else
                        MessageBox.Show("Error while saving file");
                }
                else
                {
                    MessageBox.Show("Path to file does not exist");
                }
            }
        }

        private void miSaveAsFile_Click(object sender, RoutedEventArgs e)
        {
            if (BuildingManagementSystem != null)
            {
                var dialog = new SaveFileDialog();
                dialog.DefaultExt = ".bin";
                dialog.Filter = "BMS Files (*.bin)|*.bin";
                dialog.CheckPathExists = true;
                var result = dialog.ShowDialog();
                // CurrentFilePath is left unchanged here, so a later Save still writes to the path
                // the document was opened or created from.
                if (result.HasValue)
                {
                    string filePath = dialog.FileName;
                    bool saved = Serialize(BuildingManagementSystem, filePath);
                    if (saved)
                        MessageBox.Show("File saved");
                }
            }
        }

        private void miCloseFile_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the docking area also disables the pane menu items, which check its
            // visibility; clearing the system lets Open and Create run again.
            this.dockingManagerMain.Visibility = Visibility.Collapsed;
            this.BuildingManagementSystem = null;
        }

        private async void miExit_Click(object sender, RoutedEventArgs e)
        {
            // After cancelling, the handler waits 500 ms before shutting down, so tasks that check
            // the token can see the cancellation first.
            if(MessageBox.Show("Are you sure to exit?", "Exit", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    cancelTokenSource.Cancel();
                    await Task.Delay(500);
                }
                catch
                {
                }

                Application.Current.Shutdown();
            }
        }

        private void miToolbox_Click(object sender, RoutedEventArgs e)
        {
            // The pane menu items only reopen a pane while a document is loaded and the docking
            // area is visible.
            if (this.dockingManagerMain.IsVisible)
                this.laToolbox.Show();
        }

        private void miConnectionExplorer_Click(object sender, RoutedEventArgs e)
        {
            if (this.dockingManagerMain.IsVisible)
                this.laConnectionExplorer.Show();
        }

        private void miSubsystemExplorer_Click(object sender, RoutedEventArgs e)
        {
            if (this.dockingManagerMain.IsVisible)
                this.laSubSystemExplorer.Show();
        }

        private void miLogList_Click(object sender, RoutedEventArgs e)
        {
            if (this.dockingManagerMain.IsVisible)
                this.laLogList.Show();
        }

        private void miProperties_Click(object sender, RoutedEventArgs e)
        {
            if (this.dockingManagerMain.IsVisible)
                this.laProperties.Show();
        }

        private void miAlarmsList_Click(object sender, RoutedEventArgs e)
        {
            if (this.dockingManagerMain.IsVisible)
                this.laAlarmsList.Show();
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        private void btnNewConnection_Click(object sender, RoutedEventArgs e)
        {
            // A null connection makes the form one for a new connection. It is shown modeless, so
            // several can be open at once.
            var connectionEditForm = new ConnectionEditForm(null);
            connectionEditForm.Title = "New SNMP connection";
            connectionEditForm.Show();
        }

        private void EditConnectionHandler(object connectionId)
        {
            // The connection is looked up by ID. If an edit form for the same connection is
            // already open, it is brought forward instead of opening a second one.
            IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == (Guid)connectionId).FirstOrDefault();
            ConnectionEditForm connectioneditform = Application.Current.Windows.OfType<ConnectionEditForm>().Where(x => x.Connection.ID == connection.ID).FirstOrDefault();
            if (connectioneditform != null)
            {
                connectioneditform.Activate();
                return;
            }

            // Only SNMP connections get an edit form; other connection types are ignored.
            if(connection is SNMPConnection)
            {
                var connectionEditForm = new ConnectionEditForm(connection as SNMPConnection);
                connectionEditForm.Title = $"Edit connection of device {connection.Name}";
                connectionEditForm.Show();
            }
        }

        private void DeleteConnectionHandler(object connectionId)
        {
            // An unknown ID does nothing. After confirmation the connection is removed from the
            // system and both tree views are refreshed so it leaves the UI; the refresh
            // dictionaries are not touched here.
            IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == (Guid)connectionId).FirstOrDefault();
            if (connection != null)
                if (MessageBox.Show($"Do you want to delete {connection.Name}?", "Confirm Delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    BuildingManagementSystem.Connections.Remove(connection);
                    //Update stabla "Connections"
                    trviConnections.Items.Refresh();
                    trviAlarmConnections.Items.Refresh();
            }
        }

        private void ManageConnectionHandler(object connectionId)
        {
            try
            {
                // An existing manage form for the same connection is activated instead of opening
                // another. Only InvalidOperationException and ArgumentOutOfRangeException raised
                // in this block are logged; other exceptions pass on.
                ConnectionManageForm manageconnectionform = Application.Current.Windows.OfType<ConnectionManageForm>().Where(x => x.Connection.ID == (Guid)connectionId).FirstOrDefault();
                if (manageconnectionform != null)
                {
                    manageconnectionform.Activate();
                    return;
                }
                IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == (Guid)connectionId).FirstOrDefault();
                if (connection is SNMPConnection)
                {
                    manageconnectionform = new ConnectionManageForm(connection as SNMPConnection);
                    manageconnectionform.Title = $"Manage connection {connection.Name}";
                    manageconnectionform.Show();
                }
            }
            catch (InvalidOperationException e)
            {
                Log.Write(LogLevel.ERROR, e.Message);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Log.Write(LogLevel.ERROR, e.Message);
            }
        }

        private void StartListeningHandler(object connectionId)
        {
            // The async lambda runs on the UI thread, and Invoke returns as soon as it reaches its
            // first await, so the handler does not wait for the login. The real work runs in a
            // background task that returns true only after a successful login.
            Dispatcher.Invoke<Task>(async () =>
            {
                var startTask = Task.Factory.StartNew(() => {
                    // Test-and-set under the lock, so a second start that arrives while one is
                    // still in progress is dropped. The flag is also what makes running refresh
                    // loops return, and every return below clears it.
                    lock (_objPropertiesLock)
                    {
                        if (_addPropertiesToRefreshFlag)
                            return false; // ex: if we press start listening on many devices too quickly
                        _addPropertiesToRefreshFlag = true;
                    }
                    IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == (Guid)connectionId).FirstOrDefault();
                    if (connection is null)
                    {
                        _addPropertiesToRefreshFlag = false;
                        return false;
                    }
                    if (connection.IsListening)
                    {
                        _addPropertiesToRefreshFlag = false;
                        return false;
                    }
                    // Every scenario condition whose operand is this connection adds the property
                    // named by OperandPropertyName to the polled set. For example, a condition on
                    // connection A's "Temp" puts Temp into _propertiesToRefresh[A.ID].
                    foreach (var sp in BuildingManagementSystem.ScenarioPredicates)
                    {
                        foreach (var condition in sp.Conditions)
                        {
                            if (condition.Operand is IConnection)
                            {
                                var operandConnection = condition.Operand as IConnection;
                                if (operandConnection.ID == connection.ID && !operandConnection.IsListening)
                                {
                                    var property = connection.ConnectionProperties.Where(prop => prop.Name == condition.OperandPropertyName).FirstOrDefault();
                                    if (property != null)
                                    {
                                        AddPropertyToRefresh(property, connection, ref _propertiesToRefresh);
                                    }
                                }
                            }
                        }
                    }
                    // Alarm properties are those whose name contains
                    // SNMPConnection.trapAlarmsName; they are polled separately through
                    // _alarmsPropertiesToRefresh.
                    var alarmProperties = connection.ConnectionProperties.Where(x => x.Name.Contains(SNMPConnection.trapAlarmsName));
                    foreach (var alarmProperty in alarmProperties)
                        AddPropertyToRefresh(alarmProperty, connection, ref _alarmsPropertiesToRefresh);

                    cancelTokenSource.Token.ThrowIfCancellationRequested();
                    // The properties are registered before login, so they stay in the dictionaries
                    // even when login fails. The connection's IsListening is also set false here,
                    // and the refresh loops check it before each read.
                    if (connection.LogIn())
                    {
                        connection.IsListening = true;
                        Log.Write(LogLevel.DEBUG, $"Connection {connection.Name} started listening");

                        _addPropertiesToRefreshFlag = false;
                        return true;
                    }
                    else
                    {
                        connection.IsListening = false;
                        MessageBox.Show("Connection error!");
                        Log.Write(LogLevel.DEBUG, $"Log in for connection {connection.Name} failed");
                    }
                    _addPropertiesToRefreshFlag = false;
                    return false;
                }, cancelTokenSource.Token);

                // Runs only after a successful start. Actions of every scenario predicate are
                // executed, with cancellation checked between them. Then any existing timer is
                // replaced by a new one, so there is only one periodic tick source no matter how
                // many connections listen.
                await startTask.ContinueWith((t) =>
                {
                    if(t.Result)
                    {
                        foreach (var predicate in BuildingManagementSystem.ScenarioPredicates)
                        {
                            cancelTokenSource.Token.ThrowIfCancellationRequested();
                            BuildingManagementSystem.ExecuteActions(predicate);
                        }
                        _timer?.Dispose();
                        _timer = new Timer(new TimerCallback(timer_Tick), null, 500, _refreshPeriod);
                    }
                }, cancelTokenSource.Token);
            });
        }

        private async void StopListeningHandler(object connectionId)
        {
            // The background task only hands the body to the UI thread through Dispatcher.Invoke,
            // so all the changes below run on the UI thread, one after another, with the other UI
            // work.
            await Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // Same test-and-set as in start listening, using the remove flag, so
                    // overlapping stop requests are dropped and running refresh loops return
                    // early.
                    lock (_objPropertiesLock)
                    {
                        if (_removePropertiesToRefreshFlag)
                            return;
                        _removePropertiesToRefreshFlag = true;
                    }
                    IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == (Guid)connectionId).FirstOrDefault();
                    if (connection != null)
                    {
                        if (connection.IsListening)
                        {
                            // Entries are removed only when some scenario condition refers to this
                            // connection, and then from both dictionaries. Removing a key that is
                            // already gone has no effect, so repeated matches do no harm.
                            foreach (var sp in BuildingManagementSystem.ScenarioPredicates)
                            {
                                foreach (var condition in sp.Conditions)
                                {
                                    if (condition.Operand is IConnection)
                                    {
                                        var operandConnection = condition.Operand as IConnection;
                                        if (operandConnection.ID == connection.ID)
                                        {
                                            _propertiesToRefresh.Remove(connection.ID);
                                            _alarmsPropertiesToRefresh.Remove(connection.ID);
                                            _refreshCalledFlag = false;
                                        }
                                    }
                                }
                            }
                            if (_timer != null)
                            {
                                // The timer is stopped only when no connection has properties left
                                // to poll; otherwise it keeps serving the other connections.
                                if (_propertiesToRefresh.Count == 0)
                                {
                                    // Not waited for: a running tick waits for this (UI) thread
                                    _timer.Dispose();
                                }
                            }
                            connection.IsListening = false;

                            Log.Write(LogLevel.DEBUG, $"Connection {connection.Name} stopped listening");
                        }
                    }
                    _removePropertiesToRefreshFlag = false;
                    cancelTokenSource.Token.ThrowIfCancellationRequested();
                });
            }, cancelTokenSource.Token);
        }

        #region Async method
        /// <summary>
        /// Runs on a thread-pool thread once per period. The counter is read under the lock and
        /// compared to the limit; if a refresh is still running, this tick skips starting another.
        /// </summary>
        private void timer_Tick(object state)
        {
            int refreshThreads = _currentRefreshThreads;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_objPropertiesLock, ref lockTaken);
                refreshThreads = _currentRefreshThreads;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_objPropertiesLock);
            }
            if (refreshThreads < _maxRefreshThreads)
            {
                Interlocked.Increment(ref _currentRefreshThreads);
                try
                {
                    // At Background priority, the UI thread sets _propertyRefreshFlag and starts
                    // the property refresh on a background task. The continuation clears the flag
                    // and frees the slot once that work ends, whether it completed, failed or was
                    // cancelled. Exceptions from Invoke itself are swallowed.
                    this.Dispatcher.Invoke(async () =>
                    {
                        _propertyRefreshFlag = true;
                        refreshPropertiesTask = Task.Factory.StartNew(() => RefreshConnectionProperties(cancelTokenSource.Token));
                        await refreshPropertiesTask;
                        cancelTokenSource.Token.ThrowIfCancellationRequested();
                    }, DispatcherPriority.Background, cancelTokenSource.Token).ContinueWith((t) => { _propertyRefreshFlag = false; Interlocked.Decrement(ref _currentRefreshThreads); });
                }
                catch
                {

                }
            }

            // The alarm refresh has its own counter and lock, so it is limited on its own,
            // separately from the property refresh.
            int alarmRefreshThreads = _currentAlarmsRefreshThreads;
            bool lockTakenAlarms = false;
            try
            {
                Monitor.Enter(_objAlarmsLock, ref lockTakenAlarms);
                alarmRefreshThreads = _currentAlarmsRefreshThreads;
            }
            finally
            {
                if (lockTakenAlarms)
                    Monitor.Exit(_objAlarmsLock);
            }
            if (alarmRefreshThreads < _maxRefreshThreads)
            {
                Interlocked.Increment(ref _currentAlarmsRefreshThreads);
                try
                {
                    // At ApplicationIdle priority, the background task reads alarms only when no
                    // property refresh is running. The continuation always frees the alarm slot.
                    this.Dispatcher.Invoke(async () =>
                    {
                        await Task.Factory.StartNew(() => {
                            if (!_propertyRefreshFlag)
                                RefreshConnectionAlarms(cancelTokenSource.Token);
                        });
                        cancelTokenSource.Token.ThrowIfCancellationRequested();
                    }, DispatcherPriority.ApplicationIdle, cancelTokenSource.Token).ContinueWith((t) => { Interlocked.Decrement(ref _currentAlarmsRefreshThreads); });
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Starts one task per property of each listening connection and waits for all of them. For
        /// example, 3 properties on A and 2 on B give 5 RefreshValue calls running at the same
        /// time, and WaitAll returns when all 5 end or throws when the token is cancelled.
        /// </summary>
        private void RefreshConnectionProperties(CancellationToken token)
        {
            List<Task> setterTasks = new List<Task>();
            foreach (var item in _propertiesToRefresh)
            {
                // The connection is looked up again by ID, so entries of a deleted connection are
                // skipped rather than read.
                IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == item.Key).FirstOrDefault();
                foreach (var prop in item.Value)
                {
                    // If a start or stop is in progress, the loop returns at once without waiting
                    // for tasks already started; the next tick covers the rest.
                    if (_addPropertiesToRefreshFlag || _removePropertiesToRefreshFlag)
                    {
                        _refreshCalledFlag = false;
                        return;
                    }
                    token.ThrowIfCancellationRequested();
                    if (connection != null)
                    {
                        if (connection.IsListening)
                        {
                            Task<bool> task = Task.Factory.StartNew(() =>
                            {
                                return prop.RefreshValue();
                            });
                            setterTasks.Add(task);
                        }
                    }
                }
            }
            Task.WaitAll(setterTasks.ToArray(), token);
        }

        /// <summary>
        /// Unlike the property refresh, alarms are read one after another on this thread.
        /// </summary>
        private void RefreshConnectionAlarms(CancellationToken token)
        {
            foreach (var item in _alarmsPropertiesToRefresh)
            {
                IConnection connection = BuildingManagementSystem.Connections.Where(x => x.ID == item.Key).FirstOrDefault();
                foreach(var alarmProp in item.Value)
                {
                    if (_addPropertiesToRefreshFlag || _removePropertiesToRefreshFlag)
                    {
                        _refreshCalledFlag = false;
                        return;
                    }
                    token.ThrowIfCancellationRequested();
                    if (connection != null)
                    {
                        // _propertyRefreshFlag is checked again for every property, so a property
                        // refresh that starts partway through the loop stops further alarm reads
                        // for this pass.
                        if (connection.IsListening && !_propertyRefreshFlag)
                        {
                            // Each alarm read holds the system's scenario lock, so it never
                            // overlaps code that takes the same lock.
                            lock (BuildingManagementSystem._objExecuteScenario)
                                alarmProp.RefreshValue();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a property to the list for its connection, creating the list on the first property.
        /// A property whose name is already in that connection's list is not added again, so
        /// calling this twice with "Temp" for connection A leaves one Temp entry and each tick
        /// reads it only once.
        /// </summary>
        private void AddPropertyToRefresh(IConnectionProperty connPropertyToRefresh, IConnection connection, ref Dictionary<Guid, List<IConnectionProperty>> propertiesToRefresh)
        {
            if (propertiesToRefresh.ContainsKey(connection.ID))
            {
                //Check if this connection exists in the dictionary
                var obj = propertiesToRefresh.Where(x => x.Key == connection.ID).FirstOrDefault();
                if (obj.Key != Guid.Empty)
                {
                    // cekiranje da li u listi za connection postoje 2 ista objekta, ako postoje svako očitavanje property-ja se radi dva puta
                    if (propertiesToRefresh.Where(x => x.Key == connection.ID && x.Value.Where(connProp => connProp.Name == connPropertyToRefresh.Name).Count() == 0).FirstOrDefault().Key != Guid.Empty)
                        propertiesToRefresh.Where(x => x.Key == connection.ID).FirstOrDefault().Value.Add(connPropertyToRefresh);
                }
            }
            else
            {
                propertiesToRefresh.Add(connection.ID, new List<IConnectionProperty> { connPropertyToRefresh });
            }
        }
        #endregion

    }
}
