/*
 * Shared helper for the workflow logic classes, wrapping a MainController and a
 * NanoWorkflowPoster. It runs focus, stage moves and door checks through the controller, posts
 * status through the poster, and keeps the last failure text in Error. m_TempInfo is one reused
 * status object; this works because PostInfo and PostFailure clone it by default before posting.
 * User prompts go through WaitForResponse, which posts a request and blocks the calling thread
 * until ResumePending is set or cancellation is requested. The static members are formatting and
 * image wrappers that need no instance.
 */
using System;
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.Gen3.CC;
using TalviTo.IO;
using ConfigNDA = TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoIO;
using TalviTo.DigitalAnalyzer.IC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowHelper
    {
        private NanoStatusInfo m_TempInfo;
        private NanoWorkflowPoster m_Poster;
        private MainController m_Controller;
        /// <summary>
        /// Only failure paths set this field, so after a later success it still holds the older
        /// message.
        /// </summary>
        private string m_Error;

        public NanoWorkflowHelper(NanoWorkflowPoster poster, MainController controller)
        {
            m_TempInfo = new NanoStatusInfo();
            m_Poster = poster;
            m_Controller = controller;
            m_Error = null;
        }


        public NanoWorkflowPoster Poster
        {
            get { return m_Poster; }
            set { m_Poster = value; }
        }
        public MainController Controller
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }
        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Returns false with Error set if the focus controller reports failure or throws. On
        /// success it posts the best Z from args.ZFocusPos.
        /// </summary>
        public bool ConfirmFocusTypeObdavo(NanoFocusArgs args, FocusSetObdavo kFocus)
        {
            try
            {
               m_TempInfo.Name = "Focus";
                m_TempInfo.Value = "Running auto focus...";
                m_Poster.PostInfo(m_TempInfo);

                // Forced on for every call, overriding whatever the caller set.
                args.ArchiveFocusRecords = true;
                if (!Controller.FocusController.ConfirmFocusTypeObdavo(args, kFocus))
                {
                    m_Error = string.Format("Failed to focus: {0}", Controller.FocusController.Error);                
                    m_TempInfo.Value = m_Error;
                    // PostFailure sets Type to Failure on m_TempInfo itself, so later posts of
                    // this shared object keep that type.
                    m_Poster.PostFailure(m_TempInfo);
                    return false;
                }
                // Format #.### keeps up to three decimals and drops a leading zero: 12.3456 shows
                // as 12.346 and 0.5 as .5.
                m_TempInfo.Value = string.Format("Best Z-position={0:#.###}", args.ZFocusPos);                    
                m_Poster.PostInfo(m_TempInfo);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("OnConfimFocusTypeObdavo: {0}", ex.Message);                
                m_TempInfo.Value = m_Error;
                m_Poster.PostFailure(m_TempInfo);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Produces Code=&lt;code&gt;, Desc=&lt;description&gt;, which the power-cycle logic
        /// appends to its failure messages.
        /// </summary>
        public string GetScannerErrorInfo()
        {
            return string.Format("Code={0}, Desc={1}",
                Controller.Scanner.ErrorCode, Controller.Scanner.ErrorDescHW);
        }
        /// <summary>
        /// Returns the controller's tri-state drawer result unchanged. WaitForDoor treats any value
        /// other than TRUE or FALSE as a failed check.
        /// </summary>
        public ISTATE_CODE IsDoorOpen()
        {
            return m_Controller.SystemController.IsDrawerOpen();
        }
        /// <summary>
        /// Any result other than TRUE, including an error state, counts as not engaged.
        /// </summary>
        public bool IsClampEngaged()
        {
            ISTATE_CODE ires = m_Controller.SystemController.IsClampEngaged();
            return (ires == ISTATE_CODE.TRUE);
        }
        public bool LockDoor(bool bState)
        {
            IRESULT_CODE ires = IRESULT_CODE.SUCCESS;
            return (ires == IRESULT_CODE.SUCCESS);
        }

        /// <summary>
        /// Makes one absolute XYZ move. On failure it copies the scanner's Error text into Error
        /// and returns false.
        /// </summary>
        public bool MoveTo(NanoCoordinate InitialPosition, NanoStatusInfo sInfo)
        {
            IRESULT ires = IRESULT.SUCCESS;
            double xpos = InitialPosition.X;
            double ypos = InitialPosition.Y;
            double zpos = InitialPosition.Z;
            sInfo.Value = string.Format("Moving to position xyz={0}", ToCoordStr(xpos, ypos, zpos));                    
            m_Poster.PostInfo(sInfo);
            ires = m_Controller.Scanner.MoveAbsolute(MoveAxisType.XYZ, xpos, ypos, zpos);
            if (ires != IRESULT.SUCCESS)
            {
                m_Error = m_Controller.Scanner.Error;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Makes three moves in order: Z to ZSafePosition, XY to the target, then Z to the target
        /// depth, so horizontal travel happens at the safe height. A failing step stops the
        /// sequence and leaves the stage at the position reached so far.
        /// </summary>
        public bool MoveTo(NanoCoordinate InitialPosition, NanoStatusInfo sInfo, double ZSafePosition)
        {
            IRESULT ires = IRESULT.SUCCESS;
                double xpos = InitialPosition.X;
                double ypos = InitialPosition.Y;
                double zpos = InitialPosition.Z;
                sInfo.Value = string.Format("Moving (safe) to position xyz={0}", ToCoordStr(xpos, ypos, zpos));                   
                m_Poster.PostInfo(sInfo);

                // Move vertically to *safe* Z-depth.
                ires = m_Controller.Scanner.MoveAbsolute(MoveAxisType.Z, 0, 0, ZSafePosition);
                if (ires != IRESULT.SUCCESS)
                {
                    m_Error = m_Controller.Scanner.Error;
                    return false;
                }
                // Move horizontally to position.
                ires = m_Controller.Scanner.MoveAbsolute(MoveAxisType.XY, xpos, ypos, 0);
                if (ires != IRESULT.SUCCESS)
                {
                    m_Error = m_Controller.Scanner.Error;
                    return false;
                }
                // Move vertically to Z-depth position.
                ires = m_Controller.Scanner.MoveAbsolute(MoveAxisType.Z, 0, 0, zpos);
                if (ires != IRESULT.SUCCESS)
                {
                    m_Error = m_Controller.Scanner.Error;
                    return false;
                }         
            return true;
        }
        public bool PostCurrentXYZ()
        {
            NanoStatusInfo sInfo = new NanoStatusInfo("DEBUG");
            // A null position means the read failed; the scanner's Error is then posted as a
            // failure instead of a position.
            NanoCoordinate pos = Controller.Scanner.GetStagePosition();
            if (pos == null)
            {
                sInfo.Value = Controller.Scanner.Error;
                m_Poster.PostFailure(sInfo);
                return false;
            }
            sInfo.Value = string.Format("Current XYZ position = {0}", ToCoordStr(pos));
            m_Poster.PostInfo(sInfo);
            return true;
        }
        /// <summary>
        /// Writes the folder paths into the controller's configuration object.
        /// </summary>
        public void SetupScanFolders(string parentFolder)
        {
            SetupScanFolders(parentFolder, m_Controller.Config.Folders);
        }
        /// <summary>
        /// With parentFolder D:\Run this sets D:\Run\LogData, D:\Run\RCCData, D:\Run\ResultsData,
        /// D:\Run\ScanData and D:\Run\TempData, then calls AssertFoldersExist on the key.
        /// </summary>
        public static void SetupScanFolders(string parentFolder, ConfigNDA.FoldersKey folders)
        {
            folders.Logs  = string.Format("{0}\\LogData", parentFolder);
            folders.RCC   = string.Format("{0}\\RCCData", parentFolder);
            folders.Results  = string.Format("{0}\\ResultsData", parentFolder);
            folders.Scan  = string.Format("{0}\\ScanData", parentFolder);
            folders.Temp  = string.Format("{0}\\TempData", parentFolder);
            folders.AssertFoldersExist();
        }
        /// <summary>
        /// Loops until the door reads FALSE. Every other reading prompts with OK and Cancel: OK
        /// re-checks the door, while any other response or a cancellation returns Cancel. There is
        /// no retry limit.
        /// </summary>
        public NanoReturnState WaitForDoor()
        {
            ISTATE_CODE res;
            InputRequestedEventArgs args;
            while (true)
            {
                res = IsDoorOpen();
                if (res == ISTATE_CODE.FALSE)
                { return NanoReturnState.Success; }

                args = new InputRequestedEventArgs();
                args.Buttons = MessageBoxButtons.OKCancel;
                if (res == ISTATE_CODE.TRUE)
                {
                    args.Message = string.Format("Please close the door.");
                }
                else
                {
                    args.Message = string.Format("Failed to check door state.");
                }
                if (WaitForResponse(args) != NanoInputResponse.OK)
                {
                    return NanoReturnState.Cancel;
                }                
            }
        }
        /// <summary>
        /// Blocks the calling thread, polling every 100 ms. The UI must set InputResponse before it
        /// sets ResumePending, because the response is read as soon as the loop sees the flag.
        /// </summary>
        public NanoInputResponse WaitForResponse(InputRequestedEventArgs request)
        {
            int delayInMillisec = 100;
            NanoStatusInfo info = new NanoStatusInfo("InputRequest", request.Message);
            m_Poster.PostInfo(info);
            m_Poster.PostRequest(request);

            // Wait for the user to respond.
            m_Poster.ResumePending = false;
            while (!m_Poster.ResumePending)
            {
                System.Threading.Thread.Sleep(delayInMillisec);  
                // Cancellation wins: Cancel is returned whatever InputResponse holds.
                if (m_Poster.CancellationPending)
                {
                    return NanoInputResponse.Cancel;
                }
            }
            return m_Poster.InputResponse; 
        }
        public static bool Copy(NanoAcquireResults results, NanoCore.NanoImage buffer, int iChannel)
        {
            // Null results return false instead of throwing.
            if (results == null) return false;
            return results.CopyTo(buffer, iChannel);
        }
        public static NanoCore.NanoImage Copy(
            NanoAcquireResults results, ImageBufferHelper buffer, int channel)
        {
            return NanoAcquireResults.Copy(results, buffer, channel);
        }
        public static double GetAverage(NanoAcquireResults results, int channel)
        {
            return results.GetAverage(channel);
        }
        public static void Store(NanoCore.NanoImage image, NanoImageFile file)
        {
            // Format u gives a sortable yyyy-MM-dd HH:mm:ssZ string built from the local time as
            // it stands.
            image.MetaData.Software = "nCounterImager";
            image.MetaData.DateTime = DateTime.Now.ToString("u");
            file.AddPage(image);
        }
        public static void Subtract(NanoAcquireResults results, int channel, double bias)
        {
            results.Subtract(channel, bias);
        }
        public static string ToCoordStr(NanoCoordinate xyz)
        {
            return ToCoordStr(xyz.X, xyz.Y, xyz.Z);
        }
        public static string ToCoordStr(double x, double y, double z)
        {
            return string.Format("(" + ToCoordCSV(x, y, z) + ")");
        }
        public static string ToCoordCSV(NanoCoordinate xyz)
        {
            return ToCoordCSV(xyz.X, xyz.Y, xyz.Z);
        }
        /// <summary>
        /// Two decimals per axis: (1.234, 5, -0.5) gives 1.23,5.00,-0.50, and ToCoordStr wraps this
        /// in parentheses.
        /// </summary>
        public static string ToCoordCSV(double x, double y, double z)
        {
            return string.Format("{0:0.00},{1:0.00},{2:0.00}", x, y, z);
        }
        public static string ToLimitStr(NanoMotorLimit limit)
        {
            return string.Format("({0:0.00},{1:0.00})", limit.Lower, limit.Upper);
        }
        /// <summary>
        /// Produces text of the form x=(lower,upper), y=(lower,upper), z=(lower,upper) with two
        /// decimals on each bound.
        /// </summary>
        public static string ToLimitStr(NanoStageLimits limits)
        {          
            return string.Format("x={0}, y={1}, z={2}",
                ToLimitStr(limits.XLimit), ToLimitStr(limits.YLimit), ToLimitStr(limits.ZLimit));
        }
    }
}
