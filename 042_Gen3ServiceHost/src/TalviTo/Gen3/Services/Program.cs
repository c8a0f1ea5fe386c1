/*
 * Entry point that creates the single Gen3ServiceHost, keeps it in a static field exposed as
 * MainService, and passes it to ServiceBase.Run, which blocks while the service control manager
 * runs it.
 */
#region

using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;

#endregion

namespace TalviTo.Gen3.Services
{
    internal static class Program
    {
        private static Gen3ServiceHost m_MainService;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[] { m_MainService = new Gen3ServiceHost() };
            ServiceBase.Run(servicesToRun);
        }

        public static Gen3ServiceHost MainService
        {
            get
            {
                return m_MainService;
            }
        }
    }
}
