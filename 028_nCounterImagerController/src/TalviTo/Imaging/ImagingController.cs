/*
 * Drives one imaging instrument through a single shared controller instance. Initialize creates
 * the helpers, reads the settings, picks a real or simulated scanner from the simulation mode,
 * sizes the image buffers and builds the auto-focus parameters. It must run before AutoFocus or
 * CaptureFov, which call Validate and throw while the scanner, buffers or auto-focus parameters
 * are missing. CaptureFov pushes four channel settings to the hardware, resolves the stage
 * position, moves the stage when needed, acquires into a buffer and writes every channel as a page
 * of one image file, returning its path. ZMove and AutoFocus work through the shared analyzer
 * library, and failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TalviTo.IO;
using TalviTo.DeviceInterfaces;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigSC;
using TalviTo.AnalyzerLib;
using nCounterHW.Shared.Types;
using TalviTo.NanoIO;
using TalviTo.NanoCore;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.IC2;

namespace TalviTo.Imaging
{
    public sealed class ImagingController
    {
        /// <summary>
        /// Created when the class is first used; the private constructor leaves every field null
        /// until InitObjects runs.
        /// </summary>
        private static readonly ImagingController _instance = new ImagingController();
        private NanoScanner m_Scanner;
        private Settings m_Settings;
        private AcquireBufferHelper m_ImageBuffer;
        private ImagerParamsConverter m_Converter;
        private ImagerParamsSetter m_ImagerSetter;
        /// <summary>
        /// Per-axis tolerance read by EqualsRoughly; InitObjects sets it to 1, 1 and 0.01.
        /// </summary>
        private NanoCoordinate m_CoordBufferXYZ;
        private NanoCoordinate m_CoordNoMove; // used Nan here to not to move an axis
        private AutoFocusParams m_AFParams;
        /// <summary>
        /// Receives status messages from SetState, SetupOEMControllers and ZMove; each InitObjects
        /// call replaces it with a new instance.
        /// </summary>
        public DeviceBase BaseDevice;       

        private ImagingController() { }

        public static ImagingController Instance
        {
            get
            {
                return _instance;
            }
        }


        /// <summary>
        /// Resets the controller before settings are read: it clears the scanner and settings,
        /// creates a fresh converter and buffer helper, and builds the tolerance and all-NaN
        /// coordinates. m_ImagerSetter and m_AFParams are left untouched here; Initialize sets them
        /// later.
        /// </summary>
        public void InitObjects()
        {

            this.m_Scanner = null;
            this.m_Settings = null;
            this.m_Converter = new ImagerParamsConverter();
            this.m_ImageBuffer = new AcquireBufferHelper();

            double deltaX = 1;
            double deltaY = 1;
            double deltaZ = 0.01;
            m_CoordBufferXYZ = new NanoCoordinate(deltaX, deltaY, deltaZ);
            m_CoordNoMove = new NanoCoordinate(double.NaN, double.NaN, double.NaN);
            BaseDevice = new DeviceBase();
        }

        /// <summary>
        /// Either returns true or throws with a message naming the first missing piece, checked in
        /// this order: scanner, connection, buffers, auto-focus parameters.
        /// </summary>
        private bool Validate()
        {
            if (m_Scanner == null)
            {
                throw new Exception("Instrument controller not initialized.");
            }
            if (!m_Scanner.IsConnected())
            {
                throw new Exception("Instrument controller not connected.");
            }
            if (m_ImageBuffer == null)
            {
                throw new Exception("Image buffers must be initialized.");
            }
            if (null == m_AFParams)
            {
                throw new Exception("Auto Focus parameters not initialized.");
            }
            return true;
        }

        /// <summary>
        /// Builds scan folder, backslash, timestamp, "_F", X.Y.Z and the raw image extension. The
        /// int casts truncate toward zero, so (12.7, -3.4, 0.9) gives the suffix 12.-3.0, and
        /// captures in the same second at positions with the same integer parts get the same path.
        /// </summary>
        private string DetermineFovFullPath(NanoCoordinate now)
        {
            string suffix = string.Format("{0}.{1}.{2}", (int)now.X, (int)now.Y, (int)now.Z);
            string fullPath = m_Settings.Folders.Scan;
            string fileName = string.Format("{0}_F{1}", DateTime.Now.ToString("yyyyMMdd-hhmmss"), suffix);
            return string.Format("{0}\\{1}{2}", fullPath, fileName, NanoScanConstants.ExtDotRawImageFile);
        }

        /// <summary>
        /// Product name from the executing assembly's attribute, or empty text when it has none;
        /// combined with AssemblyVersion for the Software metadata.
        /// </summary>
        private static string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        private static string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Sizes the buffers from the configured image height and width, so it can only run after
        /// the settings are read.
        /// </summary>
        private bool InitializeBuffers()
        {
            if (!m_ImageBuffer.InitializeBuffers(m_Settings.Fov.Image.Height, m_Settings.Fov.Image.Width))
            {
                throw new Exception(m_ImageBuffer.Error);
            }
            return true;
        }

        /// <summary>
        /// set state of imaging controller core and camera
        /// </summary>
        private bool SetState(FovKey fov, IList<NanoChannelParams> ncps)
        {
            // Only the first four entries are converted; any extra entries are ignored.
            if (ncps.Count < 4)
            {
                throw new Exception("Fewer than four input channel params. Check Workflow.config for channel settings.");
            }

            AcquireParams acquire = new AcquireParams();
            for (int i = 0; i < 4; i++)
            {
                acquire.channelParams.Add(m_Converter.GetChannel(ncps[i]));
            }

            ImagerParams imagerParams = new ImagerParams();
            imagerParams.Acquire = acquire;
            // Left null here; the AutoFocus method hands its own parameters to the library's
            // camera.
            imagerParams.AutoFocus = null;
            imagerParams.Camera = m_Converter.GetCamera(fov);

            bool result = SetStateCore(imagerParams);

            // The values logged below are read from the analyzer library's camera after
            // SetStateCore, not from the local parameters.
            this.BaseDevice.DoStatusMsg("Imaging Controller Analyzer Lib settings: ");
            for (int i = 0; i <= 3; i++)
            {
                // When the library has no camera, no per-channel lines are logged.
                if (null != AnalyzerLibrary.Instance.camera)
                {
                    this.BaseDevice.DoStatusMsg("Channel [" + i + "] Acquire LED Color: " + AnalyzerLibrary.Instance.camera.acquireParams.channelParams[i].ledColor);
                    this.BaseDevice.DoStatusMsg("Channel [" + i + "] Acquire Exposure: " + AnalyzerLibrary.Instance.camera.acquireParams.channelParams[i].exposureTime);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true or throws with the setter's error text; m_ImagerSetter is only created at
        /// the end of Initialize.
        /// </summary>
        private bool SetStateCore(ImagerParams imagerParams)
        {
            if (!m_ImagerSetter.SetParams(imagerParams))
            {
                throw new Exception(m_ImagerSetter.Error);
            }
            return true;
        }

        /// <summary>
        /// True when no axis differs by more than its tolerance. With tolerances 1, 1 and 0.01,
        /// (10, 20, 5.000) and (10.8, 19.5, 5.005) match, while a Z difference of 0.02 does not. A
        /// NaN axis makes the comparison false, so that axis counts as matching.
        /// </summary>
        private bool EqualsRoughly(NanoCoordinate a, NanoCoordinate b)
        {
            if (Math.Abs(a.X - b.X) > m_CoordBufferXYZ.X)
            {
                return false;
            }
            if (Math.Abs(a.Y - b.Y) > m_CoordBufferXYZ.Y)
            {
                return false;
            }
            if (Math.Abs(a.Z - b.Z) > m_CoordBufferXYZ.Z)
            {
                return false;
            }
            return true;
        }

        // chk for coord nan, nan, nan
        private bool IsMove(NanoCoordinate coord)
        {
            // A null coordinate counts as no move, just like one with any NaN axis.
            if (null == coord)
                return false;

            if (double.IsNaN(coord.X) || double.IsNaN(coord.Y) || double.IsNaN(coord.Z))
                return false;

            return true;
            
        }

        /// <summary>
        /// Stage handling happens only when next is a real coordinate. The current position is
        /// read; the stage moves to now when now lies outside the tolerance, and a null now is
        /// replaced by the read position. When next is null or has a NaN axis, now is used as
        /// given, and CaptureFov always passes it non-null.
        /// </summary>
        private IRESULT Acquire(NanoCoordinate now, NanoCoordinate next, NanoAcquireResults results)
        {
            // Channel intensities are copied back from acqRes into results only after a successful
            // snapshot.
            AcquireResults acqRes = results.ToObdavo();
            IRESULT res = IRESULT.OK;

            bool move = true;
            if (IsMove(next))
            {
                NanoCoordinate before = m_Scanner.GetStagePosition();
                if (null == before)
                {
                    // A failed position read skips both the move and the snapshot, and the error
                    // code is returned.
                    res = IRESULT.INTERNAL_ERROR;
                }
                else if (now != null)
                {
                    move = !EqualsRoughly(now, before);
                    if (move)
                    {
                        NanoCoordinate.Subtract(before, now);
                        // A failed move throws with the scanner's error instead of returning a
                        // code.
                        res = m_Scanner.MoveAbsolute(MoveAxisType.ALL_AXES, now.X, now.Y, now.Z);
                        if (res != IRESULT.OK)
                        {
                            throw new Exception(m_Scanner.Error);
                        }
                    }
                }
                else
                {
                    now = new NanoCoordinate(before);
                }
            }

            // Take HW snapshot
            if (res == IRESULT.OK)
            {
                res = m_Scanner.Acquire(now.X, now.Y, now.Z, acqRes);
                if (res == IRESULT.OK)
                {
                    // Copied by index, so results.Channels needs at least as many entries as the
                    // returned channel list.
                    for (int i = 0; i < acqRes.channelResultsList.Count; i++)
                    {
                        results.Channels[i].MeasuredIntensity = acqRes.channelResultsList[i].measuredIntensity;
                    }
                    return IRESULT.OK;
                }
            }

            // Return error
            return res;
        }

        /// <summary>
        /// SimulateHW picks the scanner. Any mode other than All gets NanoScannerIC, with the
        /// configuration applied only in DALSim mode and options applied in every non-All mode. All
        /// gets NanoScannerSim, reading from the Sim folder under the system folder.
        /// </summary>
        private void SetupOEMControllers()
        {
            BaseDevice.DoStatusMsg("Setup OEM Controllers, Simulate: " + this.m_Settings.Config.Settings.SimulateHW);

            if (this.m_Settings.Config.Settings.SimulateHW != SettingsKey.SimulationMode.All)
            {
                m_Scanner = new NanoScannerIC(string.Empty, this.m_Settings.Folders.Logs);
                if (this.m_Settings.Config.Settings.SimulateHW == SettingsKey.SimulationMode.DALSim)
                {
                    ((NanoScannerIC)m_Scanner).Apply(this.m_Settings.Config);
                }
                ((NanoScannerIC)m_Scanner).ApplyOptions();
            }
            else
            {
                 string strSimDir = string.Format(@"{0}\Sim\", this.m_Settings.Folders.System);
                 m_Scanner = new NanoScannerSim(strSimDir, this.m_Settings.Folders.Logs);
            }
        }

        /// <summary>
        /// Builds, but does not write, an image file with one 16-bit page per result channel. The
        /// caller owns the returned file and must dispose it. If anything throws inside, the partly
        /// built file is disposed in the finally block before the exception propagates.
        /// </summary>
        private NanoImageFile GetImageFile(NanoCoordinate now, NanoAcquireResults results)
        {
            bool freeIfError = true;
            NanoImageFile file = null;
            try
            {

                // One timestamp in universal sortable form is shared by every page.
                string dateTime = DateTime.Now.ToString("u");
                string application = string.Format("{0} {1}", AssemblyProduct, AssemblyVersion);

                file = new NanoImageFile(this.DetermineFovFullPath(now));
                file.FileType = TalviTo.NanoIO.Constants.NanoImageFileType.Genetic;

                // Handle channel-specific metadata
                int order;
                System.IntPtr data;
                NanoImageMetaData metaData;

                for (int i = 0; i < results.Channels.Count; i++)
                {
                    // Process the channels in the correct order
                    order = m_Settings.Fov.Channels[i].Order;
                    // Pixel data for page i comes from the channel named by the Order of
                    // configured channel i, while exposure time and dye ID come from configured
                    // channel i itself. For example, if configured channel 0 has Order 2, page 0
                    // holds the data of results channel 2.
                    data = results.Channels[order].Data;
                    unsafe
                    {
                        // AddPage takes a raw pointer to the channel data, hence the unsafe block;
                        // height and width come from the settings, not from the buffer.
                        file.AddPage(data.ToPointer(), m_Settings.Fov.Image.Height, m_Settings.Fov.Image.Width, TalviTo.NanoIO.Constants.NanoImageBitFormat.NanoImageBitFormat_U16, 1);
                    }

                    NanoImage page = file.GetPage(i);
                    metaData = page.MetaData;
                    metaData.DateTime = dateTime;
                    metaData.Software = application;

                    metaData.X = now.X;
                    metaData.Y = now.Y;
                    metaData.Z = now.Z;
                    metaData.FocusAction = TalviTo.IO.Constants.NanoFocusAction.NoFocus;
                    metaData.ChannelExposureTime = m_Settings.Fov.Channels[i].ExpTime;
                    
                    metaData.Orientation = m_Settings.Fov.Image.Orientation;
                    metaData.Magnification = (int)m_Settings.Fov.Image.Magnification;
                    metaData.PixelSize = m_Settings.Fov.Image.PixelSize;
                    metaData.ChannelDyeID = m_Settings.Fov.Channels[i].DyeID;
                }

                freeIfError = false; // pass ownership to the client    
                return file;
            }
            catch
            {
                throw;
            }
            finally
            {
                // only dispose if there was an exception.
                if (freeIfError)
                {
                    if (null != file)
                        file.Dispose();
                    file = null;
                }
            }
        }

        /// <summary>
        /// Base auto-focus parameters with no filters or LED selected; exposure and step size come
        /// from the auto-focus settings. AutoFocus overwrites the step size and the three colours
        /// on each call.
        /// </summary>
        private AutoFocusParams InitAutoFocus()
        {
            if (null == this.m_Settings)
            {
                throw new Exception("Setting not initialized for Auto Focus");
            }

            return new AutoFocusParams
            {
                binning = 4,
                emissionColor = LightEngine.EMISSION_FILTER_COLOR.EMISSION_NONE,
                ledColor = LightEngine.LED_COLOR.LED_NONE,
                excitationColor = LightEngine.EXCITATION_FILTER_COLOR.EXCITATION_NONE,
                exposureTime = this.m_Settings.AutoFocus.ExpTime,
                ledIntensity = 255,
                scoringMethod = 1,
                stepSize = this.m_Settings.AutoFocus.SettingsStep.ZPlaneDelta,
            };
        }

        /// <summary>
        /// Call this method to perform the device initialization steps:
        /// creates the objects, loads the settings, sets up the scanner,
        /// the image buffers and the auto focus parameters.
        /// Throws an exception in the case of an error.
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // Create objects
            InitObjects();

            // Load settings
            SettingsReader reader = new SettingsReader();
            // A null result means the read failed, and the reader's error text becomes the
            // exception message.
            m_Settings = reader.Read();
            if (m_Settings == null)
            {
                throw new Exception(reader.Error);
            }

            // Order matters: the scanner needs the settings, the buffers need the image sizes from
            // the settings, and the setter wraps the scanner created here.
            SetupOEMControllers();
            
            InitializeBuffers();
            
            m_AFParams = InitAutoFocus();
            
            m_ImagerSetter = new ImagerParamsSetter(m_Scanner);

            return true;
        }

        public AutoFocusResults AutoFocus (
            int Range,
            double StepSize, 
            LightEngine.EMISSION_FILTER_COLOR EmissionFilterColor, 
            LightEngine.EXCITATION_FILTER_COLOR ExcitationFilterColor, 
            LightEngine.LED_COLOR LEDColor)
        {
            // Range goes straight to the library. The other arguments overwrite the shared
            // m_AFParams, so their values persist into later calls.
            if (!Validate())
            {
                throw new Exception("Unable to validate for Auto Focus");
            }

            AutoFocusResults afr = new AutoFocusResults();
            m_AFParams.stepSize = StepSize;
            m_AFParams.emissionColor = EmissionFilterColor;
            m_AFParams.excitationColor = ExcitationFilterColor;
            m_AFParams.ledColor = LEDColor;

            // The library's camera must exist here; the parameters are handed over before the
            // focus run.
            AnalyzerLibrary.Instance.camera.autoFocusParams = m_AFParams;
            RESULT aflResult = AnalyzerLibrary.Instance.AutoFocus(Range, afr);
            if (aflResult != RESULT.RESULT_OK)
            {
                throw new Exception("Error during AutoFocus: " + aflResult.ToString());
            }
            return afr;
        }

        /// <exception cref="System.Exception">Throws exception if imaging fails</exception>
        public string CaptureFov(NanoCoordinate now, NanoCoordinate next, IList<NanoChannelParams> ncps)
        {
            // Runs in a fixed order: validate, push channel settings, take the next buffer, fix
            // the stage position, acquire, then build and write the file. Any failure throws.
            if (!Validate())
            {
                throw new Exception("Unable to validate for Image capture");
            }

            if (!SetState(m_Settings.Fov, ncps))
            {
                throw new Exception(m_ImagerSetter.Error);
            }

            // Get image "bucket"
            NanoAcquireResults results = m_ImageBuffer.GetNextFov();
            
            //Make sure where we are...
            NanoCoordinate nowAct;
            // A null now is replaced by the position the stage reports.
            if (null == now)
            {
                now = m_Scanner.GetStagePosition();
                if (null == now)
                {
                    throw new Exception("Unable to get Stage position during image capture.");
                }
            }
            // X and Y of exactly 0 are replaced by the stage reading while Z is kept, so (0, 0,
            // 4.2) with the stage at (15, 8, 3.9) becomes (15, 8, 4.2). This changes the caller's
            // coordinate object in place.
            if ((now != null) && now.X == 0 && now.Y == 0)
            {
                nowAct = m_Scanner.GetStagePosition();
                now.X = nowAct.X;
                now.Y = nowAct.Y;
            }
            
            // Acquire requested FoV
            IRESULT res = this.Acquire(now, next, results);

            NanoImageFile file;
            // Save to grab image file name
            if (res == IRESULT.OK)
            {
                file = this.GetImageFile(now, results);
                if (null == file)
                {
                    throw new System.Exception("No image file");
                }

                // The file is disposed on both paths; after that only its path is used.
                if (!file.Write())
                {
                    file.Dispose();
                    throw new Exception("Unable to write image: " + file.Error);
                }
                file.Dispose();
                return file.FilePath;
            }
            // HW snapshot failed
            throw new System.Exception("Unable to acquire image: " + res);
        }

        /// <exception cref="System.Exception">Throws exception if z-move fails</exception>
        public void ZMove(double Z)
        {
            NanoCoordinate nowAct = m_Scanner.GetStagePosition(); // get position including z from NanoScannerIC

            if (nowAct == null)
            {
                throw new Exception("Unable to get Stage position during ZMove.");
            }

            // Logged before the move, so this message appears even when the move fails.
            BaseDevice.DoStatusMsg(string.Format("Moving to Z: " + Z));
            RESULT zRet;
            // The move goes through the analyzer library's z axis, not m_Scanner; the position
            // read above is used only to throw when the stage reports no position.
            zRet = AnalyzerLibrary.Instance.xyzTable.zAxis.MoveTo(Z);
            
            if (zRet != RESULT.RESULT_OK)
            {
                throw new Exception("Error during Z Move: " + zRet.ToString());
                    
            }
        }
    }
}
