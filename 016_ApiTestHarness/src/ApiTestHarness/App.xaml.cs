using System.Windows;
using System.Collections.Concurrent;
using TalviTo;
using TalviTo.Analysis;
using TalviTo.Scs;
using TalviTo.Scs.Assay;
using TalviTo.Scs.Proc;
using TalviTo.Ldaq.Protocol;
using TalviTo.Wakos;
using TalviTo.Wakos.Proc;
using TalviTo.Wakos.Protocol;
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
            log4net.Config.XmlConfigurator.Configure();
        }

        public App()
        {
        }
    }
}
