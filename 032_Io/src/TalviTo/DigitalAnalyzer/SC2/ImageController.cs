/*
 * Captures images on the scanner and sets up the acquisition and camera parameters that go with
 * them. Each capture takes a packet from a reusable buffer helper and goes through Acquire.
 * Acquire may first check the stage position and correct it, then calls the scanner, copies the
 * measured per-channel intensity into the packet and posts the first channel for display. It
 * repeats while the controller's error recovery allows. MeasureDarkNoise feeds zero-LED frames
 * into the dark noise helper, which CaptureFov can later use to correct frames. Failures are kept
 * in Error, and callers receive null, false or an error IRESULT rather than an exception.
 */
using System;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using TalviTo.AnalyzerLib;
using static TalviTo.AnalyzerLib.LightEngine; // EMISSION_FILTER_COLOR

namespace TalviTo.DigitalAnalyzer.SC2
{
    // All image related (excluding focus-at-a-point).
    public class ImageController
    {
        /// <summary>
        /// Shared controller that supplies settings, the scanner, error recovery, correction moves
        /// and logging to every method here.
        /// </summary>
        private MainController m_Controller;
        /// <summary>
        /// Holds the latest failure message. Later successful calls do not clear it, so read it
        /// only right after a call reports failure.
        /// </summary>
        private String m_Error;
        private ObdavoParamsConverter m_Converter;
        private ObdavoParamsSetter m_ObdavoSetter;
        private NanoCoordinate m_CoordNoMove;
        private AcquireBufferHelper m_ImageBuffer;
        private DarkNoiseHelper m_DarkNoise;
        private NanoCoordinate m_CoordBufferXYZ;

        internal ImageController(MainController controller)
        {
            m_Error = null;

            m_Controller = controller;
            // Per-axis tolerance used by EqualsRoughly. For example, an expected X of 10.0 against
            // an actual 10.8 passes, but a Z difference of 0.02 fails and triggers a correction
            // move.
            m_CoordBufferXYZ = new NanoCoordinate(1, 1, .01); // Slack allowed between expected and actual position before motion correction is needed.
            m_ObdavoSetter = new ObdavoParamsSetter(m_Controller.Scanner);
            m_Converter = new ObdavoParamsConverter();
            // The NaN components make IsMove return false. Passing this as the next position means
            // the acquire is made where the stage already is.
            m_CoordNoMove = new NanoCoordinate(Double.NaN, Double.NaN, Double.NaN); // Standard pattern for acquire with no move.
            m_ImageBuffer = new AcquireBufferHelper();
            // This reads the Settings property, which goes through m_Controller, so m_Controller
            // must already be assigned above.
            m_DarkNoise = new DarkNoiseHelper(Settings.Config.Fov);
        }

        public ObdavoParamsSetter Obdavo
        {
            get
            {
                return this.m_ObdavoSetter;
            }
        }

        public ObdavoParamsConverter Converter
        {
            get
            {
                return this.m_Converter;
            }
        }

        private Settings Settings
        {
            get
            {
                return this.m_Controller.Settings;
            }
        }

        private NanoScanner Scanner
        {
            get
            {
                return this.m_Controller.Scanner;
            }
        }

        public String Error
        {
            get { return m_Error; }
        }

