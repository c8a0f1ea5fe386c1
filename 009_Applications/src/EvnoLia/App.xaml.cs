using System.Windows;
using log4net.Config;

namespace EvnoLia
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      // Reads the log4net settings from the application configuration file at startup.
      XmlConfigurator.Configure();
    }
  }
}
