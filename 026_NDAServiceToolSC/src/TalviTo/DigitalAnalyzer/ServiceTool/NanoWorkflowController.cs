using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

using TalviTo.IO;
using TalviTo.DigitalAnalyzer;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.Gen3.CC;


namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    //
    // class NanoWorkflowController
    //
    // Controller class for one or more workflows; supports workflow queueing.
    //
    public class NanoWorkflowController
    {
        // internal workflow helper object; provides all of the logical guts needed
        // to do work at an abstracted & single-threaded level
        private String m_Error = null;
        private NanoWorkflowPoster m_Poster = null;
        private NanoWorkflowHelper m_Helper = null;
        private NanoScanController m_ScanController = null;
        private NanoScanner m_Scanner = null;
        private NanoWorkflowLogicBase m_ActiveWorkflowLogic = null;

        /// <summary>
        /// Signature used with BeginInvoke to run DoWorkflow off the calling thread.
        /// </summary>
        private delegate void WorkflowAsyncHandler(NanoWorkflow options);

        //
        // NanoWorkflowController(...)
        //
        // Contructor for a workflow controller. In general, only one controller
        // should exist in an application at any given time.
        //
        public NanoWorkflowController(NanoScanController controller)
        {
            // initialize internal variables to something known
            m_ScanController = controller;
            m_Scanner = controller.GetNanoScanner();
            m_Poster = new NanoWorkflowPoster();
            m_Poster.OnReportCompletion = new SendOrPostCallback(WorkflowAsyncReportCompletion);
            m_Poster.OnReportMessage = new SendOrPostCallback(WorkflowAsyncReportMessage);
            m_Poster.OnReportImageChanged = new SendOrPostCallback(WorkflowAsyncReportImage);
            m_Poster.OnReportImageProcessed = new SendOrPostCallback(WorkflowAsyncReportImageProcessed);
            m_Poster.OnRequestInput = new SendOrPostCallback(WorkflowAsyncRequestInput);
            m_Poster.OnReportProgress = new SendOrPostCallback(WorkflowAsyncReportProgress);
            // These subscriptions forward scan-controller image and progress events through the
            // poster. For that reason the poster must exist before they are attached.
            m_ScanController.ScanImageChanged += new ScanImageChangedEventHandler(m_Poster.RelayImageChanged);
            m_ScanController.ScanProgressChanged += new ScanProgressChangedEventHandler(m_Poster.RelayProgressChanged);
            m_Error = null;
            // The helper is built last because it needs the fully wired poster.
            m_Helper = new NanoWorkflowHelper(m_Poster, controller.GetMainController());
        }

        //
        // Error
        //
        // Determine the last error enountered by this controller.
        //
        public String Error
        {
            get { return m_Error; }
        }

        //
        // IsBusy
        //
        // Determines whether or not this controller is currently handling a workflow request.
        // This is useful to query to determine if scanner actions need to be blocked to avoid
        // multithreaded problems in the underlying HID driver.
        public bool IsBusy
        {
            get { return m_Poster.IsBusy; }
        }

        //
        // CancellationPending
        //
        // Determines whether or not a cancellation has been requested. Rather than blindly
        // canceling the workflow, all parties with long-running activities should determine
        // when they're in a good/safe place to cancel and do so.
        //
        public bool CancellationPending
        {
            get { return m_Poster.CancellationPending; }
        }

        //
        // AssertHWSetup(...)
        //
        // Ensure that the downstream hardware is ready to do work. This will abort
        // on "fatal" exceptions and should filter out state where the workflow cannot
        // recover or proceed further.
        //
        private bool AssertHWSetup(NanoStatusInfo sInfo, NanoWorkflowType nWorkflowType)
        {
            // sInfo is the caller's shared status object. Each message overwrites its Value, and a
            // false return always follows a PostFailure.
            if (m_ScanController.GetSystemController().SystemIsReady() == IRESULT_CODE.FAIL)
            {
                sInfo.Value = String.Format("Cannot proceed: {0}.", m_Scanner.Error);
                m_Poster.PostFailure(sInfo);
                return (false);
            }

            ISTATE_CODE doorState = m_Helper.IsDoorOpen();
            // In this check the door counts as open when the system reports ISTATE_SYSTEM_HOME. An
            // unknown state also stops the workflow.
            if (doorState == ISTATE_CODE.ISTATE_SYSTEM_HOME)
            {
                sInfo.Value = String.Format("Door is open, please close the door.");
                m_Poster.PostFailure(sInfo);
                return false;
            }
            else if (doorState == ISTATE_CODE.ISTATE_UNKNOWN_STATE)
            {
                sInfo.Value = String.Format("Failed to query door status");
                m_Poster.PostFailure(sInfo);
                return false;
            }

            // Power cycling is the one hardware workflow allowed to proceed with the clamp open.
            if (nWorkflowType != NanoWorkflowType.PowerCycle)
            {
                if (!m_Helper.IsClampEngaged())
                {
                    sInfo.Value = String.Format("Clamp is open, please check system state and fix the problem.");
                    m_Poster.PostFailure(sInfo);
                    return (false);
                }
            }

            try
            {
                // The age is posted as info before the readiness test, so it appears in the log
                // even when the light engine is not ready. Exceptions from either call are turned
                // into a failure post and a false return.
                double age = m_Scanner.LightEngineGetAge();
                sInfo.Value = String.Format("Light engine age = {0:0.00}hrs", age);
                PostWorkflowInfo(sInfo);

                if (m_Scanner.LightEngineIsReady() == IRESULT.FAIL)
                {
                    sInfo.Value = String.Format("LightEngineIsReady: {0}", m_Scanner.Error);
                    m_Poster.PostFailure(sInfo);
                    return (false);
                }

                sInfo.Value = String.Format("Light engine is READY");
                PostWorkflowInfo(sInfo);
            }
            catch (Exception ex)
            {
                sInfo.Value = String.Format("Light engine setup failed: {0}", ex.Message);
                m_Poster.PostFailure(sInfo);
                return (false);
            }

            return (true);
        }

        //
        // IsWorkflowHWDependent(...)
        //
        // Determines if the workflow is dependent on hardware. In general, all workflows are.
        //
        private Boolean IsWorkflowHWDependent(NanoWorkflowType workflowType)
        {
            bool bHWDependent = (workflowType == NanoWorkflowType.AutoCalAdj ||
                workflowType == NanoWorkflowType.Search ||
                workflowType == NanoWorkflowType.UpdateWorkflowPositions);


            // True for every type except AutoCalAdj, Search and UpdateWorkflowPositions, which run
            // without the hardware checks, the stage-limit message and the door call at the end of
            // DoWorkflow. A new workflow type is treated as hardware dependent unless it is added
            // to the list above.
            return (!bHWDependent);
        }

        //
        // LoadStage(...)
        //
        // Load the stage so that a consumable can be read into the system.
        //
        private Boolean LoadStage(NanoStatusInfo sInfo, NanoWorkflowType nWorkflowType)
        {
            try
            {
                sInfo.Value = String.Format("Loading stage...");
                PostWorkflowInfo(sInfo);

                // Readiness is checked before any stage motion, so no move is attempted on a
                // system that reports FAIL.
                if (m_ScanController.GetSystemController().SystemIsReady() == IRESULT_CODE.FAIL)
                {
                    sInfo.Value = String.Format("Cannot proceed: {0}.", m_Scanner.Error);
                    m_Poster.PostFailure(sInfo);
                    return (false);
                }

                // The stage is moved to the safe position first. A FAIL result stops loading and
                // posts the scanner's error.
                if (m_Scanner.MoveToSafePosition() == IRESULT.FAIL)
                {
                    sInfo.Value = String.Format("Failed to move stage to safe position: {0}", m_Scanner.Error);
                    m_Poster.PostFailure(sInfo);
                    return false;
                }

                // Type is set to Success on the shared status and stays so for any later post that
                // does not reset it.
                sInfo.Type = NanoStatusType.Success;
                sInfo.Value = String.Format("System is ready and door closed.");
                PostWorkflowInfo(sInfo);
            }
            catch (Exception ex)
            {
                sInfo.Value = String.Format("Loading stage failed: {0}", ex.Message);
                m_Poster.PostFailure(sInfo);
                return (false);
            }

            return (true);
        }

        //
        // PostWorkflowInfo(...)
        //
        // Handler to aggregate events together in an asynchronous fashion
        //
        internal void PostWorkflowInfo(NanoStatusInfo info)
        {
            m_Poster.PostInfo(info);
        }

        //
        // PostOperationComplete()
        //
        // Handle new messages coming in from the underlying controller.
        //
        private void PostOperationComplete()
        {
            
        }

        // handler for auto-calibration
        private NanoReturnState DoAutoCalibration(NanoWorkflow options)
        {
            NanoAutoCalLogic calLogic = new NanoAutoCalLogic(m_Helper);

            // The Do* handlers all follow one pattern. A new logic object is created per run, and
            // its Error is copied to m_Error only when the result is not Success.
            NanoReturnState retVal = calLogic.DoAutoCalibration(options, m_ScanController);
            if (retVal != NanoReturnState.Success)
                m_Error = calLogic.Error;

            return (retVal);
        }

        // handler for autocalibration adjustment
        private NanoReturnState DoAutoCalAdj(NanoWorkflow options)
        {
            NanoAutoCalAdjLogic autoCalAdjLogic = new NanoAutoCalAdjLogic(m_Helper);

            NanoReturnState retVal = autoCalAdjLogic.DoAutoCalAdj(options);
            if (retVal != NanoReturnState.Success)
                m_Error = autoCalAdjLogic.Error;

            return (retVal);
        }

        // Function to perform the barcode read workflow operation
        private NanoReturnState DoBarcodeRead(NanoWorkflow options)
        {
            NanoBarcodeReadLogic barcodeLogic = new NanoBarcodeReadLogic(m_Helper);

            NanoReturnState retVal = barcodeLogic.DoBarcodeRead(options);
            if (retVal != NanoReturnState.Success)
                m_Error = barcodeLogic.Error;

            return (retVal);
        }

        // Function to perform the bottle barcode read workflow operation
        private NanoReturnState DoBottleBarcodeRead(NanoWorkflow options)
        {
            NanoBottleReadLogic bottleReadLogic = new NanoBottleReadLogic(m_Helper);

            NanoReturnState retVal = bottleReadLogic.DoBarcodeRead(options);
            if (retVal != NanoReturnState.Success)
                m_Error = bottleReadLogic.Error;

            return (retVal);
        }

        // Function to perform the flatness measurement workflow operation
        private NanoReturnState DoFlatness(NanoWorkflow options)
        {
            NanoFlatnessLogic flatnessLogic = new NanoFlatnessLogic(m_Helper);

            NanoReturnState retVal = flatnessLogic.DoFlatness(options);
            if (retVal != NanoReturnState.Success)
                m_Error = flatnessLogic.Error;

            return (retVal);
        }

        // Function to perform the flatness scan operation
        private NanoReturnState DoFlatnessScan(NanoWorkflow options)
        {
            NanoFlatnessScanLogic flatnessScanLogic = new NanoFlatnessScanLogic(m_Helper);

            NanoReturnState retVal = flatnessScanLogic.DoFlatnessScan(options);
            if (retVal != NanoReturnState.Success)
                m_Error = flatnessScanLogic.Error;

            return (retVal);
        }

        // Function to perform the lane centers operation
        private NanoReturnState DoLaneCenters(NanoWorkflow options)
        {
            NanoLaneCentersLogic laneCentersLogic = new NanoLaneCentersLogic(m_Helper);
            // Registered so that WorkflowAsyncCancel can reach this logic object directly. The
            // finally block in DoWorkflow clears it once the run ends.
            m_ActiveWorkflowLogic = laneCentersLogic;

            NanoReturnState retVal = laneCentersLogic.DoLaneCenters(options);
            if (retVal != NanoReturnState.Success)
                m_Error = laneCentersLogic.Error;

            return (retVal);
        }

        // Measure the PMT dark noise
        private NanoReturnState DoMeasureDarkNoise(NanoWorkflow options)
        {
            NanoDarkNoiseLogic darkNoiseLogic = new NanoDarkNoiseLogic(m_Helper);
            NanoReturnState retVal = darkNoiseLogic.DoMeasureDarkNoise(options);
            if (retVal != NanoReturnState.Success)
                m_Error = darkNoiseLogic.Error;
            return retVal;
        }

        // Measure the R/G/B/... offsets
        private NanoReturnState DoMeasureOffsets(NanoWorkflow options)
        {
            NanoOffsetsLogic offsetsLogic = new NanoOffsetsLogic(m_Helper);
            NanoReturnState retVal = offsetsLogic.DoMeasureOffsets(options);
            if (retVal != NanoReturnState.Success)
                m_Error = offsetsLogic.Error;
            return retVal;
        }

        // Function to perform the power measurement workflow operation
        private NanoReturnState DoMeasurePower(NanoWorkflow options)
        {
            NanoMeasurePowerLogic measurePowerLogic = new NanoMeasurePowerLogic(m_Helper);

            NanoReturnState retVal = measurePowerLogic.DoMeasurePower(options);
            if (retVal != NanoReturnState.Success)
                m_Error = measurePowerLogic.Error;

            return (retVal);
        }

        // Function to measure a background sample
        private NanoReturnState DoMeasureBackground(NanoWorkflow options)
        {
            NanoBackgroundLogic backgroundLogic = new NanoBackgroundLogic(m_Helper);

            NanoReturnState retVal = backgroundLogic.DoMeasureBackground(options);
            if (retVal != NanoReturnState.Success)
                m_Error = backgroundLogic.Error;

            return (retVal);
        }

        // Function to perform the power cycle workflow operation
        private NanoReturnState DoPowerCycle(NanoWorkflow options)
        {
            NanoPowerCycleLogic powerCycleLogic = new NanoPowerCycleLogic(m_Helper);

            NanoReturnState retVal = powerCycleLogic.DoPowerCycle(options);
            if (retVal != NanoReturnState.Success)
                m_Error = powerCycleLogic.Error;

            return (retVal);
        }

        // Function to perform the profile led temp operation
        private NanoReturnState DoProfileLedTemp(NanoWorkflow options)
        {
            NanoProfileLedTempLogic profileLedTempLogic = new NanoProfileLedTempLogic(m_Helper);

            NanoReturnState retVal = profileLedTempLogic.DoProfileLedTemp(options);
            if (retVal != NanoReturnState.Success)
                m_Error = profileLedTempLogic.Error;

            return (retVal);
        }

        // Function to perform the scan from cdf operation
        private NanoReturnState DoScanFromCDF(NanoWorkflow options)
        {
            NanoScanLogic scanLogic = new NanoScanLogic(m_Helper);

            NanoReturnState retVal = scanLogic.DoScan(options, m_ScanController);
            if (retVal != NanoReturnState.Success)
                m_Error = scanLogic.Error;

            return (retVal);
        }

        // Function to perform the search operation
        private NanoReturnState DoSearch(NanoWorkflow options)
        {
            NanoSearchLogic searchLogic = new NanoSearchLogic(m_Helper);

            NanoReturnState retVal = searchLogic.DoSearch(options);
            if (retVal != NanoReturnState.Success)
                m_Error = searchLogic.Error;

            return (retVal);
        }

        // Function to perform the uniformity test operation
        private NanoReturnState DoUniformityTest(NanoWorkflow options)
        {
            NanoUniformityTestLogic uniformityTestLogic = new NanoUniformityTestLogic(m_Helper);

            NanoReturnState retVal = uniformityTestLogic.DoUniformityTest(options);
            if (retVal != NanoReturnState.Success)
                m_Error = uniformityTestLogic.Error;

            return (retVal);
        }

        // Update workflow positions based on a PB scan from the factory
        private NanoReturnState DoUpdateWorkflowPositions(NanoWorkflow options)
        {
            NanoUpdatePositionsLogic updatePositionsLogic = new NanoUpdatePositionsLogic(m_Helper);

            NanoReturnState retVal = updatePositionsLogic.DoUpdateWorkflowPositions(options);
            if (retVal != NanoReturnState.Success)
                m_Error = updatePositionsLogic.Error;

            return (retVal);
        }

        //
        // Read(...)
        //
        // This function is used to fill the NanoWorkflow options object with 
        // all the relevant parameters needed to execute the specified workflow.
        //
        public Boolean Read(NanoWorkflow options, NanoWorkflowType wType)
        {
            NanoWorkflowFile nwFile = new NanoWorkflowFile();

            // A null key means the workflow file could not supply a configuration. The file's
            // error text becomes this controller's Error, and options keeps the null key.
            options.WorkflowConfigKey = nwFile.Read(wType);

            if (options.WorkflowConfigKey == null)
            {
                m_Error = nwFile.Error;
                return false;
            }

            return true;
        }

        //
        // DoWorkflow(...)
        //
        // This async function is used to actually perform workflow
        // operations with a provided set of parameters.
        //
        private void DoWorkflow(NanoWorkflow options)
        {
            NanoReturnState retVal = NanoReturnState.Success;
            Exception error = null;
            bool bCanceled = false;

            // start by populating a status info structure with defaults
            options.Status.Name = options.WorkflowType.ToString();
            // Status is reused for every message in the run. Name stays the workflow type, while
            // Type and Value change from post to post.
            options.Status.Type = NanoStatusType.Default;

            try
            {
                // special casing some workflow types which don't need hardware
                // to proceed to control up-front whether we even need to ensure
                // that we have good HW status
                if (IsWorkflowHWDependent(options.WorkflowType))
                {
                    // Stage limits are posted before the hardware checks, so they are logged even
                    // when setup then fails.
                    options.Status.Value = "Stage Limits: " + NanoWorkflowHelper.ToLimitStr(m_Scanner.GetStageLimits());
                    PostWorkflowInfo(options.Status);
                }
                // AssertHWSetup has already posted its specific failure. A second, generic failure
                // is posted here for the workflow type.
                if (IsWorkflowHWDependent(options.WorkflowType) && !AssertHWSetup(options.Status, options.WorkflowType))
                {
                    error = new Exception(String.Format("Failed hardware setup for {0}", options.WorkflowType));
                    options.Status.Value = error.Message;
                    m_Poster.PostFailure(options.Status);
                    // Returning here still runs the finally block below, so the door call and the
                    // completion post happen even when hardware setup fails.
                    return;
                }

                // Setup to scan image based on options provided...
                if (options.WorkflowType == NanoWorkflowType.ZScan ||
                    options.WorkflowType == NanoWorkflowType.ZScanMulti ||
                    options.WorkflowType == NanoWorkflowType.ZStability ||
                    options.WorkflowType == NanoWorkflowType.FilterSettling)
                {
                    retVal = DoZScan(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.ZScanSteel)
                {
                    retVal = DoZScanSteel(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.ZScanQuartz)
                {
                    retVal = DoZScanQuartz(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.AutoCalibration)
                {
                    if (retVal == NanoReturnState.Success)
                    {
                        retVal = DoAutoCalibration(options);
                    }
                }
                else if (options.WorkflowType == NanoWorkflowType.AutoCalAdj)
                {
                    // apply the autocalibration values stored in an AutoCalXML file to the DA
                    retVal = DoAutoCalAdj(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.BarcodeRead)
                {
                    // Read consumables barcode.
                    retVal = DoBarcodeRead(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.BarcodeReadBottle)
                {
                    // Read barcode from bottle
                    retVal = DoBottleBarcodeRead(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.MeasureFlatness)
                {
                    // Perform a flatness measurement on the stage.
                    retVal = DoFlatness(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.FlatnessScan)
                {
                    // Perform a flatness scan on the stage.
                    retVal = DoFlatnessScan(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.LaneCenters)
                {
                    // Perform a determination of each lane center.
                    retVal = DoLaneCenters(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.MeasureBackground)
                {
                    // Measure the background response.
                    retVal = DoMeasureBackground(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.MeasureDarkNoise)
                {
                    // Measure dark noise.
                    retVal = DoMeasureDarkNoise(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.MeasureOffsets)
                {
                    // Measure offsets.
                    retVal = DoMeasureOffsets(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.MeasurePower)
                {
                    // Measure power
                    retVal = DoMeasurePower(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.PowerCycle)
                {
                    // power cycle the system
                    retVal = DoPowerCycle(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.ProfileLedTemp)
                {
                    // Profile LED operating temperature
                    retVal = DoProfileLedTemp(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.ScanFromCDF)
                {
                    // Scan an image based on a CDF
                    retVal = DoScanFromCDF(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.Search)
                {
                    // Perform an image search based on the provided config settings
                    retVal = DoSearch(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.UniformityTest)
                {
                    // Perform uniformity test based on the provided config settings
                    retVal = DoUniformityTest(options);
                }
                else if (options.WorkflowType == NanoWorkflowType.UpdateWorkflowPositions)
                {
                    // Update workflow positions
                    retVal = DoUpdateWorkflowPositions(options);
                }
                else
                {
                    // An unhandled type is reported as a normal failure through m_Error, not as an
                    // exception.
                    m_Error = String.Format("Workflow type {0} not supported", options.WorkflowType);
                    retVal = NanoReturnState.Failure;
                }

                if (retVal == NanoReturnState.Success)
                {
                    // Results are logged only on Success. Cancel and failure paths leave the
                    // system log untouched.
                    options.LogResults();
                    options.Status.Type = NanoStatusType.Success;
                    options.Status.Value = String.Format("Updated system log for workflow {0}", options.WorkflowType);
                    PostWorkflowInfo(options.Status);
                }
                else if (retVal == NanoReturnState.Cancel || CancellationPending)
                {
                    // A run counts as canceled when the logic returns Cancel or when the cancel
                    // flag was raised. A Failure or Exception result with the flag set is
                    // therefore reported as aborted, not failed.
                    bCanceled = true;
                    options.Status.Value = String.Format("{0} aborted by user", options.WorkflowType);
                    m_Poster.PostSpecial(options.Status);
                }
                else
                {
                    // m_Error carries the text set by the Do* handler for this run. It is not
                    // cleared between runs, so a path that fails without setting it shows the text
                    // of an earlier failure.
                    error = new Exception(String.Format("{0} failed: {1}", options.WorkflowType, m_Error));
                    options.Status.Value = error.Message;
                    m_Poster.PostFailure(options.Status);
                }
            }
            catch (Exception ex)
            {
                // An exception is not posted as a failure message. It reaches listeners only
                // through the Error of the completion args built in the finally block.
                error = new Exception(String.Format("WorkflowAsyncWorker: {0}", ex.Message));
                options.Status.Type = NanoStatusType.Failure;
                options.Status.Value = error.Message;
            }
            finally
            {
                // The completion is posted on every path, including early returns and exceptions,
                // so listeners of WorkflowCompleted always get exactly one notification per
                // accepted request.
                m_ActiveWorkflowLogic = null;


                // The door call is made for hardware-dependent types regardless of success, cancel
                // or exception. A false result is posted as a separate failure before the
                // completion.
                if (IsWorkflowHWDependent(options.WorkflowType) && !m_Helper.LockDoor(false))
                {
                    options.Status.Value = "Unable to lock door.";
                    m_Poster.PostFailure(options.Status);
                }
                // options is passed as user state, so completion listeners receive the same
                // object, with its final Status and results.
                AsyncCompletedEventArgs args = new AsyncCompletedEventArgs(error, bCanceled, options);
                m_Poster.PostAsyncOperationComplete(args);
            }
        }

        // Z-scanning workflow type (includes zscan, multi, stability, filter settling)
        private NanoReturnState DoZScan(NanoWorkflow options)
        {
            try
            {
                NanoReturnState retVal = NanoReturnState.Success;

                // based on the settings in NanoWorkflow, make some key decisions for ZScan
                if (options.WorkflowType == NanoWorkflowType.ZScan ||
                    options.WorkflowType == NanoWorkflowType.ZStability)
                {
                    // ZScan and ZStability share the single-channel path and ZScanOptions.
                    // ZScanMulti and FilterSettling share the four-channel path, each with its own
                    // config and start position.
                    retVal = ZScanSingleChannel(options, options.ZScanOptions, options.ZScanOptions.InitialPosition);
                }
                else if (options.WorkflowType == NanoWorkflowType.ZScanMulti)
                {
                    retVal = ZScanFourChannel(options, options.ZScanOptionsMulti, options.ZScanOptionsMulti.InitialPosition);
                }
                else if (options.WorkflowType == NanoWorkflowType.FilterSettling)
                {
                    retVal = ZScanFourChannel(options, options.FilterSettlingConfig, options.FilterSettlingConfig.InitialPosition);
                }
                else
                {
                    retVal = NanoReturnState.Failure;
                    m_Error = "Invalid ZScan combination.";
                }

                return retVal;
            }
            catch (Exception e)
            {
                // Exceptions here are turned into NanoReturnState.Exception. DoWorkflow reports
                // that as a failure unless a cancel is pending.
                m_Error = String.Format("DoZScan exception: {0}", e.Message);
                return NanoReturnState.Exception;
            }
        }

        // zscan for a steel VMS file
        private NanoReturnState DoZScanSteel(NanoWorkflow options)
        {
            NanoZScanSteelLogic zScanSteelLogic = new NanoZScanSteelLogic(m_Helper);

            NanoReturnState retVal = zScanSteelLogic.DoZScanSteel(options);
            if (retVal != NanoReturnState.Success)
                m_Error = zScanSteelLogic.Error;

            return (retVal);
        }

        // zscan for a quartz VMS file
        private NanoReturnState DoZScanQuartz(NanoWorkflow options)
        {
            NanoZScanQuartzLogic zScanQuartzLogic = new NanoZScanQuartzLogic(m_Helper);

            NanoReturnState retVal = zScanQuartzLogic.DoZScanQuartz(options);
            if (retVal != NanoReturnState.Success)
                m_Error = zScanQuartzLogic.Error;

            return (retVal);
        }

        // zscan, multichannel
        private NanoReturnState ZScanFourChannel(NanoWorkflow options, INanoZScanConfigMulti config, NanoCoordinate pos)
        {
            NanoZScannerMulti zScanner = new NanoZScannerMulti(options, m_Helper);

            zScanner.SetupFolders();
            zScanner.CreateFourChannelLog();
            zScanner.Scorer = new NanoSingleChannelScorer();

            // The position number posted here is always 1.
            options.Status.Value = String.Format("Starting scan at position #{0}", 1);
            m_Poster.PostInfo(options.Status);

            // On any non-Success result the scanner's error text is copied into m_Error for
            // DoWorkflow's failure message.
            NanoReturnState retVal = zScanner.Scan(config, pos);
            if (retVal != NanoReturnState.Success)
                m_Error = zScanner.Error;

            return (retVal);
        }

        // zscan, singlechannel
        private NanoReturnState ZScanSingleChannel(NanoWorkflow options, INanoZScanConfigSingle config, NanoCoordinate pos)
        {
            NanoZScannerSingle zScanner = new NanoZScannerSingle(options, m_Helper);

            zScanner.SetupFolders();
            zScanner.CreateLogFile("1Channel");
            // The column header is written before scanning starts, so the log has a header even
            // when the scan fails at once.
            zScanner.LogFile.Append("Plane,ZPos,AvgInt,NW,NE,SE,SW,");
            zScanner.Scorer = new NanoSingleChannelScorer();

            options.Status.Value = String.Format("Starting scan at position #{0}", 1);
            m_Poster.PostInfo(options.Status);

            NanoReturnState retVal = zScanner.Scan(config, pos);
            if (retVal != NanoReturnState.Success)
                m_Error = zScanner.Error;

            return (retVal);
        }

        //
        //  APIs for making a workflow request on top of the ServiceTool.
        //

        //
        // WorkflowAsync(...)
        //
        // Make a workflow request on top of the ServiceTool.
        //
        public bool WorkflowAsync(NanoWorkflow options)
        {
            // Only one workflow may run at a time. Here true means "accepted"; the outcome comes
            // later through the events.
            if (m_Poster.IsBusy)
            {
                m_Error = "Cannot perform workflows concurrently (workflow already in-progress)";
                return (false);
            }

            if (m_Helper.Controller == null)
            {
                // A helper without a controller means startup did not complete. Accepting the
                // request then would fail later, on the worker thread.
                m_Error = "Cannot perform workflows after a failed startup (improperly linked NanoWorkflowHelper)";
                return (false);
            }

            // The async operation is created before the worker starts, so the poster is ready
            // before DoWorkflow posts its first message.
            m_Poster.CreateAsyncOperation();
            WorkflowAsyncHandler d = new WorkflowAsyncHandler(DoWorkflow);
            // BeginInvoke runs DoWorkflow on a thread-pool thread and returns at once. The result
            // arrives later through WorkflowCompleted, not through this return value.
            d.BeginInvoke(options, null, null);
            return (true);
        }

        //
        // WorkflowAsyncCancel(...)
        //
        // Cancel an active workflow request.
        //
        public void WorkflowAsyncCancel()
        {
            // Only DoLaneCenters assigns m_ActiveWorkflowLogic in this class, so only that
            // workflow gets a direct CancelAsync. Every other workflow relies on the poster flag,
            // which is raised only while a workflow is busy and is ignored otherwise.
            if (m_ActiveWorkflowLogic != null)
            {
                m_ActiveWorkflowLogic.CancelAsync();
            }
            else if (m_Poster.IsBusy)
            {
                m_Poster.CancellationPending = true;
            }
        }

        //
        // WorkflowAsyncPause(...)
        //
        // Pause an active workflow request.
        //
        public void WorkflowAsyncPause()
        {
            // Only the flag is set. Pausing takes effect when the running logic checks it.
            m_Poster.PausePending = true;
        }


        //
        // WorkflowAsyncResume(...)
        //
        // Resume an active workflow request.
        //
        public void WorkflowAsyncResume(NanoInputResponse response)
        {
            // The response is stored before the resume flag is raised, so a worker reacting to the
            // flag already finds the response in place.
            m_Poster.InputResponse = response;
            m_Poster.ResumePending = true;
        }

        //
        // WorkflowProgressChanged
        //
        // This event is raised when notification is sent saying that the progress
        // of this controller's workflow has changed.
        //
        public event ProgressChangedEventHandler WorkflowProgressChanged;
        private void WorkflowAsyncReportProgress(object state)
        {
            // If state is not of the expected args type, listeners are still called, with null
            // args. The same applies to the other relay handlers below.
            ProgressChangedEventArgs e = state as ProgressChangedEventArgs;
            if (WorkflowProgressChanged != null)
                WorkflowProgressChanged(this, e);
        }

        //
        // WorkflowCompleted
        //
        // This event is raised when notification is sent saying that the
        // workflow request has been completed.
        //
        public event AsyncCompletedEventHandler WorkflowCompleted;
        private void WorkflowAsyncReportCompletion(object state)
        {
            // Runs through the poster's SendOrPostCallback. No event is raised when nothing is
            // subscribed, and the notification is dropped.
            AsyncCompletedEventArgs e = state as AsyncCompletedEventArgs;
            if (WorkflowCompleted != null)
                WorkflowCompleted(this, e);
        }

        //
        // WorkflowImageChanged
        //
        // This event is raised when there's a change in the system's image
        // source
        //
        public event ScanImageChangedEventHandler WorkflowImageChanged;
        private void WorkflowAsyncReportImage(object state)
        {
            ScanImageChangedEventArgs e = state as ScanImageChangedEventArgs;            
            if (WorkflowImageChanged != null)
                WorkflowImageChanged(this, e);
        }

        //
        // WorkflowImageProcessed
        //
        // This event is raised when an image from the workflow has been processed
        //
        public event ScanImageProcessedEventHandler WorkflowImageProcessed;
        private void WorkflowAsyncReportImageProcessed(object state)
        {
            ScanImageProcessedEventArgs e = state as ScanImageProcessedEventArgs;
            if (WorkflowImageProcessed != null)
                WorkflowImageProcessed(this, e);
        }

        //
        // WorkflowMessageChanged
        //
        // This event is raised when the message from this controller's
        // workflow has changed.
        //
        public event ProgressChangedEventHandler WorkflowMessageChanged;
        private void WorkflowAsyncReportMessage(object state)
        {
            ProgressChangedEventArgs e = state as ProgressChangedEventArgs;
            if (WorkflowMessageChanged != null)
                WorkflowMessageChanged(this, e);
        }

        //
        // InputRequested
        //
        // This event is raised when notification is sent saying that the workflow
        // controller has requested user input from the attached listeners.
        //
        public event InputRequestedEventHandler InputRequested;
        private void WorkflowAsyncRequestInput(object state)
        {
            InputRequestedEventArgs e = state as InputRequestedEventArgs;
            if (InputRequested != null)
                InputRequested(this, e);
        }
    };

}