        // Acquire with an optional position check and correction beforehand.  After a failed capture, the error recovery decides whether to retry.
        private IRESULT Acquire(NanoCoordinate now, NanoCoordinate next, NanoAcquireResults results)
        {
            // Converts the results into the scanner's own form. After a successful capture, the
            // per-channel intensities are copied back from it.
            AcquireResults acqRes = results.ToObdavo();

            // Recovery state is initialized once, before the loop rather than on each pass, so
            // Recover at the loop end sees every retry of this one capture.
            m_Controller.ErrorRecovery.InitializeState();
            IRESULT result;
            do
            {
                // Reset on each pass so that a failure from the previous attempt does not block
                // this one.
                result = IRESULT.R_OK;

                bool isPositionReady = true; // This "position ready" thing is not quite right.  It is really "no position check needed".
                // The position check runs only for a non-null now with no NaN axis. Of the callers
                // here, only CaptureFov can pass a real now.
                if (IsMove(now))
                {
                    NanoCoordinate current = Scanner.GetStagePosition();
                    // If the stage position cannot be read, the capture is skipped for this pass
                    // and control goes to error recovery.
                    if (current == null)
                    {
                        result = IRESULT.R_ERROR;
                    }
                    else
                    {
                        if (now != null)
                        {
                            isPositionReady = EqualsRoughly(now, current);
                            if (!isPositionReady)
                            {
                                NanoCoordinate delta = NanoCoordinate.Subtract(current, now);
                                m_Controller.ReportToMSG("Scan", String.Format("Bigger than allowed delta for desired acquire position = X:{0:0.000} Y:{1:0.000} Z:{2:0.000}", delta.X, delta.Y, delta.Z));
                                // Correction move to the expected position before acquiring. If it
                                // fails, result stays non-OK and the scanner acquire below is
                                // skipped.
                                result = m_Controller.MoveAbsCore(MoveAxisType.XYZ, now); // this can fail.
                                if (result != IRESULT.R_OK)
                                    m_Error = m_Controller.Error;
                            }
                        }
                        else
                        {
                            now = new NanoCoordinate(current);
                        }
                    }
                }

                if (result == IRESULT.R_OK)
                {
                    // For the no-move coordinate, all three axes are NaN.
                    result = Scanner.Acquire(next.X, next.Y, next.Z, acqRes);

                    if (result == IRESULT.R_OK)
                    {
                        // Copy the measured intensity per channel into the results.
                        for (int i = 0 ; i < acqRes.channelResultsList.Count ; ++i)
                        {
                            // Channels must have at least as many entries as the scanner reports,
                            // or this indexing throws.
                            results.Channels[i].MeasuredIntensity = acqRes.channelResultsList[i].measuredIntensity;
                        }

                        // The image is posted before returning, so display happens only for
                        // successful captures.
                        PostImage(results);

                        // Successfully leave, once.  After an error (we loop again).
                        return IRESULT.R_OK;
                    }
                }

                // Each failed pass overwrites m_Error with "Capture error: <scanner error>" and
                // logs it before asking recovery whether to retry.
                SetError(NanoScannerTask.Capture);
                m_Controller.LogSystem(m_Error);
            }
            while (m_Controller.Recover(NanoScannerTask.Capture));

            // Reached only after Recover declines. Returns the failure from the last attempt.
            return result;
        }

        public NanoAcquireResults CaptureChannel()
        {
            // The background case where we do not send another move command at all.
            NanoAcquireResults packet = m_ImageBuffer.GetSingleChannel(m_ObdavoSetter.Camera.binning);
            // There is no position check (now is null) and no move (NaN next). The capture uses
            // whatever state was last set.
            if (Acquire(null, m_CoordNoMove, packet) != IRESULT.R_OK)
                return null;
            return packet;
        }

        public NanoAcquireResults CaptureChannel(NanoCoordinate next)
        {
            // The move and then shot case.
            NanoAcquireResults packet = m_ImageBuffer.GetSingleChannel(m_ObdavoSetter.Camera.binning);
            // The next coordinate goes straight to the scanner acquire, with no prior position
            // check.
            if (Acquire(null, next, packet) != IRESULT.R_OK)
                return null;
            return packet;
        }

        public NanoAcquireResults CaptureMultiChannel(NanoCoordinate next)
        {
            // Same flow as CaptureChannel(next), but the buffer holds all channels.
            NanoAcquireResults packet = m_ImageBuffer.GetMultiChannel(m_ObdavoSetter.Camera.binning);
            if (Acquire(null, next, packet) != IRESULT.R_OK)
                return null;
            return packet;
        }

        public NanoAcquireResults CaptureFov(NanoCoordinate now, NanoCoordinate next)
        {
            // Whether dark correction is applied comes from the scan logic settings.
            return CaptureFov(now, next, Settings.ScanLogic.UseDarkImage);
        }

        // This is the basic core scan capture of one FOV.
        internal NanoAcquireResults CaptureFov(NanoCoordinate now, NanoCoordinate next, bool bUseDarkImage)
        {
            IRESULT result = IRESULT.R_OK;

            // OBDAVO and the camera are reconfigured from the FOV settings before every FOV
            // capture.
            if (!SetState(Settings.Fov))
            {
                m_Error = m_ObdavoSetter.Error;
                return null;
            }

            // The FOV packet comes from the buffer helper, which InitializeBuffers sizes.
            NanoAcquireResults packet = m_ImageBuffer.GetNextFov();

            // Grab, which may contain move command.
            result = Acquire(now, next, packet);
            if (result == IRESULT.R_OK)
            {
                if (bUseDarkImage)
                {
                    // Correction runs on the packet after a successful acquire. If it fails, the
                    // packet is dropped and null is returned.
                    if (!m_DarkNoise.Correct(packet))
                    {
                        this.m_Error = this.m_DarkNoise.Error;
                        return null;
                    }
                }

                // NO ERROR CASE
                return packet;
            }

            // ERROR CASE
            SetError(NanoScannerTask.Capture);
            m_Controller.LogSystem(m_Error);
            return null;
        }

