/*
 * A user control that starts a move drag of itself while the left mouse button is held down over
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UserControls.VizualizationPanel.Controls
{
    /// <summary>
    /// Interaction logic for DevicePanelControl.xaml
    /// </summary>
    internal partial class DevicePanelControl : UserControl
    {

        public bool IsSelected { get; set; }

        public DevicePanelControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control is both the drag source and the data payload, so a drop target receives the
        /// DevicePanelControl instance. DoDragDrop blocks until the drop completes or is cancelled.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            var userControl = sender as DevicePanelControl;
            if (userControl != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // Initiate the drag-and-drop operation.
                DragDrop.DoDragDrop(userControl, userControl, DragDropEffects.Move);
            }
        }
    }
}
