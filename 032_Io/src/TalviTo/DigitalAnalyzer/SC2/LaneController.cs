/*
 * Scans one cartridge lane. ScanLane(LaneModel) runs hardware and setup checks, starts a
 * NanoFeedbackWorker thread, and then loops over the FOVs that the SurfaceController hands out.
 * For each FOV it picks a Z position, captures the channel images (from hardware, or from reused
 * .raw files in simulation), wraps them in a NanoImageFile with metadata, collects the worker's
 * result for the previous FOV and posts the new capture to the worker. Failures are stored in
 * m_Error and m_ErrorType, which Error and GetActionInfo expose. At the start of a block it can
 * wait for spot-density metrics delivered through Apply and skip blocks. Logger must be set before
 * scanning, because most steps call m_Logger without a null check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.NanoIO.Constants;
using TalviTo.nCounter.Pipeline;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// This class controls the image capture and export for a lane on the Simple Checker machine.
    /// Each instance is controlled and owned by an instance of the MainController class.
    /// </summary>
    class LaneController
    {
        /// <summary>
        /// The lane being scanned. It is assigned at the start of ScanLane(LaneModel), and LaneTag,
        /// logging and the capture helpers read it, so they only work after that assignment.
        /// </summary>
        private LaneModel m_Model;
        /// <summary>
        /// The owning controller. It supplies the settings, scanner, image controller, time logic,
        /// scan task and event registration.
        /// </summary>
        private MainController m_Controller;
        private NanoFeedbackWorker m_FeedbackWorker;
        private SurfaceController m_SurfaceController;
        /// <summary>
        /// Shared with m_SurfaceController through the Logger setter. LogXYZ checks it for null,
        /// but the scan methods use it directly.
        /// </summary>
        private CartridgeLogger m_Logger;
        /// <summary>
        /// Last error message. Each failing step overwrites it, and the Error property returns it.
        /// </summary>
        private string m_Error;
        /// <summary>
        /// Set by SetError and when the surface controller stops the scan. GetActionInfo turns
        /// NoLaneFocus, NoLight and LowDiskSpace into specific action states.
        /// </summary>
        private ScanErrorType m_ErrorType;
        /// <summary>
        /// Filled once when ReuseImages is in single-FOV mode and returned for every later FOV. It
        /// stays null in per-FOV mode.
        /// </summary>
        private List<NanoImage> m_SingularSimImages; // used only in non-dynamic reuse case

        #region CONSTRUCTOR / PROPERTIES

        /// <summary>
        /// Default constructor for this class. 
        /// This class is instantiated by the MainController class.
        /// </summary>
        /// <param name="controller"></param>
        internal LaneController(MainController controller)
        {
            // Stores the owner; every Settings, ImageController and Scanner access in this class
            // goes through it.
            m_Controller = controller;
            // The surface controller shares the same owner, and its logger is kept in sync by the
            // Logger setter.
            m_SurfaceController = new SurfaceController(controller);
            m_FeedbackWorker = null;
            m_Logger = null;
            m_Error = null;
            m_ErrorType = ScanErrorType.OK;
        }

        /// <summary>
        /// Returns the Controller's Settings object.
        /// </summary>
        private Settings Settings { get { return m_Controller.Settings; } }

        /// <summary>
        /// Shortcuts to the owner's controllers; they are read on every access, not cached.
        /// </summary>
        private ImageController ImageController { get { return m_Controller.ImageController; } }
        private FocusController FocusController { get { return m_Controller.FocusController; } }

        /// <summary>
        /// Returns the CartridgeLogger instance.
        /// </summary>
        internal CartridgeLogger Logger { get { return m_Logger; } set { m_Logger = value; m_SurfaceController.Logger = value; } }

        /// <summary>
        /// Returns any error that occurs during a scan.
        /// </summary>
        internal string Error { get { return m_Error; } }

        /// <summary>
        /// Returns the lane tag. Example: LaneTag="1606299718_L1".
        /// </summary>
        private string LaneTag { get { return (CartridgeTag + "_L" + m_Model.m_SampleNumber); } }

        /// <summary>
        /// Returns the cartridge tag. Example: CartridgeTag="1606299718".
        /// </summary>
        private string CartridgeTag { get { return m_Model.m_CartInfo.ToCartridgeKey(); } }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Computes the specific FOV name. Example: FOV Name="1606298308_L1_F139".
        /// </summary>
        /// <param name="fovID"></param>
        /// <returns></returns>
        private string DetermineFovName(int fovID)
        {
            // Example: with LaneTag "1606298308_L1" and fovID 139 the result is
            // "1606298308_L1_F139".
            return (string.Format("{0}_F{1}", LaneTag, fovID));
        }

        /// <summary>
        /// Determines the full path of the FOV raw image file in the Scan folder.
        /// </summary>
        /// <param name="fovID"></param>
        /// <returns></returns>
        private string DetermineFovFullPath(int fovID)
        {
            string scanFolder = this.Settings.Folders.Scan;
            string fovName = DetermineFovName(fovID);
            // Joins the Scan folder, the FOV name and the raw-image extension with a backslash,
            // giving "<Scan>\1606298308_L1_F139<ext>".
            return (string.Format("{0}\\{1}{2}", scanFolder, fovName, NanoScanConstants.ExtDotRawImageFile));
        }

        /// <summary>
        /// Return the current ScanAction status.
        /// </summary>
        /// <returns></returns>
        public NanoScanActionInfo GetActionInfo()
        {
            // Starts from the model's current state, then lets the stored error type overlay a
            // specific status; other error types leave the info unchanged.
            NanoScanActionInfo info = NanoScanActionHelper.GetActionInfo(m_Model);
            if (m_ErrorType == ScanErrorType.NoLaneFocus)
            {
                NanoScanActionHelper.ApplyNoLaneFocus(info);
            }
            else if (m_ErrorType == ScanErrorType.NoLight)
            {
                NanoScanActionHelper.ApplyNoLight(info);
            }
            else if (m_ErrorType == ScanErrorType.LowDiskSpace)
            {
                NanoScanActionHelper.ApplyLowDiskSpace(info);
            }

            return info;
        }

        /// <summary>
        /// Converts an Array of NanoImages into the format of the Generic NanoImageFile.
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        private unsafe NanoImageFile GetImageFile(LaneFov fov, NanoAcquireResults results)
        {
            // Stays false until every channel is added, so the finally block disposes a partly
            // built file on any early return or exception.
            bool isSuccess = false;
            NanoImageFile imgFile = null;
            try
            {
                // Input checks return null before imgFile exists, so the finally block has nothing
                // to dispose.
                if (fov == null || fov.Coords == null || fov.Item == null)
                {
                    m_Error = "Failed to prepare image data file: null 'fov' input(s) detected.";
                    return null;
                }
                if (results == null || results.Channels == null)
                {
                    m_Error = "Failed to prepare image data file: null 'results' input(s) detected.";
                    return null;
                }
                // The loop below indexes both the results and the configured channels with the
                // same i, so their counts must match.
                if (results.Channels.Count != Settings.Fov.Channels.Length)
                {
                    m_Error = "Failed to prepare image data file: Unexpected channel count.";
                    return null;
                }

                // One timestamp is shared by all pages, so every channel of this FOV carries the
                // same time.
                string dateTime = DateTime.Now.ToString("u");
                string software = string.Format("{0} {1}", SystemHelper.AssemblyProduct, SystemHelper.AssemblyVersion);
                string fovFilePath = DetermineFovFullPath(fov.ID);

                imgFile = new NanoImageFile(fovFilePath);
                imgFile.FileType = NanoImageFileType.IMAGE;

                int i;
                // Page i holds the configured channel i, but its data comes from
                // results.Channels[Order]. For example, if Channels[0].Order is 2, page 0 is
                // filled from results.Channels[2].
                for (i = 0; i < results.Channels.Count; i++)
                {
                    int orderIndex = Settings.Fov.Channels[i].Order;
                    IntPtr data = results.Channels[orderIndex].Data;
                    // A missing buffer for any channel aborts the whole file.
                    if (data == IntPtr.Zero)
                    {
                        m_Error = string.Format("Failed to prepare image data file: Missing data for channel i={0}", i);
                        return null;
                    }

                    // Adds one 16-bit page of the configured Height x Width, built from the
                    // unmanaged buffer of the acquisition result.
                    bool isSuccessAddPage = imgFile.AddPage
                    (
                        data.ToPointer(),
                        Settings.Fov.Image.Height,
                        Settings.Fov.Image.Width,
                        NanoImageBitFormat.Bpp16,
                        1
                    );
                    if (!isSuccessAddPage)
                    {
                        m_Error = "Failed to add channel to image file: " + imgFile.Error;
                        return null;
                    }

                    // Pages are appended in loop order, so index i refers to the page just added.
                    NanoImage imgPage = imgFile.GetPage(i);

                    if (imgPage == null)
                    {
                        m_Error = string.Format("Failed to get page from image file (i={0}) ", i);
                        return null;
                    }

                    NanoImageMetaData metaData = imgPage.MetaData;
                    if (metaData == null)
                    {
                        m_Error = string.Format("Failed to get MetaData from page (i={0}) ", i);
                        return null;
                    }

                    metaData.DateTime = dateTime;
                    metaData.Software = software;
                    metaData.X = fov.Coords.X;
                    metaData.Y = fov.Coords.Y;
                    metaData.Z = fov.Coords.Z;

                    // The FOV's checker action becomes a focus action, which is kept only on the
                    // channel whose color matches that focus step. For example, Focus maps to
                    // FocusEnd, which is kept only on the AutoFocus color channel; all other
                    // channels get None.
                    NanoFocusAction focusAction = ToFocusAction(fov.Item.Action);
                    if (Settings.Fov.Channels[i].Color != ToFocusColor(focusAction))
                        focusAction = NanoFocusAction.None;

                    metaData.FocusAction = focusAction;
                    metaData.ChannelExposureTime = Settings.Fov.Channels[i].ExpTime;
                    metaData.Orientation = Settings.Fov.Image.Orientation;
                    metaData.Magnification = (int) Settings.Fov.Image.Magnification;
                    metaData.PixelSize = Settings.Fov.Image.PixelSize;
                    metaData.ChannelDyeID = Settings.Fov.Channels[i].DyeID;
                }

                // Reached only after every channel has a page with metadata.
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // The message is followed by the full exception text so that the stack is kept in
                // the error.
                m_Error = "Failed to prepare image data file: " + ex.Message;
                m_Error = m_Error + Environment.NewLine + ex.ToString();
                return null;
            }
            finally
            {
                // On success the file is returned undisposed, and the caller takes ownership
                // through NanoFeedbackInput.
                if (!isSuccess)
                {
                    if (imgFile != null)
                        imgFile.Dispose();
                    imgFile = null;
                }
            }

            return imgFile;
        }

        /// <summary>
        /// Returns a NanoParameter using logic specific to the Simple Checker.
        /// </summary>
        /// <param name="scanTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private NanoParameter GetParameter(ScanInputTags scanTag, int value)
        {
            // Converts the int to its string form and tags the parameter as Int.
            return GetParameter(scanTag, value.ToString(), ParameterType.Int);
        }

        /// <summary>
        /// Returns a NanoParameter using logic specific to the Simple Checker.
        /// </summary>
        /// <param name="scanTag"></param>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private NanoParameter GetParameter(ScanInputTags scanTag, string value, ParameterType type)
        {
            string tag = scanTag.ToString();
            // The enum name fills two of the string arguments; the remaining arguments are empty
            // strings and false.
            return new NanoParameter(type, "", tag, tag, value, "", "", "", false);
        }

        /// <summary>
        /// Reports the capture position of a FOV to the scan task
        /// </summary>
        /// <param name="fovID"></param>
        /// <param name="pos"></param>
        private void ReportCapture(int fovID, NanoCoordinate pos)
        {
            // Does nothing when no scan task is attached to the controller.
            if (m_Controller.ScanTask != null)
            {
                // Produces text such as "F12: XYZ=(<coords>)" under the "Capture" heading.
                string info = string.Format("F{0}: XYZ=({1})", fovID, CartridgeLogger.ToString(pos));
                m_Controller.ScanTask.ReportInfo("Capture", info);
            }
        }

        /// <summary>
        /// Adds info to log file
        /// </summary>
        /// <param name="fov"></param>
        private void LogXYZ(LaneFov fov)
        {
            // Skipped when no logger is set.
            if (m_Logger != null)
            {
                NanoCoordinate p = fov.Coords;
                string time = DateTime.Now.ToString("HH:mm:ss.f");
                // Base columns are the coordinates, sample number, FOV ID and a clock time in
                // tenths of a second. Extra columns are appended only when the matching config
                // flag is above 0.
                string info = string.Format("{0}, {1}, {2}, {3}",
                    CartridgeLogger.ToString(p), m_Model.m_SampleNumber, fov.ID, time);

                if (Settings.Config.Settings.LogFovTiming > 0)
                {
                    // Focus and capture times in seconds with three decimals; TimeCapture is set
                    // in ProcessCAP just before this is called.
                    info = info + string.Format(", {0:0.000}, {1:0.000}", fov.TimeFocus, fov.TimeCapture);
                }

                if (Settings.Config.Settings.LogFovTemp > 0)
                {
                    // Reads the light engine temperature once per logged FOV.
                    double temp = m_Controller.Scanner.LightEngineGetTemperature();
                    info = info + string.Format(", {0:0.00}", temp);
                }

                m_Logger.LogXYZ(info);
            }
        }

        /// <summary>
        /// Loads the images to be reused for a simulated FOV capture.
        /// </summary>
        /// <param name="laneID"></param>
        /// <param name="fovID"></param>
        /// <returns></returns>
        private List<NanoImage> GetSimImages(int laneID, int fovID)
        {
            // The reuse configuration maps each lane and FOV to a .raw file path.
            string fileName = Settings.Config.Simulation.ReuseImages.GetImageFilePath(laneID, fovID);
            if (!File.Exists(fileName))
            {
                m_Error = "Invalid ReuseImages setup: File not found: " + fileName;
                return null;
            }

            NanoImageFile imgFile = new NanoImageFile(fileName);
            // A read failure passes the file's own error text to m_Error.
            if (!imgFile.Read())
            {
                m_Error = imgFile.Error;
                return null;
            }

            // The expected image size comes from the controller's Config, not from the Settings
            // used elsewhere.
            int height = m_Controller.Config.Fov.Image.Height;
            int width = m_Controller.Config.Fov.Image.Width;

            List<NanoImage> imgs = new List<NanoImage>();
            // Each image in the file is treated as one channel, in file order.
            for (int iChannel = 0; iChannel < imgFile.ImageCount; iChannel++)
            {
                NanoImage simImg = imgFile.GetNanoImage(iChannel);
                imgs.Add(simImg);
                // A single image of the wrong size makes the whole set fail.
                if (simImg.Height != height || simImg.Width != width)
                {
                    m_Error = "Input FOV [H or W] does not match system [H or W].";
                    return null;
                }
            }
            return imgs;
        }

        /// <summary>
        /// Uses .raw images to simulate a ChannelSet capture.
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="nextPos"></param>
        /// <returns></returns>
        private unsafe NanoAcquireResults SimulateFovFromData(LaneFov fov, NanoCoordinate nextPos)
        {
            List<NanoImage> simImgs = null;
            // In single-FOV mode one file is loaded once and reused for all FOVs; otherwise a file
            // is loaded for each FOV.
            if (Settings.Config.Simulation.ReuseImages.IsSingleFov())
            {
                // The cache is filled only while it is null, so a failed load is tried again on
                // the next FOV.
                if (m_SingularSimImages == null)
                    m_SingularSimImages = GetSimImages(m_Model.m_SampleNumber, fov.ID);
                simImgs = m_SingularSimImages;
            }
            else
            {
                simImgs = GetSimImages(m_Model.m_SampleNumber, fov.ID);
            }

            if (simImgs == null)
                return null;

            // Pointers are placed by each channel's Order, the same ordering that GetImageFile
            // later reverses. For example, sim image 0 with Order 2 goes into slot 2.
            IntPtr[] imgsPtr = new IntPtr[simImgs.Count];
            for (int iChannel = 0; iChannel < simImgs.Count; iChannel++)
            {
                int index = Settings.Fov.Channels[iChannel].Order;
                imgsPtr[index] = new IntPtr(simImgs[iChannel].ImageDataPtr);
            }

            List<IntPtr> imagePtrs = new List<IntPtr>(imgsPtr);
            NanoScannerSim scnSim = m_Controller.Scanner as NanoScannerSim;
            // The pointers must be registered before CaptureFov so that the simulated capture
            // returns these images.
            scnSim.TriggerImageReuse(imagePtrs); // Registers the reused image with the sim scanner

            NanoAcquireResults results = ImageController.CaptureFov(fov.Coords, nextPos, false);
            // Images loaded for a single FOV are disposed after the capture; the cached single-FOV
            // set is kept.
            if (m_SingularSimImages == null)
            {
                for (int i = 0; i < simImgs.Count; i++)
                {
                    simImgs[i].Dispose();
                }
            }

            return results;
        }

        /// <summary>
        /// Captures one FOV, times it, updates the counters and the XYZ log, and packs the image
        /// file into the worker input. It returns null on failure, with m_Error set by the step
        /// that failed.
        /// </summary>
        private NanoFeedbackInput ProcessCAP(LaneFov fov, NanoCoordinate nextPos)
        {
            ReportCapture(fov.ID, fov.Coords);

            // The timing covers only acquisition, including the loading of simulated images.
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // Capture Images using Simulation Data or Actual Hardware
            NanoAcquireResults results;
            // Images are reused only when hardware simulation and ReuseImages are both enabled;
            // otherwise the image controller captures normally.
            if (Settings.Config.Settings.SimulateHW > 0 && Settings.Config.Simulation.ReuseImages.Enabled)
            {
                results = SimulateFovFromData(fov, nextPos);
                if (results == null)
                    return null;
            }
            else
            {
                results = ImageController.CaptureFov(fov.Coords, nextPos);
                if (results == null)
                {
                    m_Error = ImageController.Error;
                    return null;
                }
            }

            // Measure and record total capture time for this fov
            watch.Stop();
            // Milliseconds become seconds; for example, 1250 ms gives 1.25.
            fov.TimeCapture = watch.ElapsedMilliseconds / 1000d;
            // Capture and focus times feed the controller's timing statistics.
            m_Controller.TimeLogic.Watcher.RecordCap(fov.TimeCapture, fov.TimeFocus);

            // Update remaining and elapsed time remaining
            m_Model.m_FovCaptured++;
            // Runs after m_FovCaptured is incremented, so the posted remaining time counts this
            // FOV.
            m_Controller.PostScanTimeRemaining();

            // Record the FOV IDs and stage positions of all the FOVs
            LogXYZ(fov);

            // The image file is built after the FOV is counted and logged; if building it fails,
            // the scan stops.
            NanoImageFile imgFile = GetImageFile(fov, results);
            if (imgFile == null)
                return null;

            NanoFeedbackInput fbInput = new NanoFeedbackInput();
            fbInput.ImageFile = imgFile;
            fbInput.Fov = fov;

            return fbInput;
        }

        /// <summary>
        /// Retrieves the feedback results of the previous FOV.
        /// </summary>
        /// <param name="currentFovID"></param>
        /// <returns></returns>
        private bool ProcessPreviousFOV(int currentFovID)
        {
            // FOV IDs of 1 or less have no earlier FOV whose result could be pending.
            if (currentFovID <= 1)
                return true;

            LaneFov lastFov = null;
            // Up to 5 tries with a 50 ms sleep each, so roughly 250 ms of waiting before giving
            // up.
            int cycles = 5;
            while (cycles > 0)
            {
                lock (m_FeedbackWorker.ResultsQueue)
                {
                    // A worker error is checked first on every try and ends the lane with the
                    // worker's message.
                    if (m_FeedbackWorker.ErrorState)
                    {
                        m_Error = m_FeedbackWorker.Error;
                        return false;
                    }

                    if (m_FeedbackWorker.ResultsQueue.Count > 0)
                    {
                        // Takes one result per call; an item that is not a LaneFov leaves lastFov
                        // null and causes the error below.
                        lastFov = m_FeedbackWorker.ResultsQueue.Dequeue() as LaneFov;
                        break;
                    }

                    Thread.Sleep(50);
                    cycles -= 1;
                }
            }

            // Reached after all tries pass with an empty queue, or when the dequeued item was not
            // a LaneFov.
            if (lastFov == null)
            {
                m_Error = string.Format("Expected feedback not found for FOV {0}", currentFovID - 1);
                return false;
            }

            // Logs the registration flag and the focus quality of the finished FOV.
            m_Logger.LogInfoMSG("Scan", string.Format("F{0}: Reg={1}, FQ={2:0.000}", lastFov.ID, lastFov.Good, lastFov.FocusQuality));
            if (lastFov.Good)
            {
                // Only FOVs marked Good add their Z to the model's Z statistics.
                m_Model.m_GoodFovZStat.Include(lastFov.Coords.Z);
            }

            return true;
        }

        /// <summary>
        /// Post the Lane Started event
        /// </summary>
        private void PostStartEvent()
        {
            // Builds a fresh info from the model and marks it Started before posting it.
            NanoScanActionInfo alert = NanoScanActionHelper.GetActionInfo(m_Model);
            alert.EventState = NanoScanEventState.Started;
            m_Controller.PostScanAlert(alert);
        }

        #endregion

        #region INTERNAL METHODS

        /// <summary>
        /// Returns True if the method completed without error.
        /// </summary>
        /// <param name="lane"></param>
        /// <returns></returns>
        internal bool ScanLane(LaneModel lane)
        {
            // Stays false unless the inner scan completes and the worker reports no error.
            bool result = false;

            // Must be assigned first, because PostStartEvent, LaneTag and all helpers read
            // m_Model.
            m_Model = lane;
            PostStartEvent();
            // If WaitForResume returns false, the lane ends before its start time is recorded.
            if (!m_Controller.WaitForResume(0))
                return false;
            m_Model.m_TimeStarted = DateTime.Now;

            // SetError stores the type so that GetActionInfo can report it, for example NoLight.
            ScanErrorType error = m_Controller.CheckHW(HWTestContextType.LaneStart);
            if (error != ScanErrorType.OK)
            {
                SetError(error);
                return false;
            }

            // Records the light engine temperature at lane start.
            m_Model.m_TempInit = m_Controller.Scanner.LightEngineGetTemperature();

            // Dark noise is measured only when the scan logic enables dark images; a failure ends
            // the lane with the image controller's error.
            if (Settings.ScanLogic.UseDarkImage)
            {
                m_Logger.LogInfoMSG("Camera", "Measuring dark noise...");
                if (m_Controller.ImageController.MeasureDarkNoise() != IRESULT.OK)
                {
                    m_Error = m_Controller.ImageController.Error;
                    return false;
                }
            }

            // Prepares the surface controller for this lane's physical index; a failure is also
            // logged under "SPF".
            if (!m_SurfaceController.Initialize(m_Model.m_PhysicalIndex))
            {
                m_Error = m_SurfaceController.Error;
                m_Logger.LogInfoMSG("SPF", "Error: " + m_Error);
                return false;
            }

            // Error if the simulation file is missing
            if (Settings.Config.Settings.SimulateIP > 0 && Settings.Config.Settings.SimulateHW > 0 && Settings.Config.Simulation.ReuseMtx.Enabled)
            {
                // With both simulation flags and ReuseMtx enabled, the per-lane matrix file must
                // exist. The error message shows the pseudo path, not the real one.
                string fileName = Settings.Config.Simulation.ReuseMtx.GetFullFilePath(lane.m_SampleNumber);
                if (!File.Exists(fileName))
                {
                    m_Error = "Simulation file is missing: " + Settings.Config.Simulation.ReuseMtx.GetPseudoFullFilePath(lane.m_SampleNumber);
                    return false;
                }
            }

            // Initiates the Real-Time Feedback thread 
            try
            {
                // A new worker is created for each lane. Its FQ threshold comes from the minimum
                // good focus quality.
                m_FeedbackWorker = new NanoFeedbackWorker();
                m_FeedbackWorker.FQThreshold = Settings.Fov.MinGoodFQ;
                // Full simulation is on only when both SimulateIP and SimulateHW are above 0.
                m_FeedbackWorker.SimulateAll = Settings.Config.Settings.SimulateIP > 0 && Settings.Config.Settings.SimulateHW > 0;
                // Started before the loop, because ProcessPreviousFOV and PostWork rely on the
                // worker running.
                m_FeedbackWorker.Start();

                // Create empty FOV raw file
                NanoFileHelper.CreateEmptyFile(Settings.Folders.Scan + "\\" + LaneTag + "_F0" + NanoScanConstants.ExtDotRawImageFile);

                // The inner loop does the per-FOV work; its result becomes the lane result unless
                // the worker later reports an error.
                result = ScanLane();
            }
            catch (Exception ex)
            {
                // Any exception is turned into a false result, and its stack trace is logged.
                result = false;
                m_Error = "Unhandled lane level exception: " + ex.Message;
                m_Logger.LogInfoMSG("StackTrace", ex.StackTrace);
            }
            finally
            {
                // The lane is marked scanned whether the scan succeeded or failed.
                lane.m_Scanned = true;
                // The worker is stopped before its error state is read below, so errors from FOVs
                // still in progress are caught.
                m_FeedbackWorker.Stop(5000);    // Wait until the thread has terminated

                // Check to see if errors occurred in the feedback thread
                if (m_FeedbackWorker.ErrorState)
                {
                    // A worker error overrides an otherwise successful result.
                    m_Error = m_FeedbackWorker.Error;
                    result = false;
                }

                // Place one empty FOV.raw file on Scan folder to mark the end of the lane
                NanoFileHelper.CreateEmptyFile(Settings.Folders.Scan + "\\" + LaneTag + "_F00" + NanoScanConstants.ExtDotRawImageFile);

                // Log all of the info collected about this lane's scan
                m_Logger.LogLaneStats(m_Model);
                // Writes out any XYZ lines still buffered for this lane.
                m_Logger.FlushXYZ();
            }

            return result;
        }

        /// <summary>
        /// Ends with true when MoveNext returns null or when FovCount captures are reached. It
        /// returns false on a stop from the surface controller, a Z failure, a capture failure, a
        /// missing feedback result or cancellation. While a density check is pending and enabled,
        /// the check runs at the first FOV of each block.
        /// </summary>
        private bool ScanLane()
        {
            int captureCounter = 0;
            // Registration lets Apply receive the processed-FOV events that the density check
            // waits for.
            m_Controller.RegisterForFovEvents(this);

            // Loop until all the FOVs have been captured OR an error occurs
            LaneFov fov = null;
            m_Logger.LogInfoMSG(string.Format("Starting scan of {0}_L{1}", CartridgeTag, m_Model.m_SampleNumber));
            // MoveNext hands out FOVs in scan order and returns null when none remain.
            while ((fov = m_SurfaceController.MoveNext()) != null)
            {
                fov.Name = DetermineFovName(fov.ID);

                // Determine if scanning should continue
                if (!m_SurfaceController.ContinueScanning())
                {
                    // The surface controller's stop reason is copied so that GetActionInfo can
                    // report it.
                    m_ErrorType = m_SurfaceController.ErrorType;
                    m_Error = m_SurfaceController.Error;
                    return false;
                }

                // Determine the best Z position for this FOV
                if (!m_SurfaceController.DetermineBestZ(fov))
                {
                    m_Error = m_SurfaceController.Error;
                    return false;
                }

                // nextPos is a proxy for the future XY position during image capture.
                NanoCoordinate nextPos = m_SurfaceController.GetNextPos();
                // With no next position, the current coordinates are passed as the next position.
                if (nextPos == null)
                    nextPos = new NanoCoordinate(fov.Coords);

                // Capture the images of this FOV
                NanoFeedbackInput fbInput = ProcessCAP(fov, nextPos);
                if (fbInput == null)
                    return false;
                // Counts captured FOVs. The previous FOV's result is collected before this FOV is
                // posted, so the worker handles FOV n-1 while FOV n is being captured.
                captureCounter += 1;

                // Report of the previous FOV in the results queue
                if (!ProcessPreviousFOV(fov.ID))
                    return false;

                // Post the captured FOV to the feedback worker
                m_FeedbackWorker.PostWork(fbInput);

                // At FOV IDs chosen by the time logic, the time estimates are recalculated.
                if (m_Controller.TimeLogic.IsTimeForRefinement(fov.ID))
                {
                    m_Controller.TimeLogic.UpdateEstimates();
                }

                // Check if the done counting
                if (captureCounter >= m_Model.FovCount)
                    break;

                // Determine if the scan has been cancelled
                if (m_Controller.ScanTask.m_CancellationPending)
                    return false;

                // Check the spot density at the start of each block
                if (m_SurfaceController.IsFirstFovOfBlock() && m_SpotDensityCheckPending && Settings.Config.SpotDensityOffset.Enabled)
                    HandleDensityCheck(captureCounter, fov);
            }

            // Success is m_SurfaceController.MoveNext() returned null
            return true;
        }
        /// <summary>
        /// Appends one CSV row with the blue, green and red LED temperatures for a FOV. Any
        /// exception, including I/O failures, is swallowed.
        /// </summary>
        private void RecordLedTemps(LaneFov fov)
        {
            try
            {
                double tempBlue;
                double tempGreen;
                double tempRed;

                // The result decides below whether numbers or "Err" markers are written.
                IRESULT resultTemps = m_Controller.Scanner.LightEngineGetTemperature(out tempBlue, out tempGreen, out tempRed);

                // Fixed log path; the file is created with a header on first use.
                string filename = @"C:\TalviTo\nCounter\LogData\LedTemperatures.csv";
                FileInfo fInfo = new FileInfo(filename);
                StreamWriter writer = null;
                // The header is written only when the file is created; later calls append rows.
                if (!fInfo.Exists)
                {
                    writer = fInfo.CreateText();
                    writer.WriteLine("Date, CartID, LaneID, FovID, TempB, TempG, TempR");
                }
                else
                {
                    writer = new StreamWriter(fInfo.FullName, append: true);
                }
                writer.Write("{0}, ", m_Model.m_CartInfo.Date);
                writer.Write("{0}, ", m_Model.m_CartInfo.CartridgeID);
                writer.Write("{0}, ", m_Model.m_SampleNumber);
                writer.Write("{0}, ", fov.ID);

                if (resultTemps == IRESULT.OK)
                {
                    writer.Write("{0:0.00}, ", tempBlue);
                    writer.Write("{0:0.00}, ", tempGreen);
                    writer.Write("{0:0.00}", tempRed);
                }
                else
                {
                    // Placeholders keep the same number of columns when the temperature read
                    // fails.
                    writer.Write("Err, Err, Err");
                }
                writer.WriteLine();

                writer.Close();

            }
            catch (Exception)
            {
                // ignore exception
            }
        }

        /// <summary>
        /// Stores the ScanErrorType and returns True if it indicates an error.
        /// </summary>
        /// <param name="errorType"></param>
        /// <returns></returns>
        private bool SetError(ScanErrorType errorType)
        {
            // Returns true for any error type ordered above OK; OK itself returns false.
            m_ErrorType = errorType;
            return (errorType > ScanErrorType.OK);
        }

        private ChannelColor ToFocusColor(NanoFocusAction focusAction)
        {
            // FocusEnd maps to the AutoFocus color and FocusStart to the RoughFocus color;
            // anything else maps to None.
            switch (focusAction)
            {
                case NanoFocusAction.FocusEnd:
                    return Settings.AutoFocus.Color;

                case NanoFocusAction.FocusStart:
                    return Settings.RoughFocus.Color;

                default:
                    return ChannelColor.None;
            }
        }

        private NanoFocusAction ToFocusAction(int checkerAction)
        {
            // Only Focus produces FocusEnd; None, Register and unknown values give None.
            NanoCheckerActions actions = (NanoCheckerActions)checkerAction;
            switch (actions)
            {
                case NanoCheckerActions.None:
                    return NanoFocusAction.None;

                case NanoCheckerActions.Register:
                    return NanoFocusAction.None;

                case NanoCheckerActions.Focus:
                    return NanoFocusAction.FocusEnd;

                default:
                    return NanoFocusAction.None;
            }
        }       

        public void Apply(TalviTo.nCounter.Pipeline.NanoFovProcessedEventArgs args)
        {
            // Keeps only the latest event; a newer event replaces one that has not yet been read.
            m_FovProcessedEventArgs = args;
        }
        /// <summary>
        /// Polls the stored event every 100 ms for up to 20 s. When the event's lane and FOV match,
        /// it returns the metrics and clears the slot; otherwise it returns null.
        /// </summary>
        private NanoFovMetrix WaitForDensityAnalysis(LaneFov fovNow)
        {
            int waitMsTotal = 0;
            int waitMsLoop = 100;
            while (true)
            {
                NanoFovMetrix metrix = null;
                
                // Events for other lanes or FOVs are left in place and do not end the wait.
                if (m_FovProcessedEventArgs != null)
                {
                    if (m_FovProcessedEventArgs.Tag.LaneID == m_Model.m_SampleNumber && 
                        m_FovProcessedEventArgs.Tag.FovID == fovNow.ID)
                    {
                        metrix = m_FovProcessedEventArgs.FovData;
                        m_FovProcessedEventArgs = null;
                        return metrix;
                    }
                }
                
                // Checked after each look, so about 200 sleeps happen before the timeout.
                if (waitMsTotal >= 20 * 1000) // 20 seconds
                    break;
                Thread.Sleep(waitMsLoop);
                waitMsTotal += waitMsLoop;
            }
            
            return null;
        }        

        /// <summary>
        /// Written by Apply and read and cleared by WaitForDensityAnalysis.
        /// </summary>
        private NanoFovProcessedEventArgs m_FovProcessedEventArgs; 
        /// <summary>
        /// Counts blocks skipped for density, compared against SkippedBlockLimit.
        /// </summary>
        private int m_SpotDensityBlocksSkipped = 0;
        /// <summary>
        /// Once false, ScanLane() runs no more density checks; it stays true after a skip, so the
        /// check repeats at the next block start.
        /// </summary>
        private bool m_SpotDensityCheckPending = true;
        /// <summary>
        /// Each early exit clears the pending flag. Only a skip leaves it set.
        /// </summary>
        private void HandleDensityCheck(int fovCaptured, LaneFov fovNow)
        {
            m_Logger.LogInfoMSG(String.Format("Start {0}", "MoveNextHandleDensityCheck"));
            if (m_SpotDensityBlocksSkipped >= Settings.Config.SpotDensityOffset.SkippedBlockLimit)
            {
                m_Logger.LogInfoMSG("Too many blocks already skipped: Continue normal scanning");
                m_SpotDensityCheckPending = false;
                return;
            }
            
            // Skipping is refused when the FOVs still available could not make up the count still
            // needed. For example, FovCount 280 with 100 captured needs 180; a maximum of 150
            // remaining stops the check.
            int fovCountRemaining = m_SurfaceController.DetermineMaxRemainingFovCount();
            if (fovCountRemaining < (m_Model.FovCount - fovCaptured))
            {
                m_Logger.LogInfoMSG("Too few FOV remaining: Continue normal scanning");
                m_SpotDensityCheckPending = false;
                return;
            }
            
            // Blocks the scan loop until the worker's analysis of this FOV arrives or 20 s pass.
            NanoFovMetrix metrix = WaitForDensityAnalysis(fovNow);
            if (metrix == null)
            {
                m_Logger.LogInfoMSG("Spot Density check timeout: Continue normal scanning");
                m_SpotDensityCheckPending = false;
                return;
            }

            int spotCount = NanoFovMetrix.GetSpotCountSum(metrix);
            // The spot count summed by GetSpotCountSum is divided by GetUmPerFov(). For example,
            // 1200 spots over a value of 400 gives 3.00.
            double spotDensity = spotCount / Settings.Config.Fov.GetUmPerFov();
            m_Logger.LogInfoMSG(String.Format("Spot Density is {0:0.00}", spotDensity));

            if (spotDensity < Settings.Config.SpotDensityOffset.SpotDensityThreshold)
            {
                m_SpotDensityCheckPending = false;
                m_Logger.LogInfoMSG("Spot Density is below threshold: Continue normal scanning");
                return;
            }

            // A dense FOV with registered data also marks the surface as found.
            if (!m_Model.m_SurfaceFound && metrix.Registered > 0)
                m_Model.m_SurfaceFound = true;

            // Plans the current block plus ExtraBlocksPerSkip more. For example, an extra count of
            // 2 plans 3 blocks, stopping early at SkippedBlockLimit.
            int blocksToSkip = 1 + Settings.Config.SpotDensityOffset.ExtraBlocksPerSkip;
            while(true)
            {
                // Skips the remainder of the current block and returns how many FOVs were skipped.
                int skippedFOV = m_SurfaceController.SkipRestOfBlock();
                m_Logger.LogInfoMSG(String.Format("Spot Density is above threshold: Skipped {0} FOV", skippedFOV));
                m_SpotDensityBlocksSkipped += 1;
                blocksToSkip -= 1;
                if (blocksToSkip <= 0 || m_SpotDensityBlocksSkipped >= Settings.Config.SpotDensityOffset.SkippedBlockLimit)
                    break;
                // Advances into the next block so that the next SkipRestOfBlock skips it; the
                // returned FOV is not used.
                m_SurfaceController.MoveNext();
            }
        }

        #endregion
    }
}
