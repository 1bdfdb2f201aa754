/*
 * Shows a live view of a single SNMP connection. On load it starts the connection on a worker
 * thread and builds a tree of dotted OIDs from the connection's entities. It then starts a
 * five-second timer that refreshes the model while a property is selected. Picking a leaf in the
 * popup tree sets SelectedSNMPProperty by matching the item's Uid to a property OID, and commands
 * run on a worker task. Closing stops the timer and cancels a token source, which keeps a pending
 * refresh from starting the timer again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using BMS;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Mib;
using SNMP;

namespace QualaDor.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionManageForm.xaml
    /// </summary>
    public partial class ConnectionManageForm : Window
    {
        #region Constants

        /// <summary>
        /// Milliseconds between polls. Because the tick stops the timer while UpdateModel runs, the
        /// interval counts from the end of one refresh.
        /// </summary>
        private const double RefreshTime = 5000.0d;

        #endregion

        #region Component Variables

        private DispatcherTimer timer;
        public SNMPConnection Connection { get; set; }
        /// <summary>
        /// Used only as a closed flag: cancelled in Window_Closed and checked before the timer is
        /// restarted.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;

        #endregion 

        #region Constructors

        public ConnectionManageForm(SNMPConnection connection)
        {
            this.InitializeComponent();

            this.dgExternalValues.Items.Clear();
            this.dgBinaryOutputs.Items.Clear();

            this.Connection = connection;
            this.cancelTokenSource = new CancellationTokenSource();
            this.Loaded += new RoutedEventHandler(this.Window_Loaded);
        }

        #endregion

        #region Event Handlers

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The await returns to the UI thread, so the tree and timer below are built there.
            await Task.Run(() => this.Connection.Start());
           
           if (this.Connection.IsConnected)
           {     
               this.LayoutRoot.DataContext = this.Connection;
               TreeViewItem rootItem = new TreeViewItem();
               // Each item's Uid is the parent's Uid plus "." plus the entity Value, so leaves
               // carry full dotted OIDs that TreeGet_SelectedItemChanged matches against property
               // OIDs.
               this.MakeTreeView(this.Connection.Entities, ref rootItem, this.Connection.RootNodeName, this.Connection.RootOID);
               this.TreeGet.Items.Add(rootItem);

               // The timer is created only after a successful connect, which is why Window_Closed
               // checks it for null.
               this.timer = new DispatcherTimer();
               this.timer.Interval = TimeSpan.FromMilliseconds(RefreshTime);
               this.timer.Tick += new EventHandler(this.timer_Tick);
               this.timer.Start();
           }
           else
           {
               // A message box with only an OK button returns OK when dismissed, so the window
               // closes after the error is acknowledged.
               if (MessageBox.Show("Connection error! See log for details.") == MessageBoxResult.OK)
                   this.Close();
           }     
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The popup stays open on its own, so it is closed when the window loses activation.
            if (this.PopupGet.IsOpen)
                this.PopupGet.IsOpen = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.timer != null)
                this.timer.Stop();
            this.cancelTokenSource.Cancel();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Moving the offset by one and back makes the popup recompute its position, so it
            // follows the moved window.
            double offset = this.PopupGet.HorizontalOffset;
            this.PopupGet.HorizontalOffset = offset + 1.0d;
            this.PopupGet.HorizontalOffset = offset;
        }

        #endregion 

        #region Component Events

        private async void timer_Tick(object sender, EventArgs e)
        {
            // Stopped first so that ticks cannot overlap a slow UpdateModel.
            this.timer.Stop();

            if (this.Connection.SelectedSNMPProperty != null)
            {   
                // The continuation restarts the timer even if UpdateModel throws, so polling keeps
                // going after a failed read, but not once the window has closed.
                await Task.Factory.StartNew(() => this.Connection.UpdateModel()).ContinueWith(_ => { if (!this.cancelTokenSource.IsCancellationRequested) this.timer.Start(); });
            }
            else
            {
                // With nothing selected there is nothing to read, so the timer is simply re-armed.
                this.timer.Start();
            }
        }

        private void MakeTreeView(List<IEntity> tree, ref TreeViewItem item, string rootNode, string rootOID)
        {
            item.Uid = rootOID;
            item.Header = rootNode;

            foreach (IEntity childNode in tree.Where(x => x.Parent == rootNode))
            {
                TreeViewItem child = new TreeViewItem { Header = childNode.Name };
                child.Uid = item.Uid + "." + Convert.ToString(childNode.Value);
                item.Items.Add(child);

                // Children are found by matching Parent to a node name. The list passed down
                // leaves out entities whose parent is the current node.
                this.MakeTreeView(tree.Where(x => x.Parent != rootNode).ToList(), ref child, childNode.Name, child.Uid);
            }
        }

        private void TreeGet_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tree = sender as TreeView;
            TreeViewItem trvItem = tree.SelectedItem as TreeViewItem;

            // Only leaves select a property. Clicking a branch keeps the popup open for further
            // browsing.
            if (trvItem.Items.Count > 0)
                return;

            this.tbGet.Text = trvItem.Header.ToString();
            this.PopupGet.IsOpen = false;

            // Null when no property has this OID, which makes timer_Tick skip polling.
            this.Connection.SelectedSNMPProperty = this.Connection.ConnectionProperties.OfType<SNMPProperty>().Where(x => x.OID == trvItem.Uid).FirstOrDefault();
        }

        private void tbGet_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.PopupGet.Placement = PlacementMode.RelativePoint;
            // Places the popup just below the text box, at the text box's width.
            this.PopupGet.VerticalOffset = this.tbGet.Height + this.tbGet.Margin.Top;
            this.PopupGet.StaysOpen = true;
            this.PopupGet.Height = this.TreeGet.Height;
            this.PopupGet.Width = this.tbGet.Width;
            this.PopupGet.IsOpen = true;
        }

        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TabItem item = sender as TabItem;
            // Closes the popup when its tab stops being the selected one.
            if (!item.IsSelected && this.PopupGet.IsOpen)
                this.PopupGet.IsOpen = false;
        }

        private async void btnRunCommand_Click(object sender, RoutedEventArgs e)
        {
            // Execute runs off the UI thread, and SelectedSNMPCommand is read on that worker
            // thread.
            await Task.Factory.StartNew(() => {
                if (this.Connection.SelectedSNMPCommand != null)
                    this.Connection.SelectedSNMPCommand.Execute();
            });
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Exact type check: editing starts only when a cell itself gets focus, so a single
            // click puts the cell into edit mode.
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                DataGrid grd = (DataGrid) sender;
                grd.BeginEdit(e);
            }
        }

        private void TreeGet_LostFocus(object sender, RoutedEventArgs e)
        {
            this.PopupGet.IsOpen = false;
        }

        private void btnConfirmEdit_Click(object sender, RoutedEventArgs e)
        {
            // Commits a pending cell edit in the binary outputs grid, so the value reaches its
            // bound item.
            this.dgBinaryOutputs.CommitEdit();
        }

        #endregion
    }
}
