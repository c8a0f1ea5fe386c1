/*
 * Declares types shared by the service tool: a workflow status enum ordered from Failed (-1) up to
 * Complete (2), a set of command task kinds, and the delegate for status-change events.
 */
using System.Windows.Forms;
using log4net;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.ServiceTool.Properties;
using Settings = TalviTo.DigitalAnalyzer.ServiceTool.Properties.Settings;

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