        private bool EqualsRoughly(NanoCoordinate a, NanoCoordinate b)
        {
            // Each axis is tested on its own against its tolerance. A difference exactly equal to
            // the tolerance still counts as equal.
            if (Math.Abs(a.X - b.X) > m_CoordBufferXYZ.X)
                return false;
            if (Math.Abs(a.Y - b.Y) > m_CoordBufferXYZ.Y)
                return false;
            if (Math.Abs(a.Z - b.Z) > m_CoordBufferXYZ.Z)
                return false;
            return true;
        }

        internal bool InitializeBuffers()
        {
            // Buffers are sized from the FOV image height and width, in that order.
            if (!m_ImageBuffer.InitializeBuffers(Settings.Fov.Image.Height, Settings.Fov.Image.Width))
            {
                m_Error = m_ImageBuffer.Error;
                return false;
            }
            return true;
        }

        private bool IsMove(NanoCoordinate coord)
        {
            if (coord == null)
                return false;
            // A null coordinate, or NaN on any axis, means no move and no position check.
            if (Double.IsNaN(coord.X) || Double.IsNaN(coord.Y) || Double.IsNaN(coord.Z))
                return false;
            return true;
        }

        public IRESULT MeasureDarkNoise()
        {
            // One timestamp names the CSV and stamps every row it writes.
            NanoDateTime now = NanoDateTime.Now;
            String datedPath = NanoFileHelper.GetDatedPath(Settings.Folders.Logs, now.Date);
            String darkCsvPath = datedPath + String.Format(@"\{0}_DarkNoise.csv", now.Date);
            NanoLogFile darkCsv = new NanoLogFile(darkCsvPath);

            int exp = Settings.ScanLogic.DarkImageTime;

            AcquireSet settings = new AcquireSet();
            settings.BinSize = 1;
            // Only the first FOV channel's color is used for the dark frames.
            settings.Color = Settings.Fov.Channels[0].Color; // Lets just use the first channel...
            settings.ExpTime = exp;

            // SetDarkMod sets LED intensity to zero, so the captured frames record only sensor
            // noise at the dark exposure time.
            if (!SetDarkMod(settings))
                return IRESULT.R_ERROR;

            // Reset clears earlier observations so that only this run's frames feed FinalizeInput.
            m_DarkNoise.SetExposureTimes(Settings.Fov.GetExpTimesByOrder(), exp);
            m_DarkNoise.Reset();

            // With a DarkImageCount of zero, no frames are captured, but FinalizeInput is still
            // called.
            for (int i = 0 ; i < Settings.ScanLogic.DarkImageCount ; ++i)
            {
                // A null image ends the run with R_ERROR, and the CSV is not written further.
                NanoAcquireResults image = CaptureChannel();
                if (image == null)
                    return IRESULT.R_ERROR;

                m_DarkNoise.Add(image);
                // Channel 0's histogram is reduced to 64 bins and written as a row:
                // "date,time,Hist,b0,b1,...".
                int[] histogram = m_DarkNoise.GetHistogramOfRaw(image, 0);
                int[] data64 = m_DarkNoise.BinTo64(histogram);
                String text = String.Format("{0},{1},Hist,", now.Date, now.Time);
                for (int j = 0; j < data64.Length; j++)					
                    text += String.Format("{0},", data64[j]);				

                darkCsv.Append(text);

                // The hot pixels are written in reverse order. Null entries are skipped, so the
                // TopX, TopY and TopI rows can have fewer values than requested.
                NanoPixel[] topMany = m_DarkNoise.GetHotPixels(image.Channels[0].Data, histogram, 32); // arbitrary selection point
                String txtX = String.Format("{0},{1},TopX,", now.Date, now.Time);
                String txtY = String.Format("{0},{1},TopY,", now.Date, now.Time);
                String txtI = String.Format("{0},{1},TopI,", now.Date, now.Time);
                int j2 = topMany.Length;
                while (j2-- > 0)
                {
                    NanoPixel pixel = topMany[j2];
                    if (pixel == null)
                        continue;

                    txtX += String.Format("{0},", pixel.X);
                    txtY += String.Format("{0},", pixel.Y);
                    txtI += String.Format("{0},", pixel.ADU);
                }

                darkCsv.Append(txtX);
                darkCsv.Append(txtY);
                darkCsv.Append(txtI);
            }

            // Use the collected observations to decide the returned background value now.
            m_DarkNoise.FinalizeInput();

            // Cleanup
            darkCsv.Flush();
            darkCsv.Close();

            return IRESULT.R_OK;
        }

