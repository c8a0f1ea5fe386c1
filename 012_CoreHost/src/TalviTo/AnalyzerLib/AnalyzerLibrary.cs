/*
 * Gives a single shared entry point for an analyzer instrument. It creates and owns the sensors,
 * clamp, XYZ stage, camera, light engine, dichroic motor and optical power meter, and moves them
 * through a NotConnected, Connected and ReadyForUse lifecycle via Init, Start, Stop and Exit.
 * Acquire and AutoFocus sequence LED, dichroic, filter wheel, stage and camera calls per channel
 * or per z slice. Independent hardware waits overlap on tasks that share one scheduler and are
 * joined with configured timeouts. Each step reports a RESULT code, and the first non-success code
 * ends the operation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using nCounterHW.Shared.Types;

using SystemInterfaceBoardDriver.Concurrency;

using TalviTo.AnalyzerLib.Properties;
using TalviTo.Utility;

namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Only one instance exists, created by the private constructor and reached through Instance.
    /// Component properties are null until Init runs, so hardware methods need Init first and Start
    /// to reach ReadyForUse.
    /// </summary>
    public class AnalyzerLibrary
    {
        #region Member Variables
        /// <summary>
        /// Passed to the scheduler that runs every background task started in this class; Acquire
        /// starts at most three tasks at once, so the limit of 10 is not reached by the code shown.
        /// </summary>
        private const int MaxDegreeOfParallelism = 10;
        /// <summary>
        /// Wait between disabling and re-enabling camera power in ResetCamera: 5 * 1000 = 5000 ms.
        /// </summary>
        private const int CameraPowerCycleDelayInMilliseconds = 5 * 1000;

        /// <summary>
        /// Lifecycle states, in order. The constructor sets NotConnected, a successful Init sets
        /// Connected, a successful Start sets ReadyForUse, Stop returns to Connected and Exit
        /// returns to NotConnected.
        /// </summary>
        public enum FunctionalState
        {
            NotConnected,
            Connected,
            ReadyForUse
        }

        /// <summary>
        /// Gates LogDebug. When false, the z-position debug messages from AutoFocus are not
        /// written.
        /// </summary>
        private bool _logLowLevelIO;

        // _FunctionalState keeps track of the operating state of the library.
        private FunctionalState _FunctionalState;

        /// <summary>
        /// Per-step stopwatches indexed by the first argument of StartTimingAnalysis and
        /// StopTimingAnalysis. The constructor fills it with six entries, so valid indexes are 0 to
        /// 5. The code uses 1 to 3 in Acquire and AutoFocus and 4 to 5 in the post-acquisition
        /// helpers.
        /// </summary>
        private List<Stopwatch> _stopwatchList;
        private Stopwatch _stopwatchClientLevel;
        /// <summary>
        /// Every Task.Factory.StartNew call in this class passes this scheduler, so the overlapped
        /// dichroic, stage, filter wheel and camera work runs through it.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskScheduler _taskScheduler;

        /// <summary>
        /// Created by the type's static initializer, so the constructor runs once, the first time
        /// the type is used.
        /// </summary>
        private static readonly AnalyzerLibrary LibraryInstance = new AnalyzerLibrary();
        private ILog _logger = LogManager.GetLogger(typeof(AnalyzerLibrary)); 
        /// <summary>
        /// Static, so the application-configuration update in Init is attempted at most once per
        /// process. It is set before the update runs, so a later Init skips the update even if this
        /// attempt returned SETTINGS_UPDATE_FAILED.
        /// </summary>
        private static bool _AppConfigConsumed = false;

        /// <summary>
        /// Public and static, so any caller can change it for every user of the library. When
        /// false, IsCardJammed with filter set returns false without reading the sensor.
        /// </summary>
        public static bool checkCardJam = false;
        /// <summary>
        /// When true, each start of a client-level or per-step stopwatch is also logged at debug
        /// level.
        /// </summary>
        private bool m_LogStopwatchStart;
        #endregion

        #region Public Methods

        /// <summary>
        /// The public access to the AnalyzerLibrary singleton.
        /// </summary>
        public static AnalyzerLibrary Instance
        {
            // Always returns the same object built during static initialization; it does not
            // create a new one.
            get { return LibraryInstance; }
        }

        /// <summary>
        /// Init reads the simulating flags to decide which components are built in simulation mode.
        /// ResetCamera reads simulatingCamera, and the per-step timing methods read
        /// enableTimingAnalysis. libraryOptions must be assigned before Init, ResetCamera, Acquire
        /// or AutoFocus, or those reads throw NullReferenceException.
        /// </summary>
        public class LibraryOptions
        {
            public string clientName;
            public string logDir;
            public string dataDir;
            public bool suppressErrorDialogs;
            public bool suppressSimulateWarning;
            public bool simulatingBarcodeReader;
            public bool simulatingLightengine;
            public bool simulatingFilterWheel;
            public bool simulatingSensors;
            public bool simulatingClamp;
            public bool simulatingXYMotion;
            public bool simulatingZMotion;
            public bool simulatingCamera;
            public bool simulatingDichroic;
            public bool simulatingOPM;
            public bool enableTimingAnalysis;
        }

        /// <summary>
        /// Set by the client before Init. It is read at each use, so a later change to
        /// enableTimingAnalysis affects timing logging right away.
        /// </summary>
        public LibraryOptions libraryOptions { get; set; }

        /// <summary>
        /// The component properties below have private setters and are assigned only in Init. They
        /// stay null until Init reaches them, and an Init that fails part-way leaves the later ones
        /// unassigned.
        /// </summary>
        public SensorManager sensors { get; private set; }
        public Clamp clamp { get; private set; }
        public XYZTable xyzTable { get; private set; }
        public LightEngine lightEngine { get; private set; }
        public Camera camera { get; private set; }
        public DichroicMotor dichroicMotor { get; private set; }
        public OpticalPowerMeter opticalPowerMeter { get; private set; }


        // Returns the library version.
        public string version
        {
            // Reads the version from the assembly containing this class, not from the host
            // application.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        // 
        // Drawer-related API methods...
        //
        internal static RESULT LoadDrawerTaskRESULT = RESULT.SUCCESS;

        /// <summary>
        /// Maps the door sensor reading to drawer codes: closed gives DRAWER_CLOSED and open gives
        /// DRAWER_OPEN. A failing sensor read returns the sensor's own code unchanged. The sensors
        /// object must exist, so Init must have created it.
        /// </summary>
        public RESULT IsDrawerOpen()
        {
            bool isClosed;

            var theResult = IsDoorClosed(out isClosed);

            if (theResult == RESULT.SUCCESS)
            {
                if (isClosed)
                {
                    return RESULT.NTCO_ANALYZERLIB_DRAWER_CLOSED;
                }

                return RESULT.NTCO_ANALYZERLIB_DRAWER_OPEN;
            }

            return theResult;
        }

        /// <summary>
        /// Field initializers run before this body, so _logger is already available for the first
        /// log line.
        /// </summary>
        private AnalyzerLibrary()
        {
            _logger.Info("Creating analyzer library.");
            // Six stopwatches cover indexes 0 to 5. A timing call with an index of 6 or more
            // throws ArgumentOutOfRangeException, but only while enableTimingAnalysis is on.
            _stopwatchList = new List<Stopwatch>
                   {
                      new Stopwatch(),
                      new Stopwatch(),
                      new Stopwatch(),
                      new Stopwatch(),
                      new Stopwatch(),
                      new Stopwatch()
                   };
            _stopwatchClientLevel = new Stopwatch();

            _FunctionalState = FunctionalState.NotConnected;
            // Every task in Acquire, PerformPostAcquisitionTasks and InitializeChannel is queued
            // on this scheduler.
            _taskScheduler = new LimitedConcurrencyLevelTaskScheduler(MaxDegreeOfParallelism);
        }

        /// <summary>
        /// Returns the same fixed text for every code; the argument is not read.
        /// </summary>
        public static string GetErrorDescription(RESULT result)
        {
            return "Error descriptions are unavailable.";
        }

        /// <summary>
        /// Combined XY move timeout, the larger of the two axis settings. For example, X = 3000 ms
        /// and Y = 4500 ms gives 4500 ms. Acquire uses it as the wait limit for post-acquisition
        /// work, and PerformPostAcquisitionTasks uses it for the final stage wait.
        /// </summary>
        private int GetXYMoveTimeoutMS()
        {
            int xMoveTimeoutMS = Settings.Default.XStageMoveTimeoutMs;
            int yMoveTimeoutMS = Settings.Default.YStageMoveTimeoutMs;

            int xyMoveTimeoutMS = Math.Max(xMoveTimeoutMS, yMoveTimeoutMS);
            return xyMoveTimeoutMS;
        }

        /// <summary>
        /// Captures one image per entry in camera.acquireParams.channelParams, writing each into
        /// results.channelResultsList at the same index, so that list needs at least as many
        /// entries as there are channels. x, y and z are where the stage moves after the last
        /// channel. Success needs every step to succeed, including the AcquireFinish run in the
        /// finally block.
        /// </summary>
        public RESULT Acquire(double x, double y, double z, AcquireResults results)
        {
            RESULT result = RESULT.SUCCESS;
            // Guards AcquireFinish in the finally block so it runs only after AcquireInitialize
            // has succeeded. An earlier failure returns without touching the camera's acquisition
            // state.
            bool acquireFinishRequired = false;

            try
            {
                StartTimingAnalysisClientLevel("library.Acquire()");

                // Change dichroic according to the channel 0 in the acquire params
                StartTimingAnalysis(1, "dichroicMotor.StartMoveTo()");
                // Starts the dichroic move to channel 0 without waiting. The wait happens inside
                // the first loop iteration, overlapping with the z move and camera setup.
                result = dichroicMotor.StartMoveTo(camera.acquireParams.channelParams[0].ledColor);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }
                StopTimingAnalysis(1, "dichroicMotor.StartMoveTo()");

                StartTimingAnalysis(1, "channel.loop.prereqs()");
                // Current z position, read before any channel offsets are applied. Every channel's
                // z target is this base plus its own zOffset, so offsets do not accumulate from
                // one channel to the next.
                var zBase = 0d;

                // The acquireParams.channelParams[x].zOffset parameter was originally intended for zstacking acquisitions, but currently does not
                // actually have a zstack implementation.  It was used by some of the optics demos during library debugging.  It continues to be
                // included to provide consistancy with the OpticsHarness and work with multi-image demos.
                result = xyzTable.zAxis.Where(out zBase);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                // Starts the z move to channel 0's offset and sets its emission filter. The
                // returned code is not checked here. Any z-move error would surface in the first
                // iteration's stage wait.
                InitializeChannel(zBase, camera.acquireParams.channelParams[0]);

                StartTimingAnalysis(2, "camera.AcquireInitialize()");
                // Must succeed before the loop. After this point, every exit path goes through the
                // finally block that calls AcquireFinish.
                result = camera.AcquireInitialize();
                StopTimingAnalysis(2, "camera.AcquireInitialize()");
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                // AcquireFinish() is required once AcquireInitialize() has succeeded.
                acquireFinishRequired = true;

                StopTimingAnalysis(1, "channel.loop.prereqs()");

                // Loop though the channel list.
                for (int channel = 0; channel < camera.acquireParams.channelParams.Count; channel++)
                {
                    // The three pre-capture tasks run together: the dichroic settles, the z axis
                    // settles, and the camera is set up for this channel. Each lambda reads the
                    // shared loop variable channel, but the loop only advances after these and the
                    // later tasks of the iteration have completed.
                    var dichroicStartMoveTask = Task<RESULT>.Factory.StartNew(
                        () =>
                        {
                            StartTimingAnalysis(1, "dichroicMotor.WaitAfterMove()");
                            RESULT waitRESULT = dichroicMotor.WaitAfterMove();
                            StopTimingAnalysis(1, "dichroicMotor.WaitAfterMove()");
                            return waitRESULT;
                        }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    var xyzWaitTask = Task<RESULT>.Factory.StartNew(
                        () =>
                        {
                            StartTimingAnalysis(2, "xyzTable.WaitWithAxisSettlingDelays()");
                            RESULT waitRESULT = xyzTable.WaitWithAxisSettlingDelays(false, false, true);
                            StopTimingAnalysis(2, "xyzTable.WaitWithAxisSettlingDelays()");
                            return waitRESULT;
                        }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    var acquireSetupTask = Task<RESULT>.Factory.StartNew(
                        () =>
                        {
                            StartTimingAnalysis(3, "camera.AcquireSetup()");
                            RESULT setupRESULT = camera.AcquireSetup(channel);
                            StopTimingAnalysis(3, "camera.AcquireSetup()");
                            return setupRESULT;
                        }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    // One timeout, PreAcquireTimeoutMs, covers all three tasks together. On
                    // timeout the method returns without cancelling them. The results are then
                    // checked in a fixed order (dichroic, then stage, then camera setup), so the
                    // first failing one in that order is the code returned.
                    bool tasksCompletedBeforeTimeout = Task.WaitAll(new Task[] { dichroicStartMoveTask, xyzWaitTask, acquireSetupTask },
                                                                    Settings.Default.PreAcquireTimeoutMs);
                    if (!tasksCompletedBeforeTimeout)
                    {
                        _logger.Error("Timeout during channel 'pre-acquire' task execution.");
                        return RESULT.NTCO_ANALYZERLIB_PRETASK_TIMEOUT;
                    }

                    result = dichroicStartMoveTask.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("Dichroic Wait task failed - Result Code = {0}", result);
                        return result;
                    }

                    result = xyzWaitTask.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("XYZ Wait task failed - Result Code = {0}", result);
                        return result;
                    }

                    result = acquireSetupTask.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("Acquire setup task failed - Result Code = {0}", result);
                        return result;
                    }

                    // When ledIntensity is 0, do not call TurnOn.  The TurnOn code turns off LED bit prior to trying to turn
                    // on again.  CCD prescribes a intensity value that is 0 for one of shots in each block (expectation is
                    // that results are subtracted to compensate for ambient plus DPB ambient. 
                    // Importantly, CCD only prescribed normalized brightness >= 100 (prior to drift correction) which is the
                    // denominator in the DPB ambient subtraction. 
                    if (camera.acquireParams.channelParams[channel].ledIntensity > 0)
                    {
                        StartTimingAnalysis(1, "lightEngine.TurnOn()");
                        result = lightEngine.TurnOn(camera.acquireParams.channelParams[channel].ledColor);
                        StopTimingAnalysis(1, "lightEngine.TurnOn()");
                    }
                    // When ledIntensity is 0, TurnOn is skipped and result still holds the
                    // successful setup code, so this check passes and the capture runs with the
                    // LED off.
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("LED ON task failed - Result Code = {0}", result);
                        return result;
                    }

                    // The LED stays on only from TurnOn until CaptureImage returns, and TurnOff
                    // runs before the image is retrieved by AcquireWait.
                    StartTimingAnalysis(1, "camera.CaptureImage()");
                    result = camera.CaptureImage();
                    StopTimingAnalysis(1, "camera.CaptureImage()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    StartTimingAnalysis(1, "lightEngine.TurnOff()");
                    result = lightEngine.TurnOff();
                    StopTimingAnalysis(1, "lightEngine.TurnOff()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    // Last-minute delay to allow for camera wakeup prior to image image retrieval
                    Thread.Sleep(1);

                    // Starts the dichroic move to the next channel's LED color. After the last
                    // channel it wraps to channel 0. For example, with 3 channels, after channel 2
                    // nextChannel is 3, which becomes 0. The dichroic then ends in the same
                    // position Acquire starts from.
                    var dichroicFinishMoveTask = Task<RESULT>.Factory.StartNew(() =>
                    {
                        int nextChannel = channel + 1;
                        if (nextChannel >= camera.acquireParams.channelParams.Count)
                        {
                            nextChannel = 0;
                        }

                        StartTimingAnalysis(2, "dichroicMotor.StartMoveTo()");
                        RESULT syncDichroicMoveResult = dichroicMotor.StartMoveTo(camera.acquireParams.channelParams[nextChannel].ledColor);
                        StopTimingAnalysis(2, "dichroicMotor.StartMoveTo()");
                        return syncDichroicMoveResult;
                    }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    // Runs alongside the dichroic move. For any channel but the last, it prepares
                    // the next channel's z and filter. After the last channel, it moves the stage
                    // to x, y, z and restores channel 0's emission filter.
                    var performPostAcquisitionTasks = Task<RESULT>.Factory.StartNew(() =>
                        {
                            StartTimingAnalysis(3, "PerformPostAcquisitionTasks()");
                            RESULT postAcquisitionTasks = PerformPostAcquisitionTasks(channel, zBase, x, y, z);
                            StopTimingAnalysis(3, "PerformPostAcquisitionTasks()");
                            return postAcquisitionTasks;
                        }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    // The two tasks are waited separately: first the dichroic with
                    // PostAcquireTimeoutMs, then the post-acquisition work with the XY move
                    // timeout. Each gets its own limit, measured from when its own wait starts.
                    int dichroicAcquireCaptureTimeoutMS = Settings.Default.PostAcquireTimeoutMs;
                    tasksCompletedBeforeTimeout = Task.WaitAll(new Task[] { dichroicFinishMoveTask },
                                                                dichroicAcquireCaptureTimeoutMS);
                    if (!tasksCompletedBeforeTimeout)
                    {
                        _logger.Error("Timeout during channel 'post-acquire' task execution (dichroic).");
                        return RESULT.NTCO_ANALYZERLIB_POSTTASK_TIMEOUT;
                    }

                    result = dichroicFinishMoveTask.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("Dichroic Start Move task failed - Result Code = {0}", result);
                        return result;
                    }

                    int xyAcquireCaptureTimeoutMS = GetXYMoveTimeoutMS();
                    tasksCompletedBeforeTimeout = Task.WaitAll(new Task[] { performPostAcquisitionTasks },
                                                                xyAcquireCaptureTimeoutMS);
                    if (!tasksCompletedBeforeTimeout)
                    {
                        _logger.Error("Timeout during channel 'post-acquire' task execution (XYZ).");
                        return RESULT.NTCO_ANALYZERLIB_POSTTASK_TIMEOUT;
                    }

                    result = performPostAcquisitionTasks.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("Post-Acquisition tasks failed - Result Code = {0}", result);
                        return result;
                    }

                    StartTimingAnalysis(1, "camera.AcquireWait()");
                    // Collects the captured image result for this channel. This runs after the
                    // next channel's moves, so image retrieval overlaps the mechanical work.
                    result = camera.AcquireWait(results.channelResultsList[channel]);
                    StopTimingAnalysis(1, "camera.AcquireWait()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                }


                // Waits for the final wrap-around dichroic move to channel 0's color to finish
                // before Acquire returns.
                StartTimingAnalysis(1, "dichroicMotor.WaitAfterMove()");
                result = dichroicMotor.WaitAfterMove();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }
                StopTimingAnalysis(1, "dichroicMotor.WaitAfterMove()");
            }
            catch (Exception ex)
            {
                // Any exception, including a channelResultsList too short for the channel count,
                // becomes EXCEPTION. The finally block still runs AcquireFinish if initialization
                // had succeeded.
                _logger.Error(ex.Message);
                _logger.ErrorFormat("Stack Trace: {0}", ex.StackTrace);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }
            finally
            {
                // There may be cases where the acquisition does not run at all, such as card/wrong card load failure.
                // Need to ensure AcquireFinish() is run once after a successful AcquireInitialize().
                if (acquireFinishRequired)
                {
                    // When the try block completes normally, a failing AcquireFinish replaces
                    // SUCCESS as the returned code. After a return inside try or catch, the value
                    // chosen there is what the caller receives.
                    RESULT acquireFinishRESULT = camera.AcquireFinish();
                    if (result == RESULT.SUCCESS)
                    {
                        result = acquireFinishRESULT;
                    }
                }

                // Always logs the total duration at Info, whether enableTimingAnalysis is on or
                // off.
                StopTimingAnalysisClientLevel("library.Acquire()");
            }

            return result;
        }

        /// <summary>
        /// Steps the z axis from zMin in stepSize increments, captures and scores one image per
        /// slice, and records each slice's z and score in results. It then leaves the stage at the
        /// slice with the highest score. results.bestScoreIndex is -1 if no slice scored above
        /// double.MinValue.
        /// </summary>
        public RESULT AutoFocus(double zMin, double zMax, AutoFocusResults results)
        {
            RESULT result = RESULT.SUCCESS;
            bool afFinishRequired = false;

            try
            {
                StartTimingAnalysisClientLevel("library.AutoFocus()");

                // Tracks the z position of the slice being captured. Each slice's z is stored from
                // this value before capture.
                double zCurrent = zMin;

                //
                // Move image sensor to start of z-axis range ...
                //

                result = xyzTable.zAxis.StartMoveTo(zMin);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }
                // Logs the target zMin, not a measured position; the move has only been started.
                LogDebug("AF moved z to " + zCurrent.ToString("0.00") + " um.");

                // The emission filter and dichroic are set once for the whole sweep, since every
                // slice uses the same autoFocusParams colors.
                result = lightEngine.SetFilterColor(camera.autoFocusParams.emissionColor);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                result = dichroicMotor.StartMoveTo(camera.autoFocusParams.ledColor);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                result = camera.AutofocusInitialize();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                // Do not call AutofocusFinish() unless AutofocusInitialize was called successfully at least once.
                afFinishRequired = true;

                // Number of slices is the range divided by the step, rounded up. For example, zMin
                // = 0, zMax = 10 and stepSize = 3 give ceil(3.33) = 4 slices at z = 0, 3, 6 and 9.
                // A zero or negative range gives a count below 1, which returns INVALID_AF_REGION.
                // AutofocusFinish still runs because initialization has already succeeded.
                int sliceCount = (int)Math.Ceiling((zMax - zMin) / camera.autoFocusParams.stepSize);
                if (sliceCount < 1)
                {
                    return RESULT.NTCO_ANALYZERLIB_INVALID_AF_REGION;
                }

                // Replaces any previous slice array, so results from an earlier call are
                // discarded.
                results.sliceArray = new AFSliceResults[sliceCount];
                for (int i = 0; i < results.sliceArray.Length; i++)
                {
                    results.sliceArray[i] = new AFSliceResults();
                }

                //
                // Wait out the z-axis and dichroic moves started above and then start the focus iterations...
                //
                result = xyzTable.WaitWithAxisSettlingDelays(false, false, true);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }
                // Both waits finish before the first capture, so slice 0 is taken with the z axis
                // at zMin and the dichroic in position.
                result = dichroicMotor.WaitAfterMove();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                //
                // Now, move to step the image sensor through the configured z-axis range ...
                //
                double bestScore = double.MinValue;

                // Starts at -1 so the caller can tell that no slice was selected.
                results.bestScoreIndex = -1;
                // Each iteration captures, then starts the next z move before waiting on the
                // camera, then waits for the stage. The stage travel overlaps the camera's
                // processing of the previous image.
                for (int sliceIndex = 0; sliceIndex < sliceCount; sliceIndex++)
                {
                    results.sliceArray[sliceIndex].z = zCurrent;

                    StartTimingAnalysis(1, "camera.AutofocusSetup()");
                    result = camera.AutofocusSetup();
                    StopTimingAnalysis(1, "camera.AutofocusSetup()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    // As in Acquire, a zero ledIntensity skips TurnOn, so the slice is captured
                    // with the LED off.
                    if (camera.autoFocusParams.ledIntensity > 0)
                    {
                        StartTimingAnalysis(1, "lightEngine.TurnOn()");
                        result = lightEngine.TurnOn(camera.autoFocusParams.ledColor);
                        StopTimingAnalysis(1, "lightEngine.TurnOn()");
                        if (result != RESULT.SUCCESS)
                        {
                            return result;
                        }
                    }

                    StartTimingAnalysis(1, "camera.CaptureImage()");
                    result = camera.CaptureImage();
                    StopTimingAnalysis(1, "camera.CaptureImage()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    // Overlap move to next position with the camera processing of the current image...

                    // Turn off led...
                    StartTimingAnalysis(1, "lightEngine.TurnOff()");
                    result = lightEngine.TurnOff();
                    StopTimingAnalysis(1, "lightEngine.TurnOff()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    // Last-minute delay to allow for camera wakeup prior to image image retrieval
                    Thread.Sleep(1);

                    // then ...
                    if (sliceIndex < (sliceCount - 1))
                    {
                        //
                        // We aren't at the high end of the z-axis focus range yet so set up the next
                        // exposure cycle by ...
                        //
                        //   (a) computing the new z for on-deck move (wait is deferred to the end
                        //       of this iteration),...

                        zCurrent += camera.autoFocusParams.stepSize;

                        //   (b) starting the z-axis move...
                        result = xyzTable.zAxis.StartMoveTo(zCurrent);
                        // Logs the new target right after the move is started. If the start fails,
                        // the message is still logged before the failure returns.
                        LogDebug("AF moved z to " + zCurrent.ToString("0.00") + " um.");
                        if (result != RESULT.SUCCESS)
                        {
                            return result;
                        }
                    }

                    // Fills this slice's result, including the score compared below.
                    StartTimingAnalysis(1, "camera.AutofocusWait()");
                    result = camera.AutofocusWait(results.sliceArray[sliceIndex]);
                    StopTimingAnalysis(1, "camera.AutofocusWait()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    double score = results.sliceArray[sliceIndex].score;
                    // A strict comparison means that when two slices tie, the earlier slice wins.
                    // A NaN score never wins.
                    if (bestScore < score)
                    {
                        bestScore = score;
                        results.bestScoreIndex = sliceIndex;
                    }

                    // The last slice started no move, so the stage wait is skipped for it.
                    if (sliceIndex < (sliceCount - 1))
                    {
                        StartTimingAnalysis(1, "xyzTable.WaitWithAxisSettlingDelays()");
                        result = xyzTable.WaitWithAxisSettlingDelays(false, false, true);
                        StopTimingAnalysis(1, "xyzTable.WaitWithAxisSettlingDelays()");
                        if (result != RESULT.SUCCESS)
                        {
                            return result;
                        }
                    }
                }

                if (results.bestScoreIndex >= 0)
                {
                    double zBestScore = results.sliceArray[results.bestScoreIndex].z;

                    _logger.InfoFormat("AF Best Score = {0:0.00} at z = {1:0.00} um", bestScore, zBestScore);
                    LogDebug("AF Best Score Index = " + results.bestScoreIndex);

                    // After the last slice, the z axis is already at the final slice's position,
                    // because no further move was started. It only moves back when a different
                    // slice scored best. The MoveTo result becomes the method's result.
                    if (results.bestScoreIndex != (sliceCount - 1))
                    {
                        result = xyzTable.zAxis.MoveTo(zBestScore);
                        LogDebug(string.Format("AF moved z to {0:0.00} um for best focus.", zBestScore));
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                _logger.ErrorFormat("Stack Trace: {0}", ex.StackTrace);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }
            finally
            {
                // Runs only if AutofocusInitialize succeeded. On normal completion, a failing
                // AutofocusFinish replaces SUCCESS as the returned code.
                if (afFinishRequired)
                {
                    RESULT afFinishResult = camera.AutofocusFinish();
                    if (result == RESULT.SUCCESS)
                    {
                        result = afFinishResult;
                    }
                }

                StopTimingAnalysisClientLevel("library.AutoFocus()");
            }

            return result;
        }

        /// <summary>
        /// Sweeps upward from the current z position. For example, current z = 100 and zRange = 20
        /// give a sweep from 100 to 120. A negative zRange gives zMax below zMin, which the other
        /// overload rejects as INVALID_AF_REGION.
        /// </summary>
        public RESULT AutoFocus(double zRange, AutoFocusResults results)
        {
            double zMin;
            try
            {
                // Only the position read is guarded here. Exceptions from the sweep itself are
                // handled by the other overload.
                var result = xyzTable.zAxis.Where(out zMin);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }

            var zMax = zMin + zRange;
            return AutoFocus(zMin, zMax, results);
        }

        // Returns SUCCESS when the analyzer is configured and ready for a protocol run.
        public RESULT ReadyForUse()
        {
            // Only the ReadyForUse state counts; a connected but stopped library gets
            // SYSTEM_NOT_READY_FOR_USE.
            if (_FunctionalState == FunctionalState.ReadyForUse)
            {
                return RESULT.SUCCESS;
            }

            return RESULT.NTCO_ANALYZERLIB_SYSTEM_NOT_READY_FOR_USE;
        }

        // Returns true if we are connected to the hardware...
        public bool IsConnected()
        {
            // Both Connected and ReadyForUse count as connected, so this stays true after Stop and
            // becomes false after Exit.
            return _FunctionalState != FunctionalState.NotConnected;
        }

        /// <summary>
        /// Order: close the drawer, move to the clamping position, then lower the clamp. It stops
        /// at the first failing step. Unlike the other drawer methods, exceptions are not caught
        /// here.
        /// </summary>
        public RESULT Load()
        {
            _logger.Info("Starting the Load (Drawer) Task.");

            // The second argument differs from Unload's open move (true here, false there); its
            // meaning is defined by XYZTable.
            var result = xyzTable.MoveDrawerTo(DrawerPosition.Closed, true);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            result = xyzTable.MoveToClampingPosition();
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            _logger.Debug("LoadDrawer: Engage (lower) Clamp.");
            // Move(true) engages (lowers) the clamp, as the log line says; Unload and
            // OpenClampWithMove pass false to release it.
            result = clamp.Move(true);
            if (result != RESULT.SUCCESS)
            {
                return result;
            }

            _logger.Debug("LoadDrawer: Task Completed.");
            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Releases the clamp without opening the drawer. It first checks ReadyToUnload, then moves
        /// to the clamping position so the clamp is over the card.
        /// </summary>
        public RESULT OpenClampWithMove()
        {
            try
            {
                if (!xyzTable.ReadyToUnload())
                {
                    return RESULT.NTCO_ANALYZERLIB_DRAWER_NOT_READY_TO_OPEN_CLAMP;
                }

                RESULT result = xyzTable.MoveToClampingPosition();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                return clamp.Move(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }
        }

        /// <summary>
        /// Order: check readiness, reset the card jam sensor, move to the clamping position,
        /// release the clamp, engage the parking interlock, then open the drawer to the user
        /// position. Any failure before the drawer move returns at once.
        /// </summary>
        public RESULT Unload()
        {
            try
            {
                if (!xyzTable.ReadyToUnload())
                {
                    return RESULT.NTCO_ANALYZERLIB_DRAWER_NOT_READY_TO_UNLOAD;
                }

                // The jam sensor is reset before any motion, so later jam readings reflect only
                // what happens during this unload.
                RESULT result = sensors.ResetCardJamSensor();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                result = xyzTable.MoveToClampingPosition();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                result = clamp.Move(false);
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                result = xyzTable.EngageParkingInterlock();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                // A failed drawer open is logged as a warning and its code is still returned; a
                // successful open returns SUCCESS.
                result = xyzTable.MoveDrawerTo(DrawerPosition.OpenUser, false);
                if (result != RESULT.SUCCESS)
                {
                    _logger.Warn("MoveToOpenPosition returned " + result);
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }
        }

        public double GetLedHours(LightEngine.LED_COLOR color)
        {
            try
            {
                // On exception this returns 0, which the caller cannot tell apart from an LED with
                // zero hours.
                return lightEngine.GetLedHours(color);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return 0;
            }
        }

        public RESULT GetCameraTemperature(out double temperatureC)
        {
            // Assigned before the call so the out value is defined, as 0, even if the camera call
            // throws.
            temperatureC = 0d;
            try
            {
                return camera.GetCameraTemperature(out temperatureC);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }
        }

        //
        // Power Management v5.0 additions for the library supporting the 
        // Optical Power Meter...
        //

        // 
        // General Optical Power Meter methods...
        //

        public RESULT OpticalPowerMeter_SetToAmbientMeasurement()
        {
            // The optical power meter methods below pass straight through to the component and,
            // unlike most public methods here, do not catch exceptions. opticalPowerMeter is null
            // until Init has reached its last step.
            return opticalPowerMeter.SetToAmbientMeasurement();
        }

        public RESULT OpticalPowerMeter_GetLedMeasurement(LightEngine.LED_COLOR ledColor, out int wavelengthInNanometers, out int powerInNanowatts)
        {

            RESULT result = opticalPowerMeter.GetLedMeasurement(ledColor,
                                                                out wavelengthInNanometers,
                                                                out powerInNanowatts);
            return result;
        }

        public RESULT OpticalPowerMeter_GetLedMeasurement(out int wavelengthInNanometers, out int powerInNanowatts)
        {

            // This overload passes no LED color; which measurement it returns is decided by
            // OpticalPowerMeter.
            return opticalPowerMeter.GetLedMeasurement(out wavelengthInNanometers, out powerInNanowatts);
        }

        //
        // Optical Power Meter "Responsivity" Methods
        //

        public RESULT OpticalPowerMeter_WriteResponsivityConfigurationValue(String wavelengthInNanometers, // eg. "531"
                                                                            String responsivityInNaw) // eg. "702805"
        {

            // Values are passed as strings, as in the examples on the parameters, and are handed
            // on unchanged.
            RESULT result = opticalPowerMeter.WriteResponsivityConfigurationValue(wavelengthInNanometers,
                                                                                    responsivityInNaw);
            return result;
        }

        public RESULT OpticalPowerMeter_WriteSerialNumberConfigurationValue(String serialNumber) // eg. "SNC4VV4760" 
        {

            return opticalPowerMeter.WriteSerialNumberConfigurationValue(serialNumber);
        }

        public RESULT OpticalPowerMeter_WriteCalibrationDateConfigurationValue(String formattedDate)
        {

            return opticalPowerMeter.WriteCalibrationDateConfigurationValue(formattedDate);
        }

        public RESULT OpticalPowerMeter_ClearAllResponsivityConfigurationValues()
        {

            return opticalPowerMeter.ClearAllResponsivityConfigurationValues();
        }

        public RESULT OpticalPowerMeter_ReadResponsivityConfigurationValue(int requestedWavelength, out int responsivityWavelengthActual, out int responsivity)
        {

            RESULT result = opticalPowerMeter.ReadResponsivityConfigurationValue(requestedWavelength,
                                                                                    out responsivityWavelengthActual,
                                                                                    out responsivity);
            return result;
        }

        public RESULT OpticalPowerMeter_ReadSerialNumberConfigurationValue(out String serialNumber) // eg. "SNC4VV4760" 
        {

            return opticalPowerMeter.ReadSerialNumberConfigurationValue(out serialNumber);
        }

        public RESULT OpticalPowerMeter_ReadCalibrationDateConfigurationValue(out String calibrationDate) // eg. "2012-03-08" 
        {

            return opticalPowerMeter.ReadCalibrationDateConfigurationValue(out calibrationDate);
        }

        //
        // Optical Power Meter "Calibration" Methods
        //

        public RESULT OpticalPowerMeter_ClearAllCalibrationValues()
        {

            return opticalPowerMeter.ClearAllCalibrationValues();
        }

        public RESULT OpticalPowerMeter_WriteCalibrationPointValue(int refWavelengthInNanometers, int refPowerInNanowatts, int measuredPowerInNanowatts)
        {

            // Each calibration point pairs a reference wavelength and power with the power the
            // meter measured, all in nanometres or nanowatts.
            RESULT result = opticalPowerMeter.WriteCalibrationPointValue(refWavelengthInNanometers,
                                                                            refPowerInNanowatts,
                                                                            measuredPowerInNanowatts);
            return result;
        }

        public RESULT OpticalPowerMeter_ReadCalibrationPointValue(OpticalPowerMeterCalibrationPoint calibrationPoint,
                                                                    out int refWavelengthInNanometers, out int refPowerInNanowatts, out int measuredPowerInNanowatts)
        {

            // calibrationPoint selects which stored point to read back into the three out values.
            RESULT result = opticalPowerMeter.ReadCalibrationPointValue(calibrationPoint,
                                                                        out refWavelengthInNanometers, out refPowerInNanowatts, out measuredPowerInNanowatts);
            return result;
        }

        //
        // Peripheral component support methods...
        //

        internal RESULT Init()
        {
            // Builds the components in a fixed order, calling Init on each that has one. The first
            // failure returns, leaving the state NotConnected and the later components unbuilt.
            // Any exception becomes INITIALIZATION_FAILED.
            try
            {
                _logger.Info("Initializing Analyzer Library - BEGIN.");

                // Static flag, so later calls to Init in the same process skip the settings
                // update.
                if (!_AppConfigConsumed)
                {
                    _AppConfigConsumed = true;

                    // For Assemblies and Managed DLL's, customization for the custom sections of the
                    // application configuration file must be performed.
                    //
                    // Do that here, for TalviTo::AnalyzerLib assembly now.
                    DllAppConfigFile AppConfigFileParser = new DllAppConfigFile();

                    // The following statement is optional, but is provided for completeness.
                    // It is only required for non-default namespace naming for custom
                    // configuration sections in the application configuration file for hosting
                    // applications...
                    //
                    // An example of when this would be the case is when a hosting application has
                    // overridden the default application configuration section and provides its
                    // own custom implementation in an assembly that follows a naming convention
                    // where the assembly name appears as the node immediately prior to the name of
                    // the configuration class defined.
                    //
                    //  E.g.,
                    //  TalviTo.AnalyzerLib.Properties.Settings
                    //
                    // In this naming convention, we have a top-level TalviTo assembly, with a
                    // lower-level AnalyzerLib defined assembly name.  And the "Settings" is the
                    // name of the settings class defined in the custom configuration section of
                    // the application configuration file.
                    AppConfigFileParser.SetCustomNamespace("TalviTo.AnalyzerLib.Properties.Settings");

                    // Retrieve the path name to the assembly which is defining the custom
                    // configuration sections in the application configuration file...
                    string assemblyLocationPath = Assembly.GetExecutingAssembly().CodeBase;

                    // Fills Settings.Default from the configuration using this assembly's path.
                    // Values such as the stage and task timeouts read later come from it.
                    var isStaticPersitenceUpdateSuccessful = AppConfigFileParser.Update(
                                                                TalviTo.AnalyzerLib.Properties.Settings.Default,
                                                                assemblyLocationPath);
                    if (!isStaticPersitenceUpdateSuccessful)
                    {
                        return RESULT.NTCO_ANALYZERLIB_SETTINGS_UPDATE_FAILED;
                    }
                }

                // Init each member instance.
                sensors = new SensorManager(libraryOptions.simulatingSensors);

                // The clamp is simulated when either the clamp or the XY motion is simulated.
                clamp = Clamp.GetInstance(libraryOptions.simulatingClamp || libraryOptions.simulatingXYMotion);

                // The XYZ table gets separate flags for simulating XY and Z motion.
                xyzTable = new XYZTable(libraryOptions.simulatingXYMotion, libraryOptions.simulatingZMotion);
                var result = xyzTable.Init();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                // By design, the library does not call operations except as required by upcalls to its public API.
                //
                // No initialization required for an active camera is skipped because of the simulatingCamera option.
                camera = new Camera(libraryOptions.simulatingCamera);
                // Each component's Init runs right after it is constructed, so a failure here
                // leaves the light engine and dichroic unbuilt.
                result = camera.Init();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                lightEngine = new LightEngine(libraryOptions.simulatingLightengine, libraryOptions.simulatingFilterWheel);
                result = lightEngine.Init();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                dichroicMotor = new DichroicMotor(libraryOptions.simulatingDichroic);
                result = dichroicMotor.Init();
                if (result != RESULT.SUCCESS)
                {
                    return result;
                }

                // The optical power meter is built without an Init call, so Init's success does
                // not depend on it.
                opticalPowerMeter = new OpticalPowerMeter(libraryOptions.simulatingOPM);
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message too when there is one, since the outer
                // message may only name the wrapping exception.
                if (ex.InnerException != null)
                {
                    _logger.ErrorFormat(ex.Message + ":" + ex.InnerException.Message);
                }
                else
                {
                    _logger.Error(ex.Message);
                }

                return RESULT.NTCO_ANALYZERLIB_INITIALIZATION_FAILED;
            }

            // Reached only if every step above succeeded; Start is what moves the state on to
            // ReadyForUse.
            _FunctionalState = FunctionalState.Connected;
            _logger.Info("Initializing Analyzer Library - END.");
            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Starts the components that exist, in the order sensors, XYZ, camera, light engine,
        /// dichroic. Null components are skipped, so after a partial Init only the built ones
        /// start. The first failure returns and the state stays as it was.
        /// </summary>
        internal RESULT Start()
        {
            _logger.Info("Starting Analyzer Library - BEGIN.");

            try
            {
                // Start the system sensors...
                if (sensors != null)
                {
                    // Initialize the interrupt registers
                    int status = 0;
                    // The status value read here is discarded; the read itself initializes the
                    // interrupt registers, as the comment above says.
                    RESULT result = sensors.GetSystemSensorStatus(out status);
                    if (result != RESULT.SUCCESS) return result;
                }

                // Start each instance
                if (xyzTable != null)
                {
                    RESULT result = xyzTable.Start();
                    if (result != RESULT.SUCCESS) return result;
                }

                if (camera != null)
                {
                    RESULT result = camera.Start();
                    if (result != RESULT.SUCCESS) return result;
                }

                if (lightEngine != null)
                {
                    RESULT result = lightEngine.Start();
                    if (result != RESULT.SUCCESS) return result;
                }

                if (dichroicMotor != null)
                {
                    RESULT result = dichroicMotor.Start();
                    if (result != RESULT.SUCCESS) return result;
                }

                // Set only after every start succeeded.
                _FunctionalState = FunctionalState.ReadyForUse;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }

            _logger.Info("Starting Analyzer Library - END.");
            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Stops components in the order XYZ, camera, light engine, dichroic, and keeps going past
        /// failures. When more than one fails, the code returned is the last failure. For example,
        /// if the camera and dichroic both fail, the dichroic's code is returned.
        /// </summary>
        internal RESULT Stop()
        {
            bool anyComponentFailed = false;
            RESULT result = RESULT.SUCCESS;

            _logger.Info("Stopping Analyzer Library - BEGIN.");

            try
            {
                // The state drops to Connected before any component is stopped, so ReadyForUse
                // fails from this point even if a stop later fails.
                _FunctionalState = FunctionalState.Connected;

                // Attempt to continue to stop each component even if one fails.
                // Stop each instance
                if (xyzTable != null)
                {
                    RESULT stopResult = xyzTable.Stop();
                    if (stopResult != RESULT.SUCCESS)
                    {
                        _logger.Info("Failed to gracefully stop XYZ.");
                        result = stopResult;
                        anyComponentFailed = true;
                    }
                }

                if (camera != null)
                {
                    RESULT stopResult = camera.Stop();
                    if (stopResult != RESULT.SUCCESS)
                    {
                        _logger.Info("Failed to gracefully stop camera.");
                        result = stopResult;
                        anyComponentFailed = true;
                    }

                }

                if (lightEngine != null)
                {
                    RESULT stopResult = lightEngine.Stop();
                    if (stopResult != RESULT.SUCCESS)
                    {
                        _logger.Info("Failed to gracefully stop light engine.");
                        result = stopResult;
                        anyComponentFailed = true;
                    }
                }

                if (dichroicMotor != null)
                {
                    RESULT stopResult = dichroicMotor.Stop();
                    if (stopResult != RESULT.SUCCESS)
                    {
                        _logger.Info("Failed to gracefully stop dichroic.");
                        result = stopResult;
                        anyComponentFailed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }

            _logger.Info("Stopping Analyzer Library - END.");
            // anyComponentFailed is set alongside result each time, so result is returned only
            // after at least one failure.
            return anyComponentFailed ? result : RESULT.SUCCESS;
        }

        /// <summary>
        /// Sets NotConnected first, then calls Exit on each existing component. An exception is
        /// logged and not rethrown, and it skips the components after the one that threw. The
        /// sensors and clamp have no Exit call here.
        /// </summary>
        internal void Exit()
        {
            _logger.Info("Exiting Analyzer Library - BEGIN.");
            _FunctionalState = FunctionalState.NotConnected;

            try
            {
                // Just stop, don't log in progress.
                if (xyzTable != null)
                {
                    xyzTable.Exit();
                }

                if (camera != null)
                {
                    camera.Exit();
                }

                if (lightEngine != null)
                {
                    lightEngine.Exit();
                }

                if (dichroicMotor != null)
                {
                    dichroicMotor.Exit();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

            _logger.Info("Exiting Analyzer Library - END.");
        }

        /// <summary>
        /// Power cycles the camera by toggling the camera power enable bit, but leaving the
        /// 12v system power and camera firewire cable unchanged.
        /// </summary>
        public RESULT ResetCamera()
        {
            // Holds the outcome of the last step. Each hardware step that fails returns at once,
            // so after a full successful cycle this is camera.Start's result.
            RESULT result;
            try
            {
                // In camera simulation no power is toggled and the reset reports success
                // immediately.
                if (libraryOptions.simulatingCamera)
                {
                    return RESULT.SUCCESS;
                }

                // A null camera means Init has not built it yet, which returns CAMERA_RESET_ERROR
                // without touching power.
                if (camera != null)
                {
                    // Stop communicating with the camera, so that do not get
                    // mixed messages while sending in-progress messages.
                    result = camera.Stop();

                    // Disable power on the camera, without affecting the 12V system power...
                    result = Camera.EnablePower(false);
                    // The result of camera.Stop is overwritten by this call, so only the power
                    // steps and the restart decide the returned code.
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    // Delay to allow power to dissipate off...
                    Thread.Sleep(CameraPowerCycleDelayInMilliseconds);

                    // Re-enable power...
                    result = Camera.EnablePower(true);
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }

                    // Start the camera again, since we had called Stop() earlier.
                    result = camera.Start();
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                }
                else
                {
                    _logger.Debug("ResetCamera() called prior to system Init().");
                    result = RESULT.NTCO_ANALYZERLIB_CAMERA_RESET_ERROR;
                }
            }
            catch (Exception)
            {
                _logger.Error("Failure occurred during ResetCamera().");
                // Any exception, including one from a missing libraryOptions, becomes
                // CAMERA_COMM_ERROR. Power may be left in either state, depending on where the
                // exception happened.
                result = RESULT.NTCO_ANALYZERLIB_CAMERA_COMM_ERROR;
            }

            return result;
        }

        #endregion

        #region Sensors

        /// <summary>
        /// Bool form of the door check that throws instead of returning a RESULT code, so callers
        /// must handle the exception when the sensor read fails.
        /// </summary>
        internal bool IsDoorClosed()
        {
            bool isStageDoorClosed;
            var result = IsDoorClosed(out isStageDoorClosed);

            if (result == RESULT.SUCCESS)
            {
                return isStageDoorClosed;
            }

            throw new Exception("Error: Failed to retrieve the Stage Door Status.");
        }

        /// <summary>
        /// Needs sensors to exist; before Init it is null and the call throws
        /// NullReferenceException.
        /// </summary>
        internal RESULT IsDoorClosed(out bool isStageDoorClosed)
        {
            return sensors.IsStageDoorClosed(out isStageDoorClosed);
        }

        /// <summary>
        /// Same pattern as IsDoorClosed: it returns the sensor value on success and throws on any
        /// non-success code.
        /// </summary>
        internal bool IsNestInParkPosition()
        {
            bool isNestInParkPosition;
            var result = sensors.IsNestInParkPosition(out isNestInParkPosition);

            if (result == RESULT.SUCCESS)
            {
                return isNestInParkPosition;
            }

            throw new Exception("Error: Failed to retrieve the Nest in Park Position Status.");
        }

        /// <summary>
        /// Same pattern: it returns the drawer-to-clamp sensor value and throws when the sensor
        /// read fails.
        /// </summary>
        internal bool IsDrawerToClamp()
        {
            bool isDrawerToClamp;
            var result = sensors.IsDrawerToClamp(out isDrawerToClamp);

            if (result == RESULT.SUCCESS)
            {
                return isDrawerToClamp;
            }

            throw new Exception("Error: Failed to retrieve the Drawer to Clamp Position Status.");
        }

        /// <summary>
        /// ResetJam is used to determine whether the input is the first reading done between
        /// a call to reset jam and the possibility of a jam occurring.
        /// ResetJam should be called with a true after loading a card or with a false to check
        /// for a jam during unload.
        /// </summary>
        internal bool IsCardJammed(bool resetSensor, bool filter)
        {
            // The sensor is skipped only when checkCardJam is false and filter is true. With
            // filter false, the sensor is read whatever checkCardJam holds, and resetSensor is
            // passed through.
            if (!checkCardJam)
                if (filter)
                    return false;
            bool isCardJammed;
            RESULT result = sensors.IsCardJammed(resetSensor, out isCardJammed);

            if (result == RESULT.SUCCESS)
            {
                return isCardJammed;
            }

            // A failed sensor read throws rather than reporting "not jammed", so callers cannot
            // take an error for a clear path.
            throw new Exception("Error: Failed to determine if Card is Jammed.");
        }

        #endregion

        // 
        // Mechanism-related convenience methods...
        //
        internal RESULT StopDrawerMotion()
        {
            // Passes straight to the XYZ table; xyzTable must already be built by Init.
            return xyzTable.StopDrawerMotion();
        }

        //
        // Convenience methods...
        //

        private void LogDebug(string sMessage)
        {
            // Debug output depends on both this flag and the logger's own level.
            if (_logLowLevelIO)
            {
                _logger.Debug(sMessage);
            }
        }

        /// <summary>
        /// Called from Acquire on the scheduler after each capture. For any channel but the last,
        /// it starts the next channel's z move and filter change. After the last channel, it moves
        /// the stage to x, y, z, restores channel 0's emission filter and waits for the stage to
        /// settle.
        /// </summary>
        private RESULT PerformPostAcquisitionTasks(int channel, double zBase, double x, double y, double z)
        {
            RESULT result;

            try
            {

                // Differentiate the sequence between single snapshot and dual snapshot cases, where
                // there is an extra result to wait on.
                if (channel < camera.acquireParams.channelParams.Count - 1)
                {
                    // If there is another channel in the loop, start moving to that next
                    // channel z here.  Note, there may only be one channel, but the code
                    // loops, so could be any number.
                    // The camera.AcquireSetup() call was pulled out and bundled with LED-specific work
                    // so that the camera.AcquireSetup() call could be performed during the image snapshot,
                    // instead of afterwards, to avoid the 12ms `camera latency'.
                    // This grouping is performed in Acquire().

                    StartTimingAnalysis(4, "InitializeChannel()");
                    // Uses the same zBase for every channel, so the next target is zBase plus that
                    // channel's own zOffset.
                    result = InitializeChannel(zBase, camera.acquireParams.channelParams[channel + 1]);
                    StopTimingAnalysis(4, "InitializeChannel()");
                    if (result != RESULT.SUCCESS)
                    {
                        return result;
                    }
                }
                else
                {
                    // The move is started here and its completion is checked by the wait task
                    // below.
                    xyzTable.StartMoveTo(x, y, z);

                    var filterWheelMoveTask = Task<RESULT>.Factory.StartNew(() =>
                        {
                            StartTimingAnalysis(4, "lightEngine.SetFilterColors()");
                            // Restores channel 0's emission filter so the next Acquire starts with
                            // the filter it needs.
                            RESULT syncSetFilterColorsResult = lightEngine.SetFilterColor(camera.acquireParams.channelParams[0].emissionColor);
                            StopTimingAnalysis(4, "lightEngine.SetFilterColors()");
                            return syncSetFilterColorsResult;
                        }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    var xyzTableWaitTask = Task<RESULT>.Factory.StartNew(() =>
                        {
                            StartTimingAnalysis(5, "xyzTable.Wait()");
                            // A NaN coordinate leaves that axis out of the settling wait. For
                            // example, x = NaN with y and z given waits only on Y and Z.
                            RESULT xyzTableWaitResult = xyzTable.WaitWithAxisSettlingDelays(!double.IsNaN(x), !double.IsNaN(y),
                                            !double.IsNaN(z));
                            StopTimingAnalysis(5, "xyzTable.Wait()");
                            return xyzTableWaitResult;
                        }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                    // The filter task is checked first, so a filter failure is reported even if
                    // the stage wait would also fail.
                    bool tasksCompletedBeforeTimeout = Task.WaitAll(new Task[] { filterWheelMoveTask },
                                                                    Settings.Default.PostAcquireTimeoutMs);
                    if (!tasksCompletedBeforeTimeout)
                    {
                        _logger.Error("Timeout during channel 'async filter moves post acquire' task execution.");
                        return RESULT.NTCO_ANALYZERLIB_POSTTASK_TIMEOUT;
                    }

                    result = filterWheelMoveTask.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("Set Filter Color task failed - Result Code = {0}", result);
                        return result;
                    }

                    // The stage wait gets the larger of the two axis timeouts, and a timeout here
                    // returns XY_STAGE_MOVE_TIMEOUT rather than the general post-task code.
                    var xyAcquireCaptureTimeoutMs = GetXYMoveTimeoutMS();
                    tasksCompletedBeforeTimeout = Task.WaitAll(new Task[] { xyzTableWaitTask },
                                                                xyAcquireCaptureTimeoutMs);
                    if (!tasksCompletedBeforeTimeout)
                    {
                        _logger.Error("Timeout during channel 'async stage move post acquire' task execution.");
                        // The waiting task is not cancelled and keeps running on the scheduler
                        // after this returns.
                        return RESULT.NTCO_ANALYZERLIB_XY_STAGE_MOVE_TIMEOUT;
                    }


                    result = xyzTableWaitTask.Result;
                    if (result != RESULT.SUCCESS)
                    {
                        _logger.ErrorFormat("XYZ Table Wait task failed - Result Code = {0}", result);
                        return result;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }

            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Prepares one channel by starting the z move to zBase + zOffset and setting the emission
        /// filter, both in parallel. For example, zBase = 50 and zOffset = 2 give a target of 52.
        /// Only the start of the z move is awaited here; callers wait for it to settle later.
        /// </summary>
        private RESULT InitializeChannel(double zBase, ChannelParams parameters)
        {
            try
            {

                var zAxisPositionTask = Task<RESULT>.Factory.StartNew(() =>
                {
                    RESULT zAxisMoveResult =
                        xyzTable.zAxis.StartMoveTo(zBase + parameters.zOffset);
                    return zAxisMoveResult;
                }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);


                // Reads the current filter first and returns without moving when it already
                // matches, which avoids a filter wheel move when channels share an emission color.
                var updateFWColorTask = Task<RESULT>.Factory.StartNew(() =>
                {
                    // Check to see if the filter wheel needs to be moved...
                    LightEngine.EMISSION_FILTER_COLOR syncCurrentFWColor;

                    RESULT filterWheelMoveResult = lightEngine.GetEmissionFilterColor(out syncCurrentFWColor);
                    if (filterWheelMoveResult != RESULT.SUCCESS)
                    {
                        return filterWheelMoveResult;
                    }

                    if (syncCurrentFWColor == parameters.emissionColor)
                    {
                        return RESULT.SUCCESS;
                    }

                    filterWheelMoveResult = lightEngine.SetFilterColor(parameters.emissionColor);
                    return filterWheelMoveResult;
                }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                // Both tasks share InitializeChannelTimeoutMs, and a timeout returns
                // PRETASK_TIMEOUT. The z result is checked before the filter result, so a z
                // failure is the one reported when both fail.
                bool tasksCompletedBeforeTimeout = Task.WaitAll(new Task[] { zAxisPositionTask, updateFWColorTask },
                                                                Settings.Default.InitializeChannelTimeoutMs);
                if (!tasksCompletedBeforeTimeout)
                {
                    _logger.Error("Timeout during channel initialization task execution.");
                    return RESULT.NTCO_ANALYZERLIB_PRETASK_TIMEOUT;
                }

                RESULT result = zAxisPositionTask.Result;
                if (result != RESULT.SUCCESS)
                {
                    _logger.ErrorFormat("Z-Axis Start Move task failed - Result Code = {0}", result);
                    return result;
                }

                result = updateFWColorTask.Result;

                if (result != RESULT.SUCCESS)
                {
                    _logger.ErrorFormat("Filter Wheel Set Color task failed - Result Code = {0}", result);
                    return result;
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                return RESULT.NTCO_ANALYZERLIB_EXCEPTION;
            }

            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Mechanism for the client application to tie library stopwatches with client analytics.
        /// </summary>
        private void StartTimingAnalysisClientLevel(string locationTag)
        {
            // Unlike the per-step stopwatches, the client-level stopwatch always runs; only this
            // start message depends on the flag.
            if (m_LogStopwatchStart)
            {
                _logger.DebugFormat("Start stopwatch for: {0}", locationTag);
            }

            // Set the variables needed to extract timing data...
            _stopwatchClientLevel.Restart();
        }

        /// <summary>
        /// Logs at Info every time, so the total duration of Acquire and AutoFocus is recorded even
        /// with timing analysis off.
        /// </summary>
        private void StopTimingAnalysisClientLevel(string locationTag)
        {
            // Extract the timing data...
            _stopwatchClientLevel.Stop();

            _logger.InfoFormat(locationTag + " time: {0} milliseconds", _stopwatchClientLevel.ElapsedMilliseconds);
        }

        /// <summary>
        /// Restarts the stopwatch at this index only when enableTimingAnalysis is on. The index
        /// must be 0 to 5, and concurrent tasks that share an index restart the same stopwatch.
        /// </summary>
        private void StartTimingAnalysis(int stopwatchTaskIndex, string locationTag)
        {
            if (libraryOptions.enableTimingAnalysis)
            {
                if (m_LogStopwatchStart)
                {
                    _logger.DebugFormat("Start stopwatch for: {0}", locationTag);
                }
                _stopwatchList[stopwatchTaskIndex].Restart();
            }
        }

        /// <summary>
        /// Logs the time since the matching StartTimingAnalysis at debug level. If the start was
        /// skipped, or the same index was restarted in between, the logged time reflects the most
        /// recent restart.
        /// </summary>
        private void StopTimingAnalysis(int stopwatchTaskIndex, string locationTag)
        {
            if (libraryOptions.enableTimingAnalysis)
            {
                _stopwatchList[stopwatchTaskIndex].Stop();

                _logger.DebugFormat(locationTag + " time: {0} milliseconds", _stopwatchList[stopwatchTaskIndex].ElapsedMilliseconds);
            }
        }

    }
}
