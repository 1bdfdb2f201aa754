using System;
using System.Windows.Controls;
using Logger.Logging;

namespace Logger
{
    /// <summary>
    /// A read-only text box that shows each line written through Log, from any thread.
    /// </summary>
    public class LogTextBox : TextBox
    {
        public LogTextBox()
        {
            IsReadOnly = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Log.Written += line => Dispatcher.BeginInvoke((Action)(() =>
            {
                AppendText(line + Environment.NewLine);
                ScrollToEnd();
            }));
        }
    }
}
