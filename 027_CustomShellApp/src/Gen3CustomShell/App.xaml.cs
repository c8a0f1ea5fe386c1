using System.Windows;

namespace Gen3CustomShell
{
    /// <summary>
    /// The shell program's start: opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
