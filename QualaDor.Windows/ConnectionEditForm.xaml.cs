/*
 * Lets the user create a new SNMP connection or edit an existing one in a dialog whose layout is
 * bound to an SNMPConnection. The constructor chooses the mode. With no connection it builds a
 * fresh one and wires the save button to the create command. Otherwise it binds a BinaryFormatter
 * deep copy and wires the button to the save command. Create adds the bound object to the main
 * window's BuildingManagementSystem.Connections, while Save copies its writable properties onto
 * the stored connection with the same ID. IsInEditMode is set in the constructor and cleared on
 * save and on every close, and the connection test runs Start on a worker thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using UserControls;
using UserControls.VizualizationPanel.Commands;

using BMS;

namespace QualaDor.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionEditForm.xaml
    /// </summary>
    public partial class ConnectionEditForm : Window
    {
        #region Commands
        /// <summary>
        /// Lazily built backing field, so each get returns the same RelayCommand instance for the
        /// life of the form.
        /// </summary>
        private ICommand createConfirmCommand;
        /// <summary>
        /// Gets the Create/Confirm command.
        /// </summary>
        public ICommand CreateConfirmCommand
        {
            get
            {
                if (this.createConfirmCommand == null)
                    this.createConfirmCommand = new RelayCommand(this.CreateHandler);
                return this.createConfirmCommand;
            }
        }

        private ICommand cancelCommand;
        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                    this.cancelCommand = new RelayCommand(this.CancelHandler);
                return this.cancelCommand;
            }
        }

        private ICommand saveCommand;
        /// <summary>
        /// Gets the Save command.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                    this.saveCommand = new RelayCommand(this.SaveHandler);
                return this.saveCommand;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The object the layout binds to and all handlers act on: either a new connection or the
        /// deep copy of the one passed in.
        /// </summary>
        public SNMP.SNMPConnection Connection { get; set; }
        #endregion

        #region Constructor
        public ConnectionEditForm (SNMP.SNMPConnection connection)
        {
            this.InitializeComponent();
            
            if (connection == null)
            {
                this.Connection = new SNMP.SNMPConnection();
                // A new connection has no stored counterpart to match by ID, so it goes through
                // CreateHandler, which appends it to the main window's list.
                this.btnSave.Command = this.CreateConfirmCommand;
            }
            else
            {
                // The form edits a copy of the stored connection, so Cancel discards the edits;
                // Save writes them back.
                using (var stream = new MemoryStream())
                {
                    // The serialize and deserialize round trip needs SNMPConnection and everything
                    // it references to be serializable, and yields an object graph that shares no
                    // references with the stored connection.
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, connection);
                    // Rewinds the stream so Deserialize reads from the start of what was just
                    // written.
                    stream.Position = 0;
                    connection = (SNMP.SNMPConnection)formatter.Deserialize(stream);
                }
                this.Connection = connection;

                // Copies every writable property onto this.Connection; in this branch
                // this.Connection is that copy itself, so each property is set to its own
                // value.
                var properties = connection.GetType().GetProperties();
                foreach (var prop in properties)
                {
                    if (prop.CanWrite)
                    {
                        var destProp = this.Connection.GetType().GetProperty(prop.Name);
                        var val = prop.GetValue(connection);
                        destProp.SetValue(this.Connection, val);
                    }
                }

                this.btnSave.Command = this.SaveCommand;
            }
            
            // Bindings under LayoutRoot read from and write to this.Connection directly, so edits
            // land on the new object or the copy, never on the stored connection.
            this.LayoutRoot.DataContext = this.Connection;
            // Cleared again in SaveHandler before copying and in Window_Closed on every close
            // path.
            this.Connection.IsInEditMode = true;
        }
        #endregion

        #region Events
        private void btnMibTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileOpenDialog = new Microsoft.Win32.OpenFileDialog();
            // Several files can be picked at once, and the filter offers .mib and .txt.
            fileOpenDialog.Multiselect = true;
            fileOpenDialog.DefaultExt = ".mib";
            fileOpenDialog.Filter = "MIB Files (*.mib)|*.mib|Text Files (*.txt)|*.txt";
            Nullable<bool> result = fileOpenDialog.ShowDialog();

            // ShowDialog returns bool?, so a cancelled dialog (false) or null leaves the current
            // file list and text unchanged.
            if (result == true)
            {
                this.tbMIBTable.Text = string.Empty;
                // The previous selection is replaced, not extended: picking a.mib and b.mib gives
                // the text "a.mib;b.mib;", with a trailing separator.
                this.Connection.MIBFiles.Clear();

                var files = fileOpenDialog.FileNames;
                this.Connection.MIBFiles = files.ToList();

                foreach (var file in files)
                    this.tbMIBTable.Text += string.Concat(file, ";");

                // Focusing the text box and then moving focus away makes it lose focus, which is
                // when a TextBox.Text binding with the default trigger pushes its text to the
                // source.
                this.tbMIBTable.Focus();
                this.tbUserID.Focus();
            }
        }

        private async void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the test runs, so a second Start cannot be launched before the first
            // returns.
            this.btnTestConnection.IsEnabled = false;
            // Start runs on a thread-pool thread to keep the window responsive. The await resumes
            // on the UI thread, which is what allows the message boxes and control changes below.
            await System.Threading.Tasks.Task.Run(() => this.Connection.Start());

            if (this.Connection.IsConnected)
            {
                MessageBox.Show("Connection succeed!");
                this.Connection.IsValid = true;
                // The save button is enabled only here. A failed test does not disable it again.
                this.btnSave.IsEnabled = true;
            }
            else
            {
                MessageBox.Show("Connection failed! See error log.");
                this.Connection.IsValid = false;
            }

            this.btnTestConnection.IsEnabled = true;
        }
        #endregion

        #region Methods
        private void CreateHandler()
        {
            // Searches the application's open windows. The as cast yields null if no MainWindow is
            // open.
            var mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window =>
            window is MainWindow) as MainWindow;

            // Adds the bound object itself. Close then raises Closed, whose handler clears
            // IsInEditMode on the object just added.
            mainWindow.BuildingManagementSystem.Connections.Add(this.Connection);
            mainWindow.trviConnections.Items.Refresh();
            mainWindow.trviAlarmConnections.Items.Refresh();
            this.Close();
        }

        private void CancelHandler()
        {
            // For an edit, closing drops the copy, so the stored connection keeps its values.
            this.Close();
        }

        private void SaveHandler()
        {
            var mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window =>
            window is MainWindow) as MainWindow;

            // Connections are matched by ID. The edited copy's values are written onto the stored
            // item, which scenarios refer to; its controller mode (the setter commands the
            // controller) and its listening stay its own, and so do its connection properties
            // while it listens, since the listening polls them.
            var connection = mainWindow.BuildingManagementSystem.Connections.Where(x => x.ID == this.Connection.ID).FirstOrDefault();
            // Cleared first, so if IsInEditMode is writable, the value copied onto the stored item
            // is false.
            this.Connection.IsInEditMode = false;
            // If no stored connection has this ID, nothing is written, but the trees are still
            // refreshed and the form closes.
            if (connection != null)
                foreach (var prop in this.Connection.GetType().GetProperties().Where(x => x.CanWrite && x.Name != nameof(SNMP.SNMPConnection.ControllerMode) && x.Name != nameof(SNMP.SNMPConnection.IsListening)
                    && (x.Name != nameof(SNMP.SNMPConnection.ConnectionProperties) || !connection.IsListening)))
                    prop.SetValue(connection, prop.GetValue(this.Connection));

            mainWindow.trviConnections.Items.Refresh();
            mainWindow.trviAlarmConnections.Items.Refresh();
            this.Close();
        }
        #endregion

        #region Component Events

        /// <summary>
        /// Runs for Create, Save and Cancel, which all call Close, and for closing from the title
        /// bar.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.Connection.IsInEditMode = false;
        }
        #endregion

    }
}
