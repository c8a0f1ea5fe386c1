using System.Windows.Forms;
using log4net;
using TalviTo.IO.Serial;
using TalviTo.Scanning;
using TalviTo.Nex.Core;
using TalviTo.DigitalAnalyzer.Core;
using TalviTo.DigitalAnalyzer.SC;
using TalviTo.DigitalAnalyzer.IC;
using TalviTo.DigitalAnalyzer.ServiceTool.NCounterMessage;
using TalviTo.DigitalAnalyzer.ServiceTool.SummaryStatus;
using TalviTo.DigitalAnalyzer.ServiceTool.Service;
using GarneVel;
using GarneVel.NanoUI.Graphics;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.ServiceTool.Properties;
using TalviTo.DigitalAnalyzer.ServiceTool.NanoMdio;
using Settings = TalviTo.DigitalAnalyzer.ServiceTool.Properties.Settings;
using TalviTo.DigitalAnalyzer.PO;
using TalviTo.DigitalAnalyzer.Services;
using TalviTo.DigitalAnalyzer.SrvMessages;
using NanoNet.Serialization;
using NanoNet.Message;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
   public enum WorkflowViewStatus
   {
      Failed = -1,
      Cancelled = 0,
      InProgress = 1,
      Complete = 2,
   };

   public enum NanoCommandTask
   {
      MoveToHome,
      MoveToLoad,
      MoveTo,
      Snap,
      OpenDrawer,
      CloseDrawer,
      OperateDrawer,
      ToggleLogo
   };

   public delegate void NanoStatusChangedEventHandler(object sender, NanoStatusChangedEventArgs e);
}
