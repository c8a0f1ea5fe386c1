/*
 * Measures camera dark noise. It puts the image controller into a dark mode, captures several dark
 * frames per cycle and feeds them to a DarkNoiseHelper that builds a dark reference. It can then
 * capture test frames, correct them with that reference and record their maximum intensity. Each
 * capture's hot pixels are logged as it is taken, and at the end every collected histogram is
 * written as one wide table. The helper's calls must run in order: exposure times once, then per
 * cycle Reset, Add for each frame and FinalizeInput, and only after that Correct.
 */
using System;
using TalviTo.NanoCore;
using TalviTo.Utilities;
using TalviTo.AnalyzerLib;
using TalviTo.IO;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

using System.Diagnostics;
using System.Collections.Generic;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoDarkNoiseLogic : NanoWorkflowLogicBase
    {
        NanoWorkflow m_Workflow;
        NanoDarkNoiseOptions m_Options;

        public NanoDarkNoiseLogic(NanoWorkflowHelper helper)
            : base(helper)
        {
            m_Type = NanoWorkflowType.MeasureDarkNoise;
        }
        
        public NanoReturnState DoMeasureDarkNoise(NanoWorkflow options)
        {
            // Each capture logs up to this many of its hottest pixels; the helper is asked for
            // exactly this many entries, and slots it returns as null are skipped.
            int captureHotPixelCount = 32;
            m_Workflow = options;
            m_Options = options.DarkNoiseOptions;
            try
            {
                Apply(options);
                CreateLog("Noise");
                // The scan configuration's dark-image flag is cleared before any capture and is
                // not set back in this method.
                m_Helper.Controller.Config.ScanLogic.UseDarkImage = false;
                NanoCoordinate pos = m_Helper.Controller.Scanner.GetStagePosition();
                DarkNoiseHelper helper = new DarkNoiseHelper(m_Workflow.ScannerConfig.Fov);
                helper.SetExposureTimes(m_Workflow.ScannerConfig.Fov.GetExpTimesByOrder(),m_Options.ExposureTime);
                // The dark-mode acquisition uses binning 1, the blue channel and the configured
                // exposure time; if the controller refuses it, its error is kept and the run fails
                // before any capture.
                TalviTo.IO.ConfigSC.AcquireSet acqSet = new TalviTo.IO.ConfigSC.AcquireSet();
                acqSet.BinSize = 1;
                acqSet.Color = TalviTo.IO.Constants.ChannelColor.BLUE;
                acqSet.ExpTime = m_Options.ExposureTime;
                if (false == m_Helper.Controller.ImageController.SetDarkMod(acqSet))
                {
                    m_Error = m_Helper.Controller.ImageController.Error;
                    return NanoReturnState.Failure;
                }
                // Stays null until the first cycle starts, so CaptureCycles must be at least 1;
                // with zero cycles the table loop reads Count on null, throws, and the run ends as
                // Exception.
                List<int[]> histograms = null;
                for (int cycle = 0; cycle < m_Options.CaptureCycles; ++cycle)
                {
                    Post(string.Format("Starting capture cycle #{0}...", cycle + 1));
                    // Rebuilt each cycle together with helper.Reset, so only the last cycle's raw
                    // and dark histograms reach the final table.
                    histograms = new List<int[]>();
                    helper.Reset();
                    for (int i = 0; i < m_Options.CaptureCount; ++i)
                    {
                        Post(string.Format("Capturing dark image #{0}...", i + 1));
                        NanoAcquireResults ar = m_Helper.Controller.ImageController.CaptureChannel(pos);
                        if (null == ar)
                        {
                            m_WorkflowStatus.Value = m_Helper.Controller.ImageController.Error;
                            return NanoReturnState.Failure;
                        }
                        // The raw histogram is taken before the frame is added to the helper, and
                        // the same histogram goes to GetHotPixels, so the hot-pixel search works
                        // on this frame alone.
                        int[] histRaw = helper.GetHistogramOfRaw(ar, 0);
                        histograms.Add(histRaw);
                        helper.Add(ar);

                        NanoPixel[] tops = helper.GetHotPixels(ar.Channels[0].Data, histRaw, captureHotPixelCount);
                        string xLine = string.Format("TopHotPixels, Capture{0}, X, ", i + 1);
                        string yLine = string.Format("TopHotPixels, Capture{0}, Y, ", i + 1);
                        string iLine = string.Format("TopHotPixels, Capture{0}, I, ", i + 1);
                        for (int ix = 0; ix < captureHotPixelCount; ++ix)
                        {
                            NanoPixel top = tops[ix];
                            if (null != top)
                            {
                                xLine += string.Format("{0},", top.X);
                                yLine += string.Format("{0},", top.Y);
                                iLine += string.Format("{0},", top.ADU);
                            }
                        }
                        LogResults(xLine);
                        LogResults(yLine);
                        LogResults(iLine);

                        if (true == Poster.CancellationPending)
                        {
                            return NanoReturnState.Cancel;
                        }
                    }
                    // FinalizeInput closes the cycle's input before the dark histogram is read;
                    // the reference left after the last cycle is the one Correct uses below.
                    helper.FinalizeInput();
                    int[] histCorr = helper.GetHistogramOfDark();
                    histograms.Add(histCorr);
                }

                // Created even when TestCount is zero, so the table loop simply adds no test
                // columns.
                List<int[]> histograms2 = new List<int[]>();
                if (m_Options.TestCount > 0)
                {
                    Stopwatch stop = new Stopwatch();
                    int[] maxValues = new int[m_Options.TestCount];
                    for (int i = 0; i < m_Options.TestCount; ++i)
                    {
                        Post(string.Format("Capturing test image #{0}...", i + 1));
                        // Test frames come from CaptureFov at the same stage position, while dark
                        // frames came from CaptureChannel; a null result copies the controller's
                        // error into the workflow status.
                        NanoAcquireResults ar = m_Helper.Controller.ImageController.CaptureFov(pos, pos);
                        if (null == ar)
                        {
                            m_WorkflowStatus.Value = m_Helper.Controller.ImageController.Error;
                            return NanoReturnState.Failure;
                        }
                        // The stopwatch brackets only Correct, so the posted time excludes
                        // capture, histogram and max-intensity work.
                        stop.Reset();
                        stop.Start();
                        helper.Correct(ar);
                        stop.Stop();
                        Post(string.Format("Image #{0} corrected in {1} ms", i + 1, stop.ElapsedMilliseconds));
                        histograms2.Add(helper.GetHistogramOfRaw(ar, 0));
                        maxValues[i] = helper.GetMaxIntensity(ar);
                        LogResults(string.Format("Max Blue intensity of iteration {0} = {1}", i + 1, maxValues[i]));

                        if (true == Poster.CancellationPending)
                        {
                            return NanoReturnState.Cancel;
                        }
                    }
                    LogResults("");
                    
                }
                
                // Writes one row per bin index from 0 to 4095, with each histogram as a column.
                // For example, CaptureCount 3 and TestCount 2 give 3 raw columns, 1 dark column
                // and 2 test columns after "Hist,ix". Every histogram must have at least 4096
                // entries, or the index throws and the run ends as Exception.
                for (int ix = 0; ix < 4096; ++ix)
                {
                    string row = string.Format("Hist,{0}", ix);
                    for (int i = 0; i < histograms.Count; ++i)
                    {
                        row += string.Format(",{0}", histograms[i][ix]);
                    }
                    for (int i = 0; i < histograms2.Count; ++i)
                    {
                        row += string.Format(",{0}", histograms2[i][ix]);
                    }
                    LogResults(row);
                }
            }
            catch (Exception e)
            {
                // Exceptions from any step, hardware calls included, become an Exception return;
                // the finally block closes the log on every exit, including the early Failure and
                // Cancel returns.
                LogDoException(e, options.Status);
                return NanoReturnState.Exception;
            }
            finally
            {
                CloseLog();
            }

            return NanoReturnState.Success;
        }
    }
}