        private void PostImage(NanoAcquireResults results)
        {
            // Images are posted only when the scan task has image reporting switched on.
            if (!m_Controller.ScanTask.m_ReportImages)
                return;

            NanoImageRef image = new NanoImageRef(results.Height, results.Width);
            image.BitsPerPixel = 16;
            // Only channel 0 is shown. For multi-channel packets, the other channels are not
            // posted.
            image.DataPtr = results.Channels[0].Data; // Pointer to the first channel image to display.
            m_Controller.ScanTask.ReportImage(image); // no copy or delete needed
        }

        private void SetError(NanoScannerTask task)
        {
            m_Error = String.Format("{0} error: {1}", task, Scanner.Error);
        }

        // Configure OBDAVO and the camera to compatible binning settings at the same time.
        public bool SetState(FovKey fov)
        {
            ObdavoParams p = new ObdavoParams();
            // The FOV settings drive both the acquire and camera parameters, so binning stays
            // consistent. AutoFocus is left null.
            p.Acquire = m_Converter.GetAcquire(fov);
            p.AutoFocus = null;
            p.Camera = m_Converter.GetCamera(fov);

            return SetStateCore(p);
        }

        public bool SetState(AcquireSetLET settings)
        {
            ObdavoParams obdavoParams = new ObdavoParams();
            obdavoParams.Acquire = new AcquireParams();
            // Builds a single-channel acquire from the LET settings. The camera gets only the
            // binning value.
            obdavoParams.Acquire.channelParams.Add(this.Converter.GetChannel(settings.GetChannelParams()));
            obdavoParams.AutoFocus = null;
            obdavoParams.Camera = new CameraParams();
            obdavoParams.Camera.binning = (short)settings.BinSize;

            return SetStateCore(obdavoParams);
        }

        private bool SetStateCore(ObdavoParams kParams)
        {
            if (!m_ObdavoSetter.SetParams(kParams))
            {
                // On failure, the setter's message is copied so callers can read it through Error.
                m_Error = m_ObdavoSetter.Error;
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool SetStateMod(AcquireSet settings, bool bUseFilterND)
        {
            ObdavoParams k = new ObdavoParams(); // for modified acquire, there is no AutoFocus.
            // The converter combines the FOV defaults with the overrides in settings.
            k.Acquire = m_Converter.GetAcquire(Settings.Fov, settings);
            if (bUseFilterND)
            {
                for (int i = 0; i < k.Acquire.channelParams.Count; i++)
                {
                    // When ND is requested, each channel's emission color is replaced with the
                    // neutral filter.
                    k.Acquire.channelParams[i].emissionColor = EMISSION_FILTER_COLOR.NEUTRAL;
                }				
            }				
            k.AutoFocus = null;
            k.Camera = m_Converter.GetCamera(Settings.Fov);
            // The camera starts from the FOV settings, and only the binning is replaced by the
            // override.
            k.Camera.binning = (short)settings.BinSize;

            return SetStateCore(k);
        }

        public bool SetStateMod(AcquireSet settings)
        {
            return SetStateMod(settings, false);
        }

        public bool SetDarkMod(AcquireSet settings)
        {
            ObdavoParams k = new ObdavoParams();
            k.Acquire = m_Converter.GetAcquire(Settings.Fov, settings);
            // Zero LED intensity is applied to channel 0 only. MeasureDarkNoise uses this to take
            // frames without illumination.
            k.Acquire.channelParams[0].ledIntensity = (byte)0;
            k.AutoFocus = null;
            k.Camera = m_Converter.GetCamera(Settings.Fov);
            k.Camera.binning = (short)settings.BinSize;

            return SetStateCore(k);
        }
    }
}
