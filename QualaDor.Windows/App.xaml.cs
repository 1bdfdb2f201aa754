using System.Windows;

namespace QualaDor.Windows
{
    /// <summary>
    /// The program: it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
