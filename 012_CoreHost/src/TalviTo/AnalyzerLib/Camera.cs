/*
 * Drives a single FlyCapture2 camera through its register and property interface to take
 * software-triggered 16-bit monochrome frames, for both multi-channel acquisition and autofocus
 * scoring. Most hardware steps are skipped in simulate mode and return NO_ERROR. Start connects
 * and configures the camera. SetBinning then fixes the image width and height that later buffer
 * sizes, copy lengths and size checks read. A capture runs Initialize (binning, buffer,
 * StartCapture), then for each image Setup (exposure, wait for trigger ready), CaptureImage (fire
 * the trigger, wait for exposure end) and Wait (retrieve the frame and copy it into the caller's
 * unmanaged buffer), and ends with Finish (StopCapture); the autofocus methods follow the same
 * order and also score each frame. _currentImage is the frame buffer shared by GrabImage and the
 * copy, and the power flag and system interface are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TalviTo.AnalyzerLib;
using TalviTo.AnalyzerLib.Properties;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using FlyCapture2Managed;
using Boards = CMO.Boards;
using log4net;

namespace TalviTo.AnalyzerLib
{
    public class Camera : IDisposable
    {
        /// <summary>
        /// Start applies this value, so the image buffer manager is sized for full-resolution 1x1
        /// frames.
        /// </summary>
        private const int BinningDefault = 1;

        /// <summary>
        /// Register offsets for ReadRegister and WriteRegister. TriggerFireValue is bit 31 alone;
        /// it is written to fire the trigger and is also used as the mask for the
        /// temperature-present flag.
        /// </summary>
        private const uint SoftwareTriggerRegister = 0x62C;
        private const uint PIODirectionRegister = 0x11F8;
        private const uint Strobe1CntRegister = 0x1504;
        private const uint GPIOControlRegister = 0x1100;
        private const uint TriggerFireValue = 0x80000000;
        private const uint TriggerInq = 0x530;
        /// <summary>
        /// Bounds the trigger-ready poll and, through grabTimeout, how long RetrieveBuffer in
        /// GrabImage blocks.
        /// </summary>
        private const int TriggerReadyTimeoutMs = 5000;
        private const int PollForExposureCompleteTimeoutMs = 11000;
        /// <summary>
        /// 10 000 ms; this is the limit PollForExposureComplete checks.
        /// </summary>
        private const int GPIOReadTimeoutMs = 1000*10;
        /// <summary>
        /// Bit positions tested by the two polls: bit 31 of the trigger register and bit 1 of the
        /// GPIO control register.
        /// </summary>
        private const int TriggerReadyBit = 31;
        private const int ExposureCompleteBit = 1;
        private const PixelFormat PixelByteFormat = PixelFormat.PIXEL_FORMAT_MONO16; //Each pixel is 16bit monochrome pixel

        /// <summary>
        /// Byte size of the unmanaged autofocus buffer, kept so that AutofocusWait reallocates only
        /// when width * height * 2 changes.
        /// </summary>
        private int _autoFocusBufferSize;
        /// <summary>
        /// Holds the binning last requested, not the binning applied: a request of 3 is stored as 3
        /// although the camera runs 1x1. Start sets it to -1 so its SetBinning call always
        /// reconfigures.
        /// </summary>
        private int _lastBinning;

        /// <summary>
        /// When false, LogDebug discards messages, so most low-level traces depend on this flag.
        /// </summary>
        private bool _logLowLevelIO;
        private ManagedBusManager _busMgr;
        private ManagedPGRGuid _guid;
        private ManagedCamera _cameraInstance;
        private ManagedImage _autofocusImage;

        /// <summary>
        /// Set only by SetBinning, as sensor resolution divided by the effective binning;
        /// GrabImage, the copy loop and the autofocus buffer size all read these.
        /// </summary>
        private int _currentImageWidth;
        private int _currentImageHeight;
        /// <summary>
        /// Points at _acquireImage or _autofocusImage, whichever Initialize method ran last.
        /// GrabImage fills it and FinishImageAcquisition reads it.
        /// </summary>
        private ManagedImage _currentImage;
        private ManagedImage _acquireImage;
        /// <summary>
        /// Full sensor size parsed from the camera info during InitializeCameraHardware; SetBinning
        /// divides these values.
        /// </summary>
        private int _resolutionHeight;
        private int _resolutionWidth;
        private readonly bool _simulate;
        /// <summary>
        /// Last shutter value written by SetExposure, used to skip repeated writes; it starts at 0.
        /// </summary>
        private float _currentExposureTime;
        private ImageBufferManager _imageBufferManager;
        /// <summary>
        /// Static, so the power state is shared by all instances and is changed only by a
        /// successful EnablePower.
        /// </summary>
        private static bool _powered;
        /// <summary>
        /// Static and replaced by every constructor call and every EnablePower call, so the most
        /// recent caller's interface wins.
        /// </summary>
        private static ISystemInterface SystemInterface;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Camera));
        /// <summary>
        /// Unmanaged destination for autofocus frames. It is owned by this object and freed in
        /// Dispose(bool) on both the explicit and the finalizer path.
        /// </summary>
        private IntPtr _autoFocusBufferPtr = IntPtr.Zero;
        /// <summary>
        /// FinishImageAcquisition logs an error and stops capture for any value other than
        /// LittleEndian.
        /// </summary>
        private enum EndianFormat
        {
            BigEndian = 0,
            LittleEndian = 1
        }

        #region Const Camera Property Values

        private const int DelayCameraReadyWaitMs = 2 * 1000; //Wait 2 sec for the newly powered on camera to "Spin up".
        /// <summary>
        /// Caller-supplied settings. AcquireInitialize reads cameraParams.binning, AcquireSetup
        /// reads a per-channel exposure from acquireParams, and the autofocus methods read
        /// autoFocusParams, which the constructor fills from settings.
        /// </summary>
        public CameraParams cameraParams { get; set; }
        public AcquireParams acquireParams { get; set; }
        public AutoFocusParams autoFocusParams { get; set; }

        #endregion

        #region timer helper objects and methods
        /// <summary>
        /// Created only by TestImageCaptureTiming; the timing helpers dereference them, so they
        /// need that method to have run first.
        /// </summary>
        private Stopwatch _stopwatch;
        private Stopwatch _stopwatchTopLevel;

        #endregion
        #region Disposal and Dispose Related Methods
        /// <summary>
        /// Runs the managed and unmanaged cleanup and then stops the finalizer from repeating it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        [HandleProcessCorruptedStateExceptions] //Try to handle any possible AccessViolationExceptions thrown by native method calls, protect NA from disappearing under these circumstances (as much as possible in Managed code)
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns a second Dispose, Exit or a later finalizer run into a no-op.
            if (!_disposed)
            {
                if (disposing)
                {
                    //Managed Cleanup Code Here
                    try
                    {
                        // Image buffers are released before the camera is disconnected and
                        // disposed.
                        DisposeImageBuffers();

                        //Dispose _cameraInstance here...
                        if (_cameraInstance != null)
                        {
                            // Disconnect is called only while connected; the instance is disposed
                            // either way.
                            if (_cameraInstance.IsConnected())
                            {
                                _cameraInstance.Disconnect();
                            }
                            _cameraInstance.Dispose();
                            _cameraInstance = null;
                        }

                        if (_busMgr != null)
                        {
                            _busMgr.Dispose();
                            _busMgr = null;
                        }
                    }
                    catch (AccessViolationException ave)
                    {
                        // Only AccessViolationException is caught here. Any other exception leaves
                        // Dispose before _disposed is set.
                        Logger.Error(ave.ToString());
                    }
                }

                //Irrespective of the disposing state, free the local image ptr.
                if (_autoFocusBufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_autoFocusBufferPtr);
                    // Zeroing the pointer and size makes AutofocusWait treat the buffer as absent
                    // if it is reached again.
                    _autoFocusBufferPtr = IntPtr.Zero;
                    _autoFocusBufferSize = 0;
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Used by both Dispose and Stop. It disposes the buffer manager and nulls each image field
        /// it disposes; _currentImage normally refers to one of the other two images.
        /// </summary>
        private void DisposeImageBuffers()
        {
            //If called by GC, image buffer may not be disposed, do it explicitly
      
            if (_imageBufferManager != null)
            {
                _imageBufferManager.Dispose();
            }


            if (_currentImage != null)
            {
                _currentImage.Dispose();
                _currentImage = null;
            }

            if (_acquireImage != null)
            {
                _acquireImage.Dispose();
                _acquireImage = null;
            }

            if (_autofocusImage != null)
            {
                _autofocusImage.Dispose();
                _autofocusImage = null;
            }
        }

        /// <summary>
        /// Passes false, so only the unmanaged autofocus buffer is freed; the FlyCapture objects
        /// are left to their own finalization.
        /// </summary>
        ~Camera()
        {
            // Do not re-create Dispose clean-up code here.
            Dispose(false);
        }

        /// <summary>
        /// Writes through the shared logger at Debug level only when _logLowLevelIO is set.
        /// </summary>
        private void LogDebug(string sMessage)
        {
            if (_logLowLevelIO)
            {
                Logger.Debug(sMessage);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns true for exactly the nine CAMERA_* codes checked below and false for any other
        /// code, including NO_ERROR.
        /// </summary>
        public static bool IsCameraRelated(RESULT result)
        {
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_START_ACQUIRE_ERR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_START_ERR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_AUTOFOCUS_INSTANTIATE_ERR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_ACQUIRE_IMAGE_STOP_ERROR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_STOP_ERR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_TEMPERATURE_NOT_SUPPORTED) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_POLL_EXPOSURE_COMPLETE_ERROR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_ACQUIRE_IMAGE_ERR) 
                return true;
            if (result == nCounterHW.Shared.Types.RESULT.CAMERA_BUFFER_OUTOFSYNC) 
                return true;
            return false;
        }


        #endregion

        #region Methods Called by AnalyzerInternal/Acquire


        /// <param name="binning">For 1x1 binning set to 1, for 2x2 Binning, set to 2, etc.</param>
        public RESULT TestImageCaptureTiming(int iterations, float exposureMs, int binning, AcquireResults results)
        {
            // Benchmarks the capture cycle: it initializes once, then repeats setup, capture and
            // wait, storing each phase's milliseconds and logging the mean and standard deviation.
            // results.channelResultsList[0] must carry a destination large enough for one frame at
            // the requested binning.
            _stopwatch = new Stopwatch();
            _stopwatchTopLevel = new Stopwatch();

            RESULT result;

            List<long> setupTimes = new List<long>(iterations);
            List<long> captureTimes = new List<long>(iterations);
            List<long> waitTimes = new List<long>(iterations);

            // The binning change is left in place after the method returns; only the exposure is
            // restored.
            cameraParams.binning = (short)binning;
            // Saved so the finally block can put channel 0's exposure back, even when a step
            // fails.
            var saveExposureTime = acquireParams.channelParams[0].exposureTime;
            acquireParams.channelParams[0].exposureTime = exposureMs;
            try
            {
                StartTimingAnalysisTopLevel();

                StartTimingAnalysis();
                result = AcquireInitialize();
                StopTimingAnalysis("AcquireInitialize()");
                // A return inside try captures the value before finally runs, so these early
                // returns still report the failing code although finally assigns NO_ERROR.
                if (result != RESULT.NO_ERROR) 
                    return result;

                for (int i = 0; i < iterations; i++)
                {
                    StartTimingAnalysis();
                    result = AcquireSetup(0);
                    setupTimes.Add(StopTimingAnalysis("AcquireStart()"));
                    if (result != RESULT.NO_ERROR) 
                        return result;

                    StartTimingAnalysis();
                    result = CaptureImage();
                    captureTimes.Add(StopTimingAnalysis("CaptureImage()"));
                    if (result != RESULT.NO_ERROR) 
                        return result;

                    StartTimingAnalysis();
                    result = AcquireWait(results.channelResultsList[0]);
                    waitTimes.Add(StopTimingAnalysis("AcquireWait()"));
                    if (result != RESULT.NO_ERROR) 
                        return result;

                }

                // The binning appears twice, so binning 2 prints as "2x2".
                Logger.DebugFormat("{0}x{0} Binning Test Results - {1} Iteration(s) @ {2} MS exposure.", binning, iterations, exposureMs);

                double average;
                // With zero iterations the lists stay empty and Enumerable.Average throws
                // InvalidOperationException, which propagates after the finally block has run.
                average = setupTimes.Average();
                Logger.DebugFormat("Setup Time - Average = {0} ms, Stdev = {1} ms", average, StdDev(setupTimes, average));

                average = captureTimes.Average();
                Logger.DebugFormat("Capture Time - Average = {0} ms, Stdev = {1} ms", average, StdDev(captureTimes, average));

                average = waitTimes.Average();
                Logger.DebugFormat("Wait (Image Transfer/Copy) Time - Average = {0} ms, Stdev = {1} ms", average, StdDev(waitTimes, average));

            }
            finally
            {
                // Runs on success, on early return and on exception, so capture is always stopped.
                // Its own result is ignored.
                AcquireFinish();

                StopTimingAnalysisTopLevel("PerformImageCaptureTimingTest()");
                result = RESULT.NO_ERROR;

                acquireParams.channelParams[0].exposureTime = saveExposureTime;
            }
            return result;
        }

        /// <summary>
        /// Sample standard deviation with an n-1 divisor. For example, 10, 12 and 14 ms with
        /// average 12 give squared deviations summing to 8; 8 / 2 = 4, and the square root is 2.
        /// </summary>
        private static double StdDev(List<long> values, double average)
        {
            var sumOfSquares = values.Sum(d => (Math.Pow(d - average, 2)));
            return Math.Sqrt(sumOfSquares / (values.Count() - 1));
        }

        /// <summary>
        /// Requires a successful Start, which creates the buffer manager and the camera. SetBinning
        /// must run first so the buffer and later copies use the new dimensions, and StartCapture
        /// comes last, once the format is fixed.
        /// </summary>
        internal RESULT AcquireInitialize()
        {
            try
            {
                if (!_simulate)
                {
                    SetBinning(cameraParams.binning);
                    //Need a buffer
                    _acquireImage = _imageBufferManager.GetImageBuffer();
                    _currentImage = _acquireImage;
                    StartCapture();
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("AcquireInitialize", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }

            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// channelIndex selects the exposure from acquireParams.channelParams. A trigger-ready
        /// timeout throws from PollForTriggerReady and is reported as CAMERA_START_ACQUIRE_ERR.
        /// </summary>
        internal RESULT AcquireSetup(int channelIndex)
        {
            try
            {
                if (!_simulate)
                {
                    SetExposure(acquireParams.channelParams[channelIndex].exposureTime);
                    PollForTriggerReady();
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("AcquireSetup", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Passes on StartImageAcquisition's code, which can be
        /// CAMERA_POLL_EXPOSURE_COMPLETE_ERROR; only exceptions become CAMERA_START_ACQUIRE_ERR.
        /// </summary>
        internal RESULT CaptureImage()
        {
            try
            {
                if (!_simulate)
                {
                    return StartImageAcquisition();
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("CaptureImage", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// results.destination must hold at least width * height ushorts for the current binning.
        /// Codes from GrabImage or the copy pass straight through.
        /// </summary>
        internal RESULT AcquireWait(ChannelResults results)
        {
            try
            {
                if (!_simulate)
                {
                    return FinishImageAcquisition(results, _currentImageWidth, _currentImageHeight, EndianFormat.LittleEndian);
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("AcquireWait", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Pairs with the StartCapture in AcquireInitialize; a failure to stop is reported as
        /// CAMERA_ACQUIRE_IMAGE_STOP_ERROR.
        /// </summary>
        internal RESULT AcquireFinish()
        {
            if (!_simulate)
            {
                try
                {
                    StopCapture();
                }
                catch (Exception e)
                {
                    LogMessageAndCheckCauseType("AcquireFinish", e);
                    return RESULT.CAMERA_ACQUIRE_IMAGE_STOP_ERROR;
                }
            }
            return RESULT.NO_ERROR;
        }

        #endregion

        #region Methods Called by AnalyzerInternal/AutoFocus 

        /// <summary>
        /// Unlike acquisition, the autofocus frame is a new ManagedImage sized from the dimensions
        /// SetBinning just computed, and it becomes _currentImage, so GrabImage fills it.
        /// </summary>
        internal RESULT AutofocusInitialize()
        {
            try
            {
                if (!_simulate)
                {
                    SetBinning(autoFocusParams.binning);
                    
                    //Need a buffer
                    _autofocusImage = new ManagedImage((uint)_currentImageHeight, (uint)_currentImageWidth, PixelFormat.PIXEL_FORMAT_MONO16);
                    _currentImage = _autofocusImage;

                    LogDebug(string.Format("Autofocus setup: Image Height: {0}, Image Width: {1}, Scoring Method: {2}", _currentImageHeight, _currentImageWidth, autoFocusParams.scoringMethod));
                    StartCapture();
                }

            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("AutofocusInitialize", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }

            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Same sequence as AcquireSetup, but the exposure comes from autoFocusParams.
        /// </summary>
        internal RESULT AutofocusSetup()
        {
            try
            {
                if (!_simulate)
                {
                    SetExposure(autoFocusParams.exposureTime);
                    PollForTriggerReady();
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("AutofocusSetup", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        //ChannelResults holds an IntPtr (destination) that temporarily stores transferred image.
        //It is then passed to the AF scorer which computes a scalar focus value.

        internal RESULT AutofocusWait(AFSliceResults slice)
        {
            // Scores one autofocus frame. It reuses a Camera-owned unmanaged buffer, lends its
            // pointer to a temporary ChannelResults for the copy and the scoring, then takes the
            // pointer back.
            try
            {
                if (!_simulate)
                {
                    var results = new ChannelResults();
                    // Two bytes per pixel. For example, a 1024x768 frame needs 1 572 864 bytes; a
                    // binning change alters this size and triggers reallocation.
                    int currentImageBufferSize = _currentImageWidth * _currentImageHeight * sizeof(UInt16);
                    if (_autoFocusBufferPtr == IntPtr.Zero ||
                        _autoFocusBufferSize != currentImageBufferSize)
                    {
                        if (_autoFocusBufferPtr != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(_autoFocusBufferPtr);
                        }
                        _autoFocusBufferPtr = Marshal.AllocHGlobal(currentImageBufferSize);
                        _autoFocusBufferSize = currentImageBufferSize;
                    }
                    results.destination = _autoFocusBufferPtr;
                    RESULT error = FinishImageAcquisition(results, _currentImageWidth, _currentImageHeight, EndianFormat.LittleEndian);
                    if (error != RESULT.NO_ERROR) return error;
                    AutoFocusScorer.Score(results, _currentImageHeight, _currentImageWidth, autoFocusParams.scoringMethod, slice);

                    Logger.DebugFormat("Autofocus Slice Results: Score: {0:0.00}, Min Intensity: {1}, Avg. Intensity: {2}, Max Intensity: {3}",
                        slice.score, slice.minIntensity, slice.avgIntensity, slice.maxIntensity);
                    // Clearing the pointer stops the temporary ChannelResults from holding the
                    // shared buffer; only Dispose frees it.
                    results.destination = IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("AutofocusWait", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Pairs with the StartCapture in AutofocusInitialize.
        /// </summary>
        internal RESULT AutofocusFinish()
        {
            if (!_simulate)
            {
                try
                {
                    StopCapture();
                }
                catch (Exception e)
                {
                    LogMessageAndCheckCauseType("AutofocusFinish", e);
                    return RESULT.CAMERA_ACQUIRE_IMAGE_STOP_ERROR;
                }
            }
            return RESULT.NO_ERROR;
        }
        #endregion

        #region Methods Called by AnalyzerInternal/Dryrun
        /// <summary>
        /// Touches no camera hardware; Start does the connecting. Enum.Parse throws
        /// ArgumentException when a setting does not name a member of the enum.
        /// </summary>
        internal Camera(bool simulate)
        {
            _simulate = simulate;
            // Assigns the static field, so constructing a simulated camera also switches every
            // instance to the mock interface.
            SystemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();

            var afEmissionFilterColor = (LightEngine.EMISSION_FILTER_COLOR)
                Enum.Parse(typeof(LightEngine.EMISSION_FILTER_COLOR), Settings.Default.CameraAutoFocusEmissionFilterColor);

            var afLedColor = (LightEngine.LED_COLOR)Enum.Parse(typeof(LightEngine.LED_COLOR), Settings.Default.CameraAutoFocusLightColor);

            acquireParams = new AcquireParams();
            cameraParams = new CameraParams();
            autoFocusParams = new AutoFocusParams
            {
                binning = Settings.Default.CameraAutoFocusBinning,
                emissionColor = afEmissionFilterColor,
                exposureTime = Settings.Default.CameraAutoFocusExposureTime,
                ledColor = afLedColor,
                ledIntensity = Settings.Default.CameraAutoFocusLightIntensity,
                scoringMethod = Settings.Default.CameraAutoFocusScoringMethod,
                stepSize = Settings.Default.CameraAutoFocusStepSize
            };
        }
        /// <summary>
        /// Does nothing and always returns NO_ERROR.
        /// </summary>
        internal RESULT Init()
        {
            return RESULT.NO_ERROR;
        }
        /// <summary>
        /// Rescans the bus and reports true only when exactly one camera is present. Any exception,
        /// including the NullReferenceException raised when Start has not created _busMgr, gives
        /// false.
        /// </summary>
        public bool IsStillAlive()
        {
            try
            {
                _busMgr.RescanBus();
                if (_busMgr.GetNumOfCameras() == 1)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Connects with retries, applies hardware defaults, then fixes 1x1 binning and sizes the
        /// image buffer manager. These steps must stay in this order because each reads what the
        /// previous one set.
        /// </summary>
        internal RESULT Start()
        {
            if (!_simulate)
            {
                try
                {
                    _busMgr = new ManagedBusManager();
                    bool cameraStarted = false;
                    // With a setting of 3 this makes up to three attempts, sleeping 2 s after each
                    // failure, including the last. A setting of 0 makes no attempt and returns
                    // CAMERA_START_ERR.
                    for (int retry = Settings.Default.CameraDetectionRetries, i = 0; i < retry; i++)
                    {
                        if (StartCamera())
                        {
                            cameraStarted = true;
                            break;
                        }
                        System.Threading.Thread.Sleep(DelayCameraReadyWaitMs);
                    }

                    if (!cameraStarted)
                    {
                        return RESULT.CAMERA_START_ERR;
                    }

                    //now call other init code that needs a connected camera.
                    RESULT result = InitializeCameraHardware();
                    if (result != RESULT.NO_ERROR)
                    {
                        return result;
                    }

                    // -1 never matches a real binning, so the SetBinning call below always writes
                    // the format.
                    _lastBinning = -1;
                    SetBinning(BinningDefault);
                    // Constructed after SetBinning so that its buffers match the 1x1 dimensions.
                    _imageBufferManager = new ImageBufferManager(_currentImageWidth, _currentImageHeight, PixelByteFormat);

                }
                catch (Exception e)
                {
                    LogMessageAndCheckCauseType("Start", e);
                    return RESULT.CAMERA_START_ERR;
                }
            }

            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Succeeds only when the bus shows exactly one camera and the connect leaves it connected.
        /// Any other count triggers a rescan so the next retry sees fresh bus state.
        /// </summary>
        private bool StartCamera()
        {
            try
            {
                uint camCount = _busMgr.GetNumOfCameras();
                if (camCount == 1)
                {
                    _guid = _busMgr.GetCameraFromIndex(0);
                }
                else
                {
                    Logger.Debug("Unexpected number of cameras found: " + camCount);
                    _busMgr.RescanBus();
                    return false;
                }

                _cameraInstance = new ManagedCamera();
                _cameraInstance.Connect(_guid);
                if (!_cameraInstance.IsConnected())
                {
                    Logger.Debug("Camera not connected yet."); 
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("StartCamera", e);
                return false;
            }
        }

        /// <summary>
        /// Disconnect and disposal sit in separate try blocks, so disposal is still attempted after
        /// a failed disconnect. Only FC2Exception is converted to CAMERA_STOP_ERR; other exceptions
        /// propagate.
        /// </summary>
        internal RESULT Stop()
        {
            RESULT result = RESULT.NO_ERROR;

            Logger.Info("Stopping Camera.");
            if (!_simulate)
            {
                DisposeImageBuffers();

                try
                {
                    if (_cameraInstance != null)
                    {
                        _cameraInstance.Disconnect();
                    }

                }
                catch (FC2Exception fc2e)
                {
                    Logger.Error("Failed to disconnect FlyCapture camera: " + fc2e.Message);
                    result = RESULT.CAMERA_STOP_ERR;
                }


                try
                {
                    if (_cameraInstance != null)
                    {
                        _cameraInstance.Dispose();
                        _cameraInstance = null;
                    }
                    if (_busMgr != null)
                    {
                        _busMgr.Dispose();
                        _busMgr = null;
                    }

                }
                catch (FC2Exception fc2e)
                {
                    Logger.Error("Failed to dispose FlyCapture objects: " + fc2e.Message);
                    result = RESULT.CAMERA_STOP_ERR;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls Dispose(true) directly; a later finalizer run finds _disposed set and does
        /// nothing.
        /// </summary>
        internal void Exit()
        {
            Logger.Info("Exiting Camera - Disposing Object.");
            Dispose(true);
        }

        /// <summary>
        /// In simulate mode this returns NO_ERROR with 0 °C. Otherwise the top bit of the register
        /// must be set for the reading to count.
        /// </summary>
        internal RESULT GetCameraTemperature(out double temperatureC)
        {
            temperatureC = 0;
            if (_simulate)
                return RESULT.NO_ERROR;
            RESULT retVal;
            try
            {
                //The top bit flags that the temperature feature is present
                uint currentHintTemperature = _cameraInstance.ReadRegister(0x82C);
                if ((currentHintTemperature & TriggerFireValue) != 0)
                {
                    // Low 12 bits in tenths of a kelvin. For example, 2981 gives 298.1 K, and
                    // 298.1 - 273.15 = 24.95 °C.
                    uint currentTempRaw = (currentHintTemperature & 0xFFF);
                    //raw is in tenths of Kelvin, Kelvin = C + 273.15
                    double kelvin = currentTempRaw / 10.0;
                    temperatureC = kelvin - 273.15;
                    Logger.InfoFormat("The camera temperature is {0} °C", temperatureC);
                    retVal = RESULT.NO_ERROR;
                }
                else
                {
                    Logger.Info("This camera does not support the temperature feature.");
                    retVal = RESULT.CAMERA_TEMPERATURE_NOT_SUPPORTED;
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("GetCameraTemperature", e);
                retVal = RESULT.CAMERA_TEMPERATURE_NOT_SUPPORTED;
            }
            return retVal;
        }

        /// <summary>
        /// Static and always builds the real system interface, even when an instance was created in
        /// simulate mode. _powered changes only when the board reports NO_ERROR.
        /// </summary>
        internal static RESULT EnablePower(bool enable)
        {
            SystemInterface = new SystemInterfaceCreator().Create();
            var result = SystemInterface.EnablePower((DEVICES)Boards.DEVICES.Camera, enable);
            if (result == RESULT.NO_ERROR)
            {
                _powered = enable;//set static variable
            }
            return result;
        }

        /// <summary>
        /// Returns the state from the last successful EnablePower; it is false until then.
        /// </summary>
        internal static bool IsPowered()
        {
            return _powered;
        }

        #endregion

        #region Private Helper Methods - Camera and Image

        /// <summary>
        /// This method is called directly after starting the camera so we don't really know its state
        /// We can set "sensible" default settings here.
        /// </summary>
        /// <returns></returns>
        private RESULT InitializeCameraHardware()
        {
            // Puts the freshly connected camera into a known state in a fixed order: restore saved
            // settings, write the raw registers, wait for power-up, set the trigger, strobe and
            // properties, then read the sensor size. Any exception becomes
            // CAMERA_START_ACQUIRE_ERR.
            try
            {
                _cameraInstance.RestoreFromMemoryChannel(0);
                _cameraInstance.WriteRegister(0x610, 0x80000000);
                //Enable RAW data mode
                _cameraInstance.WriteRegister(0x1048, 0);

                //Reset Bandwidth Allocation to non-limiting setting of 3,538,944, only necessary to change whem running more than one camera on same bus
                _cameraInstance.WriteRegister(0x12F8, 0);

                //Wait for camera to complete power-up            
                UInt32 registerReading;
                // Sleeps 100 ms between reads of the register written above and leaves once its
                // top bit reads set.
                do
                {
                    System.Threading.Thread.Sleep(100);
                    registerReading = _cameraInstance.ReadRegister(0x610);
                }
                while ((registerReading & 0x80000000) == 0);

                // Throws when the camera lacks a software trigger; the catch below turns that into
                // CAMERA_START_ACQUIRE_ERR.
                EnableSoftwareTriggerMode();

                EnableStrobe();

                SetCameraProperty(PropertyType.AUTO_EXPOSURE, false, Settings.Default.CameraAutoExposureDefault);

                SetCameraProperty(PropertyType.FRAME_RATE, true, Settings.Default.CameraFrameRateDefault);

                SetCameraProperty(PropertyType.TEMPERATURE, false, Settings.Default.CameraTemperatureDefault);

                SetCameraProperty(PropertyType.TRIGGER_DELAY, false, Settings.Default.CameraTriggerDelayDefault);

                // Sharpness is set through its integer valueA, not the absolute value that
                // SetCameraProperty writes, and it is switched off.
                CameraProperty sharpness = _cameraInstance.GetProperty(PropertyType.SHARPNESS);
                sharpness.onOff = false;
                sharpness.autoManualMode = false;
                sharpness.valueA = (UInt32)(Settings.Default.CameraSharpnessDefault);
                _cameraInstance.SetProperty(sharpness);


                SetCameraProperty(PropertyType.SHUTTER, true, Settings.Default.CameraShutterDefaultMs);

                SetCameraProperty(PropertyType.BRIGHTNESS, true, Settings.Default.CameraBrightnessDefault);

                SetCameraProperty(PropertyType.GAMMA, true, Settings.Default.CameraGammaDefault);

                SetCameraProperty(PropertyType.GAIN, true, Settings.Default.CameraGainDefault);

                // Expects a "WxH" string. For example, "1280x960" gives 1280 and 960; another
                // format makes Split or Convert.ToInt32 throw. SetBinning later divides these
                // values.
                var resolutionString = _cameraInstance.GetCameraInfo().sensorResolution;
                _resolutionWidth = Convert.ToInt32(resolutionString.Split('x')[0]);
                _resolutionHeight = Convert.ToInt32(resolutionString.Split('x')[1]);

                FC2Config camConfig = _cameraInstance.GetConfiguration();
                // This timeout also bounds the blocking RetrieveBuffer call in GrabImage.
                camConfig.grabTimeout = TriggerReadyTimeoutMs;
                _cameraInstance.SetConfiguration(camConfig);



            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("InitializeCameraHardware", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Sets external trigger mode with the software trigger as its source, so a frame is
        /// exposed only when FireSoftwareTrigger writes the trigger register.
        /// </summary>
        private void EnableSoftwareTriggerMode()
        {
            if (!CheckSoftwareTriggerPresence())
            {
                throw new Exception("SOFT_ASYNC_TRIGGER not implemented on this camera!");
            }

            // Need to reset the trigger to enable hardare triggering
            TriggerMode triggerMode = _cameraInstance.GetTriggerMode();
            triggerMode.onOff = true;
            triggerMode.mode = 14;//"Hardware trigger switch preset length exposure"
            triggerMode.parameter = 0;
            triggerMode.source = 7;//software trigger

            _cameraInstance.SetTriggerMode(triggerMode);
        }

        /// <summary>
        /// Writes fixed values to the PIO direction and strobe control registers once, during
        /// hardware initialization.
        /// </summary>
        private void EnableStrobe()
        {
            _cameraInstance.WriteRegister(PIODirectionRegister, 0x40000000); //Output
            _cameraInstance.WriteRegister(Strobe1CntRegister, 0x83000000); //Settings for strobe1

        }

        private bool CheckSoftwareTriggerPresence()
        {
            uint registerVal = _cameraInstance.ReadRegister(TriggerInq);
            // Bit 16 (0x10000) of the trigger inquiry register must be set for the software
            // trigger to be available.
            if ((registerVal & 0x10000) != 0x10000) //Supports Soft Trigger
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Busy-waits with no sleep until bit 31 of the trigger register reads 0; for example, a
        /// reading of 0x80000000 keeps it looping. After 5000 ms it logs and throws, which the
        /// callers turn into an error code.
        /// </summary>
        private void PollForTriggerReady()
        {
            LogDebug("Poll for trigger ready.");
            uint triggerReg;
            Stopwatch timeoutStopwatch = new Stopwatch();
            timeoutStopwatch.Reset();
            timeoutStopwatch.Start();
            do
            {
                // The elapsed time is checked before each read, so the register is always read at
                // least once.
                if (timeoutStopwatch.ElapsedMilliseconds > TriggerReadyTimeoutMs)
                {
                    timeoutStopwatch.Stop();
                    string message = string.Format("Camera Trigger Ready timeout: {0} mS", TriggerReadyTimeoutMs);
                    Logger.Error(message);
                    throw new Exception(message);
                }
                triggerReg = _cameraInstance.ReadRegister(SoftwareTriggerRegister);
            } while ((triggerReg >> TriggerReadyBit) != 0);

            if (timeoutStopwatch.IsRunning)
            {
                timeoutStopwatch.Stop();
            }
        }

        /// <summary>
        /// Waits for bit 1 of the GPIO control register to clear, sleeping 1 ms between reads. The
        /// timeout is GPIOReadTimeoutMs (10 s); its exception is logged and returned as
        /// CAMERA_POLL_EXPOSURE_COMPLETE_ERROR.
        /// </summary>
        private RESULT PollForExposureComplete()
        {
            try
            {
                uint gpioControlReg;
                Stopwatch timeoutStopwatch = new Stopwatch();
                timeoutStopwatch.Reset();
                timeoutStopwatch.Start();
             
                do
                {
                    if (timeoutStopwatch.ElapsedMilliseconds > GPIOReadTimeoutMs)
                    {
                        timeoutStopwatch.Stop();
                        string message = string.Format("Exposure timeout: {0} mS", GPIOReadTimeoutMs);
                        Logger.Error(message);
                        throw new Exception(message);
                    }

                    System.Threading.Thread.Sleep(1);
                    gpioControlReg = _cameraInstance.ReadRegister(GPIOControlRegister);
                } while (((gpioControlReg >> ExposureCompleteBit) & 1) != 0); //bit not set ==0: image recording complete

                if (timeoutStopwatch.IsRunning)
                {
                    timeoutStopwatch.Stop();
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("PollForExposureComplete", e);
                return RESULT.CAMERA_POLL_EXPOSURE_COMPLETE_ERROR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Writes bit 31 to the trigger register; the caller's Setup step must first have seen that
        /// bit clear in PollForTriggerReady.
        /// </summary>
        private void FireSoftwareTrigger()
        {
            _cameraInstance.WriteRegister(SoftwareTriggerRegister, TriggerFireValue);
        }

        /// <summary>
        /// Skips the property write when the new value equals the cached one within Single.Epsilon.
        /// For example, a second call with 20 ms only logs. The cache starts at 0, so a first
        /// request of 0 ms is also skipped.
        /// </summary>
        private void SetExposure(float exposureInMs)
        {
            if (Math.Abs(_currentExposureTime - exposureInMs) < Single.Epsilon)
            {
                LogDebug(string.Format("Shutter speed not modified, already set to {0} mS.", _currentExposureTime));
                return;
            }

            _currentExposureTime = exposureInMs;
            LogDebug(string.Format("Setting Shutter Speed (exposure time) to {0} mS.", exposureInMs));
            SetCameraProperty(PropertyType.SHUTTER, true, exposureInMs);
        }

        /// <summary>
        /// Maps the requested binning to a camera mode and an effective divisor, then writes the
        /// Format7 image settings. The call is skipped when the request equals _lastBinning.
        /// </summary>
        private void SetBinning(int binning)
        {
            if (_lastBinning == binning)
            {
                LogDebug("Binning not changed, value = " + binning);
                return;
            }
            Format7ImageSettings format7Settings = new Format7ImageSettings();
            int availableBinningValue = 1;
            Mode cameraModeValue;
            // 2 uses MODE_1 with divisor 2 and 4 uses MODE_5 with divisor 4. 3 and every other
            // value fall back to MODE_0 at full resolution.
            switch (binning)
            {
                case 2:
                    {
                        cameraModeValue = Mode.MODE_1;
                        availableBinningValue = 2;
                        break;
                    }
                case 3: //Cannot do 3x3 binning, use 1x1
                    {
                        cameraModeValue = Mode.MODE_0;
                        break;
                    }
                case 4:
                    {
                        cameraModeValue = Mode.MODE_5;
                        availableBinningValue = 4;
                        break;
                    }
                default:
                    {
                        cameraModeValue = Mode.MODE_0;
                        break;
                    }
            }
            // For example, a 1280x960 sensor with binning 2 gives 640x480, and the value passed
            // with the settings is 307 200.
            _currentImageWidth = _resolutionWidth / availableBinningValue;
            _currentImageHeight = _resolutionHeight / availableBinningValue;
            var packetSizeValue = _currentImageWidth * _currentImageHeight;

            format7Settings.height = (UInt32) _currentImageHeight; 
            format7Settings.width = (UInt32) _currentImageWidth; 
            
            format7Settings.mode = cameraModeValue;
            format7Settings.pixelFormat = PixelFormat.PIXEL_FORMAT_MONO16;
            format7Settings.offsetX = 0;
            format7Settings.offsetY = 0;

            _cameraInstance.SetFormat7Configuration(format7Settings, packetSizeValue);
            LogDebug(string.Format("Setting Camera binning: last = {0}, new = {1}", _lastBinning, binning));
            _lastBinning = binning;
        }

        /// <summary>
        /// Writes one property in manual mode with absolute control, so value is taken in the
        /// property's absolute units (milliseconds for SHUTTER). enable decides whether the
        /// property is on.
        /// </summary>
        private void SetCameraProperty(PropertyType cameraPropertyType, bool enable, float value)
        {
            //get the property to modify
            CameraProperty property = _cameraInstance.GetProperty(cameraPropertyType);

            //Set properties we want.
            property.onOff = enable;
            property.autoManualMode = false; //0 == Manual
            property.absControl = true;
            property.absValue = value;
            property.onePush = false;

            string onOffStr = enable ? "ON" : "OFF";
            LogDebug(string.Format("Setting Camera Property: {0}, {1}, Value = {2}", cameraPropertyType, onOffStr, value));
            _cameraInstance.SetProperty(property);
        }

        #endregion

        #region Private Helper Methods - Acquire
        
        /// <summary>
        /// Fires the trigger and then blocks until the exposure-complete bit clears. The frame is
        /// still in the camera afterwards, so AcquireWait or AutofocusWait must follow to transfer
        /// it.
        /// </summary>
        private RESULT StartImageAcquisition()
        {
            //Take a timestamp
            Stopwatch timestamp = new Stopwatch();
            timestamp.Restart();

            LogDebug("Start Image Acquisition - First trigger poll Complete, fire software trigger to start exposure/capture.");
            FireSoftwareTrigger();

            LogDebug("Start Image Acquisition - Capture started, second trigger poll started.");
            RESULT result = PollForExposureComplete();
            if (result != RESULT.NO_ERROR)
            {
                Logger.Error("Timeout during 'exposure completion polling' task execution.");
                return result;
            }

            LogDebug("Start Image Acquisition - second poll complete (image captured but not yet transferred).");

            timestamp.Stop();
            LogDebug(string.Format("Image Capture time: {0} milliseconds", timestamp.ElapsedMilliseconds));
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Retrieves the frame into _currentImage and copies width * height pixels into
        /// results.destination, dividing each pixel by 16. On an exception it stops capture, zeroes
        /// the destination and returns CAMERA_ACQUIRE_IMAGE_ERR.
        /// </summary>
        private unsafe RESULT FinishImageAcquisition(ChannelResults results, int imageWidth, int imageHeight, EndianFormat endianOutputFormat)
        {

            try
            {
                RESULT result = GrabImage();
                if (result != RESULT.NO_ERROR)
                {
                    return result;
                }

                if (results.destination == IntPtr.Zero)
                {
                    Logger.ErrorFormat("Uninitialized Image Buffer Error!");
                    //Make sure we Stop the Capture
                    StopCapture();
                }

                if (endianOutputFormat != EndianFormat.LittleEndian)
                {
                    Logger.ErrorFormat("Error: Expecting Little Endian image data format.");
                    //Make sure we Stop the Capture
                    StopCapture();
                }

                //Copy the grabbed image into the ChannelResults unmanaged memory location.

                unsafe
                {
                    var currentImagePtr = (ushort*)_currentImage.data;
                    var destImagePtr = (ushort*)results.destination.ToPointer();
                    int totalIterations = imageWidth * imageHeight;

                    // Dividing by 16 drops the low 4 bits. For example, a raw 65520 (0xFFF0)
                    // becomes 4095, so the output stays within 0 to 4095.
                    for (int i = 0; i < totalIterations; i++)
                    {
                        //shift out the 4 low bits of each pixel
                        destImagePtr[i] = (ushort)((ushort)currentImagePtr[i] / 16);
                    }
                }

                LogDebug(string.Format("Finish Image Acquisition."));
                return RESULT.NO_ERROR;

            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("FinishImageAcquisition", e);

                // Kept in its own try because StopCapture or the destination writes can also
                // throw; any such failure is only logged.
                try
                {
                    StopCapture();

                    //Wipe out any data in our "transfer memory" so the image holds no bogus data.
                    var destImagePtr = (ushort*)results.destination.ToPointer();
                    int totalIterations = imageWidth * imageHeight;

                    for (int i = 0; i < totalIterations; i++)
                    {
                        destImagePtr[i] = 0;
                    }
                }
                catch (Exception e1)
                {
                    //Given that we want the AcquireStop and AcquireFinish calls to clean up, we still proceed in the face of another exception here at some risk of failing in the cleanup of a bad state, but the risk is small - if were going to fail, its probably better that it come from more cleanup code, which we're not going to add here.
                    LogMessageAndCheckCauseType("FinishImageAcquisition: exception handler", e1);
                }

                return RESULT.CAMERA_ACQUIRE_IMAGE_ERR;
            }
        }

        /// <summary>
        /// Blocks in RetrieveBuffer until a frame arrives or grabTimeout expires. It then rejects a
        /// frame whose byte count is not 2 * width * height, returning CAMERA_BUFFER_OUTOFSYNC.
        /// </summary>
        private RESULT GrabImage()
        {
            try
            {
                LogDebug("Starting to retrieve the image buffer.");
                //blocking wait for ready state.
                _cameraInstance.RetrieveBuffer(_currentImage);

                LogDebug("Finished retrieving the image buffer.");

                //Now lets check the size, there shouldnt be a problem but we need to make sure
                var expectedDataSize = (int)(2 * (_currentImageWidth * _currentImageHeight)); //2 bytes per pixel
                // For example, 640x480 expects 614 400 bytes; any other received size fails the
                // check.
                var receivedDataSize = (int)_currentImage.receivedDataSize;
                if (receivedDataSize != expectedDataSize)
                {
                    Logger.ErrorFormat("Only retrieved {0} of {1} image bytes.", receivedDataSize, expectedDataSize);
                    return RESULT.CAMERA_BUFFER_OUTOFSYNC;
                }
            }
            catch (Exception e)
            {
                LogMessageAndCheckCauseType("GrabImage", e);
                return RESULT.CAMERA_START_ACQUIRE_ERR;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Logs the method tag with the message. For an FC2Exception it also logs the CauseType the
        /// library reports.
        /// </summary>
        private void LogMessageAndCheckCauseType(string sMethod, Exception exception)
        {
            Logger.Error(sMethod +": "+exception.Message);
            if (exception is FC2Exception)
            {
                var fc2e = exception as FC2Exception;
                Logger.ErrorFormat("FC2Exception.CauseType: {0}", fc2e.CauseType);
            }
        }

        /// <summary>
        /// Begins streaming on the camera; the matching StopCapture comes from AcquireFinish,
        /// AutofocusFinish or an error path.
        /// </summary>
        private void StartCapture()
        {
            LogDebug("Starting Image Capture.");
            _cameraInstance.StartCapture();
        }

        
        /// <summary>
        /// Also called from the error paths in FinishImageAcquisition.
        /// </summary>
        private void StopCapture()
        {
            _cameraInstance.StopCapture();
            LogDebug("Stopped Image Capture.");

        }
        #endregion

        #region Timing Related Methods
        /// <summary>
        /// Separate stopwatch for whole-test timing, so the per-phase stopwatch can restart inside
        /// it.
        /// </summary>
        private void StartTimingAnalysisTopLevel()
        {
            _stopwatchTopLevel.Restart();
        }
        private void StopTimingAnalysisTopLevel(string locationTag)
        {
            _stopwatchTopLevel.Stop();
            // Goes through LogDebug, so it appears only when _logLowLevelIO is set.
            LogDebug(string.Format(locationTag + " time: {0} milliseconds", _stopwatchTopLevel.ElapsedMilliseconds));
        }

        private void StartTimingAnalysis()
        {
            _stopwatch.Restart();
        }

        /// <summary>
        /// Logs at Debug level whatever _logLowLevelIO says and returns the elapsed milliseconds
        /// that TestImageCaptureTiming stores.
        /// </summary>
        private long StopTimingAnalysis(string locationTag)
        {
            _stopwatch.Stop();
            Logger.DebugFormat(locationTag + " time: {0} milliseconds", _stopwatch.ElapsedMilliseconds);
            return _stopwatch.ElapsedMilliseconds;
        }

        #endregion
    }

}
