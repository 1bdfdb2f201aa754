/*
 * Code-behind for a window that calls Activate on itself whenever it loses focus or is
 * deactivated, pulling it back to the front.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;

namespace QualaDor.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window, IComponentConnector
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Losing focus within the app and losing activation to another window are separate events,
        /// so each handler re-activates.
        /// </summary>
        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Activate();
        }
    }
}
