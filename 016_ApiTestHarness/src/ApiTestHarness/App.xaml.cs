/*
 * Sets up log4net logging once, before the WPF application object is constructed.
 */
using System.Windows;
using System.Collections.Concurrent;
using TalviTo;
using log4net.Core;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static App()
        {
            // Reads log4net settings from the application's configuration file.
            log4net.Config.XmlConfigurator.Configure();
        }

        public App()
        {
        }
    }
}
