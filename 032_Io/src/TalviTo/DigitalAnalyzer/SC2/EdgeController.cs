using System;
using System.Collections;
using System.Collections.Generic;

using TalviTo.IO;
using TalviTo.NanoIO;
using TalviTo.NanoCore;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.DigitalAnalyzer.IC2;
using static TalviTo.AnalyzerLib.LightEngine;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.SC2.Constants;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /*
    * This class implements the lane edge detection logic. 
    * 
    * The processing flow roughly includes initializing instrument and data logging, capturing an image segment, processing
    * it with a NanoEdgeDetector object, and repeating. The configuration of the detector includes displacements for retries,
    * a search range, and other settings. 
    */
    public class EdgeController
    {
        //
        // Class members 
        //
        private MainController m_Controller;
        /// <summary>
        /// m_LogFileED is appended to during every sweep, so it must be assigned before FindEdges.
        /// FindEdges closes it on every exit.
        /// </summary>
        public NanoLogFile     m_LogFileMSG;    // the message log
        public NanoLogFile     m_LogFileED;     // the image capture log

        private NanoCoordinate                  m_CenterPosL1;                      
        private string                          m_Error;
        private ScanErrorType                   m_ErrorType;
        CaptureLayoutHelper                     m_LayoutHelper;

        private int                               m_GlossyExpTime;
        private bool                            m_CancellationPending;

        //
        // Class methods
        //

        internal EdgeController( MainController controller )
        {
            m_Controller         = controller;

            m_LogFileMSG         = null;
            m_LogFileED          = null;
            m_CenterPosL1        = null;
            m_Error              = null;
            m_ErrorType          = ScanErrorType.OK;
            m_LayoutHelper       = new CaptureLayoutHelper(controller.Settings); 
            m_GlossyExpTime      = 0;
            m_CancellationPending = false;
        }

        //
        // Properties and class sub settings
        //
        private CartridgeKey CartSettings
        {
            get { return m_Controller.Settings.Config.Cartridge; }
        }
        private EdgeDetectionKey EDSettings
        {
            get { return m_Controller.Settings.EdgeDetection; }
        }

        /**
         * Error type
         */
        public ScanErrorType ErrorType
        {
            get { return m_ErrorType; }
        }

        public int GlossyExpTime
        {
            get { return m_GlossyExpTime; }
            set { m_GlossyExpTime = value; }
        }

        /*
         * Cancel any in progress scan
         */
        public void CancelAsync()
        {
            // FindEdges clears this flag on entry, so a cancel requested before the call has no
            // effect.
            m_CancellationPending = true;
        }

        /*
         * Check if the current operation is to be cancelled based both on 
         * local and Controller (upper level) flag
         */
        private bool IsCancellationPending()
        {
            if (m_CancellationPending)
            {
                return true;
            }
            // The scan task's flag is honoured too, so cancelling the whole scan also stops edge
            // detection.
            if (m_Controller.ScanTask.m_CancellationPending)
            {
                return true;
            }
            return false;
        }

        // 
        // Determination for capture limits
        //
        public NanoStageLimits DetCapLimits(
            NanoCoordinate               centerPos
            )
        {
            // Uses the layout, starts, steps and counts from the last Initialize. Before any
            // FindEdges all counts are 0, so no FOVs are produced.
            return m_LayoutHelper.DetCapLimits(centerPos);
        }
        
        // 
        // Entry point into body of method
        //
        public NanoEdgeAlignment FindEdges(
            NanoCoordinate               centerPos,
            NanoEdgeCaptureLayout        captureLayout
            )
        {
            NanoEdgeAlignment           alignment;                  // Return value
            NanoStatusInfo              info;                       // Message status
            bool                        bRetVal;

            info       = new NanoStatusInfo("EdgeDetection");
            alignment  = new NanoEdgeAlignment();
            bRetVal    = true;      
            // Starts each run uncancelled, so a CancelAsync left from an earlier run does not stop
            // this one.
            m_CancellationPending = false;

            try
            {
                // Lane layout determination
                m_LayoutHelper.Initialize(captureLayout);

                // Lane location
                m_CenterPosL1 = new NanoCoordinate(centerPos);

                // Status message
                info.Value = String.Format("Starting process");
                LogInfo(info);
                info.Value = m_LayoutHelper.ParamsToString(NanoEdgeDirection.EW);
                LogInfo(info);
                info.Value = m_LayoutHelper.ParamsToString(NanoEdgeDirection.NS);
                LogInfo(info);
                info.Value = String.Format(
                    "LaneWidthPctDevCutoff={0:0.00}, LaneHeightPctDevCutoff={1:0.00}",
                    EDSettings.PctDevCutoffX,
                    EDSettings.PctDevCutoffY
                    );
                LogInfo(info);

                // Acquisition
                bRetVal = m_Controller.ImageController.SetStateMod(EDSettings);
                if (!bRetVal)
                {
                    m_Error = m_Controller.ImageController.Error;
                    return null;
                }
                // These overrides are applied after SetStateMod. GlossyExpTime must be set
                // beforehand, since it starts at 0.
                if (captureLayout == NanoEdgeCaptureLayout.IcyGlossy)
                {
                    m_Controller.ImageController.Obdavo.Acquire.channelParams[0].emissionColor = EMISSION_FILTER_COLOR.DYE_EMISSION_COLOR_0;
                    m_Controller.ImageController.Obdavo.Acquire.channelParams[0].exposureTime = m_GlossyExpTime;
                }

                // Find the east-west lane edges
                //
                NanoEdgeAlignment alignmentEW = FindEdge(NanoEdgeDirection.EW);
                if (alignmentEW == null)
                {
                    m_Error = String.Format("EW detection failed: {0}", m_Error);
                    LogInfo(info);
                    return null;
                }

                // Add them to our structure
                alignment.ImportEW(alignmentEW);

                // Continue in simulation mode even without a valid alignment
                bool bSimulate = (m_Controller.Config.Settings.SimulateHW == IO.ConfigNDA.SettingsKey.SimulationMode.YesAndNoHardwareMode);
                // In simulation the N/S sweep still runs even when the E/W edges are not valid.
                if (alignment.Valid || bSimulate)
                {
                    // Adjust the estimated time remaining based on how much time has expired
                    UpdateTimeEstimateMidway();

                    // Update the center position - x dim is good for sure, so let's carry that over
                    m_CenterPosL1.X = alignment.GetCenterEW();

                    // Find the north-south lane edges
                    //
                    NanoEdgeAlignment alignmentNS = null;
                    // BasicGlossy has no N/S sweep. Its N/S edges are placed half a lane height
                    // above and below the caller's Y and marked valid, e.g. height 6000 puts them
                    // at Y+3000 and Y-3000.
                    if (captureLayout == NanoEdgeCaptureLayout.BasicGlossy)
                    {
                        // Another hack - we know for sure that the NS coordinates exist
                        double dOffset;

                        dOffset = m_Controller.Settings.Lane.Dimensions.Height;   
                        
                        //
                        // Start of hack
                        //
                        alignmentNS = new NanoEdgeAlignment();
                        alignmentNS.EdgeN = new NanoEdge();
                        alignmentNS.EdgeN.X = (float)m_CenterPosL1.X;
                        alignmentNS.EdgeN.Y = (float)(centerPos.Y + dOffset / 2);

                        alignmentNS.EdgeS = new NanoEdge();
                        alignmentNS.EdgeS.X = (float)m_CenterPosL1.X;
                        alignmentNS.EdgeS.Y = (float)(centerPos.Y - dOffset / 2);

                        alignmentNS.HeightPctDev = (0.01f);
                        alignmentNS.Valid = true;   
                        //
                        // End of hack
                        //
                    }
                    else
                    {
                        alignmentNS = FindEdge(NanoEdgeDirection.NS);
                    }

                    if (alignmentNS == null)
                    {
                        m_Error = String.Format("NS detection failed: {0}", m_Error);
                        LogInfo(info);
                        return null;
                    }

                    // Add them to our structure
                    alignment.ImportNS(alignmentNS);
                    
                    // Get the lane center coordinates
                    if (alignment.Valid)
                    {
                        m_CenterPosL1.Y = alignment.GetCenterNS();
                        info.Value = String.Format(
                            "Lane center at X={0:0.0} and Y={1:0.0}", 
                            m_CenterPosL1.X, 
                            m_CenterPosL1.Y
                            );
                        LogInfo(info);
                    }
                }
                // Edge detection has been completed
                info.Value = String.Format("Process complete");
                LogInfo(info);
            }
            catch (Exception ex)
            {
                // Any exception becomes a null result with the message in m_Error; m_ErrorType is
                // left as it was.
                bRetVal = false;
                m_Error = ex.Message;
                return null;
            }
            finally
            {
                // Runs on every exit, including the early null returns, so the ED log is always
                // closed.
                NanoFileHelper.CloseLogFile(m_LogFileED); 
            }

            // Return
            return alignment;
        }

        /*
         * EW or NS edge determination
         */
        private NanoEdgeAlignment FindEdge(NanoEdgeDirection edgeDir)    
        {
            NanoEdgeAlignment           alignment;                  // Return value
            NanoStatusInfo              info;                       // For status message logging
            NanoEdgeDetector            detector;
            List<NanoCoordinate>        captureCoords;
            List<NanoXY>                displacements;
            NanoCoordinate              captureCoord;
            ArrayList                   scores;
            int                         ecrs;          // retry cycle count

            alignment = null;
            info = new NanoStatusInfo("EdgeDetection");
            try
            {
                // Detector setup
                //
                info.Value = String.Format("Initializing {0} Edge Detection logic...", edgeDir);
                LogInfo(info);
                // A fresh detector is built per direction, so E/W and N/S runs keep no shared
                // detector state.
                detector = GetDetector(edgeDir);

                // Retry displacement logic
                //
                displacements = null;
                if (edgeDir == NanoEdgeDirection.EW)
                {
                    displacements = EDSettings.ECDisplacementXDir;
                }
                else
                {
                    displacements = EDSettings.ECDisplacementYDir;
                }

                // The first attempt uses the center position, each further attempt applies the next displacement
                for (ecrs = 0; ecrs < (displacements.Count + 1) ; ecrs++)
                {
                    // ECR displacement, if any
                    captureCoord = new NanoCoordinate(m_CenterPosL1);
                    if (ecrs > 0)
                    {
                        captureCoord.Add(displacements[ecrs-1]);
                    }

                    // Acquire the FOVs in the specified direction one at a time
                    info.Value = String.Format("Scanning {0} lane profile ...", edgeDir);
                    LogInfo(info);
                    captureCoords = m_LayoutHelper.DetCapCoord(captureCoord, edgeDir);

                    scores = ScoreEdge(captureCoords, detector);
                    if (scores == null)
                    {
                        // ScoreEdge returns null on a failed move, capture or scoring step, or on
                        // cancel. The remaining attempts are then skipped.
                        return null;        // error or cancel generated
                    }

                    // Determine the correct lane edge location via the native Detector
                    info.Value = String.Format("Processing {0} lane profile...", edgeDir);
                    LogInfo(info);
                    alignment = detector.FindRoughAlignment(scores);
                    if (alignment == null)
                    { 
                        m_Error = String.Format("Edge Detector error: {0}", detector.Error);
                        LogInfo(info);
                        return null;
                    }

                    // Log the rough alignment stats
                    if (edgeDir == NanoEdgeDirection.EW )
                    {
                        info.Value = String.Format(
                            "EdgeW.X={0}, EdgeE.X={1}, Valid={2}, WidthPctDevObs={3}",
                            alignment.EdgeW.X,
                            alignment.EdgeE.X,
                            alignment.Valid,
                            alignment.WidthPctDev
                            );
                    }
                    else
                    {
                        info.Value = String.Format(
                            "EdgeN.Y={0}, EdgeS.Y={1}, Valid={2}, HeightPctDevObs={3}",
                            alignment.EdgeN.Y,
                            alignment.EdgeS.Y,
                            alignment.Valid,
                            alignment.HeightPctDev
                            );
                    }
                    LogInfo(info);
                    // Each attempt's XYZ rows in the ED log end with this stats line and a blank
                    // line.
                    m_LogFileED.Append(info.Value);
                    m_LogFileED.Append("");
                    if (!alignment.Valid)
                    {
                        info.Value = String.Format("{0} attempt #{1} failed", edgeDir, ecrs+1);
                        LogInfo(info);
                    }
                    else
                    {
                        info.Value = String.Format("{0} attempt #{1} passed", edgeDir, ecrs+1);
                        LogInfo(info);
                        break;
                    }
                }
                // When every attempt fails, the last invalid alignment is returned, not null.
                // Callers must check Valid; NoLaneEdge is set only here.
                if (!alignment.Valid)
                {
                    m_ErrorType = ScanErrorType.NoLaneEdge;
                    m_Error = String.Format("{0} lane edges not found", edgeDir);
                    info.Value = m_Error;
                    LogInfo(info);
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return null;
            }

            // Return 
            return alignment;
        }

        /*
         * Create an edge detector object for the given lane type
         */
        private NanoEdgeDetector GetDetector(
            NanoEdgeDirection           dir
            )
        {
            NanoEdgeDetector            detector;
            
            detector = new NanoEdgeDetector();
            detector.Settings.AlgVersion                 = 2;
            // Reads the layout set by Initialize, so the detector must be built after it.
            detector.Settings.CaptureLayout              = m_LayoutHelper.CaptureLayout;
            detector.Settings.EdgeDirection              = dir;
            detector.Settings.FovWidth                   = (float)m_LayoutHelper.FovPhysWidth;
            detector.Settings.FovHeight                  = (float)m_LayoutHelper.FovPhysHeight;
            detector.Settings.LaneWidth                  = (float)m_Controller.Settings.Lane.Dimensions.Width;
            detector.Settings.LaneHeight                 = (float)m_Controller.Settings.Lane.Dimensions.Height;
            detector.Settings.LaneWidthPctDevCutoff      = (float)EDSettings.PctDevCutoffX;
            detector.Settings.LaneHeightPctDevCutoff     = (float)EDSettings.PctDevCutoffY;
            detector.Settings.ExpFeatureStdDevEW         = (float)EDSettings.ExpFeatureStdDevX;
            detector.Settings.ExpFeatureStdDevNS         = (float)EDSettings.ExpFeatureStdDevY;
            detector.Settings.LogProgress                = false;
            detector.Settings.GlueSlitToLaneCenterEW     = (float)EDSettings.GlueSlitToCenterEW;
            detector.Settings.GlueSlitToLaneCenterNS     = (float)EDSettings.GlueSlitToCenterNS;

            return detector;
        }

        /*
         *  Log an x, y and z data triple
         */
        private void LogXYZ(
            float                       fScore,
            NanoCoordinate              xyz
            )
        {
            string                      strValue;

            strValue = String.Format(
                "{0:0.##}, {1:0.##}, {2:0.##}, {3:0.##}", 
                xyz.X, 
                xyz.Y, 
                xyz.Z,
                fScore
                );

            m_LogFileED.Append(strValue);
        }

        /*
         * Log a message
         */
        private void LogInfo(NanoStatusInfo info)
        {
            SystemHelper.LogStatusMessage(m_LogFileMSG, info.Name, info.Value);
            m_Controller.ScanTask.ReportInfo(info);
        }

        /*
         * Acquire FOVs and record their scores
         */
        private ArrayList ScoreEdge(
            List<NanoCoordinate>        captureCoords,
            NanoEdgeDetector            detector
            )
        {
            NanoEdgeScore               score;
            NanoCoordinate              captureCoord;
            NanoCoordinate              displacement;
            NanoAcquireResults          acqResults;
            NanoImage                   image;
            ArrayList                   scores;

            // Initialize
            scores = new ArrayList();

            // Move to the first of the coordinates (also makes sure the stage is enabled)
            if (m_Controller.MoveAbs(MoveAxisType.All, captureCoords[0] ) != IRESULT.ERROR_OK)
            {
                return null;
            }
            
            //
            // Loop thru the capture coordinates and score each resulting image
            //
            for ( int i = 0; i < captureCoords.Count; ++i )
            {
                captureCoord = captureCoords[i];
                // CaptureChannel receives the next coordinate, or the current one for the last
                // FOV. The image is still scored and logged against captureCoord, so keep the two
                // indexes apart.
                displacement = captureCoord;
                
                if ( (i + 1) < captureCoords.Count )
                {
                    displacement = captureCoords[i + 1];
                }

                // Acquire the FOV
                acqResults = m_Controller.ImageController.CaptureChannel(displacement);     
                if (acqResults == null)
                {
                    m_Error = m_Controller.ImageController.Error; 
                    return null;
                }

                // Unpack the FOV we captured
                image = new NanoImage(
                    acqResults.Height, 
                    acqResults.Width, 
                    TalviTo.NanoIO.Constants.NanoImageBitFormat.Bits16, 
                    1, 
                    acqResults.Channels[0].Data
                    );

                // Score it and record it
                if ( 
                    detector.Settings.CaptureLayout == NanoEdgeCaptureLayout.Glossy3SlitGlossy &&
                    detector.Settings.EdgeDirection == NanoEdgeDirection.NS &&
                    detector.Settings.GlueSlitSubSegmentImages )
                {
                    // Application of algorithm to sub-images
                    ArrayList                  subScores;
                    int                        subSegmentCount;
                    
                    // Each FOV is split into 10 sub-images, each adding its own score in order.
                    subSegmentCount = 10;
                    subScores       = new ArrayList();
                    if (!detector.ScoreImage(image, (float)captureCoord.X, (float)captureCoord.Y, subSegmentCount, subScores))
                    {
                        m_Error = "Error scoring segments of ED image.";
                        return null;
                    }

                    // Record and log the sub-segment scores -- yank out the X, Y and Z values for the CSV logging routines
                    foreach (NanoEdgeScore subScore in subScores)
                    {
                        scores.Add(subScore);

                        // Sub-segment rows use the sub-score's X and Y with the capture's Z.
                        NanoCoordinate xyzAdjusted  = new NanoCoordinate(captureCoord);
                        xyzAdjusted.X               = subScore.X;
                        xyzAdjusted.Y               = subScore.Y;
                        LogXYZ(subScore.AvgIntensity, xyzAdjusted);
                    }
                }
                else
                {
                    // Normal application of algorithm
                    score = detector.ScoreImage(image, (float)captureCoord.X, (float)captureCoord.Y ); 
                    scores.Add(score);
                    LogXYZ(score.AvgIntensity, captureCoord);
                }

                // Did someone hit the cancel button?
                if (IsCancellationPending())
                {
                    m_Error = "Scan cancelled";
                    return null;
                }
            }

            // Return new edge scores
            return scores;
        }

        /*
         * We estimate the remaining scan time in the controller. Because of variabilities
         * in all devices, the estimated remaining time is filled in gradually. This function halves
         * the estimated remaining edge detection time each time it is called.
         */
        private void UpdateTimeEstimateMidway()
        {
            CartridgeModel              cartModel;

            // Adjust the estimated time remaining based on how much time we had expected to take
            cartModel = m_Controller.GetScanningCartridgeModel();
            if (cartModel != null && 
                cartModel.m_State == CartridgeState.Scanning &&
                cartModel.m_TimeRemainingED > 0
                )
            {
                // Gradually reduce the estimated time as we go in the process...
                cartModel.m_TimeRemainingED = cartModel.m_TimeRemainingED / 2;
                m_Controller.PostScanTimeRemaining();
            }
        }

        //
        // CaptureLayoutHelper class
        //
        class CaptureLayoutHelper
        {
            //
            // Class members
            //
            private Settings                                m_Settings;           // Global, singleton
            private NanoSize                                m_FovPhysDim;
            private NanoEdgeCaptureLayout                   m_CaptureLayout;

            // East-west direction
            private double                                  m_StartX;
            private double                                  m_StepX;
            private int                                     m_FovCntX;

            // North-south direction
            private double                                  m_StartTopY;
            private double                                  m_StartBottomY;
            private double                                  m_StepY;
            private int                                     m_FovCntY;


            //
            // Class methods
            //
            public CaptureLayoutHelper(Settings settings)
            {
                // Initialize
                m_Settings       = settings;
                m_CaptureLayout  = NanoEdgeCaptureLayout.Undefined;

                FovKey fov       = m_Settings.Fov;
                double dUmPerPx  = fov.Image.GetUmPerPx();

                // Physical FOV size is units per pixel times the pixel count, e.g. 0.5 x 2048 =
                // 1024.
                m_FovPhysDim     = new NanoSize(
                    dUmPerPx * fov.Image.Width,
                    dUmPerPx * fov.Image.Height
                    );
            }

            public NanoEdgeCaptureLayout CaptureLayout
            {
                get { return m_CaptureLayout; }
            }

            public double FovPhysWidth
            {
                get { return m_FovPhysDim.Width;  }
            }

            public double FovPhysHeight
            {
                get { return m_FovPhysDim.Height; }
            }

            private EdgeDetectionKey EDSettings
            {
                get { return m_Settings.EdgeDetection; }
            }

            // 
            // Setup of the capture parameters for the given layout
            //
            public void Initialize(NanoEdgeCaptureLayout captureLayout)
            {
                NanoSize laneDimensions     = m_Settings.Lane.Dimensions;
                m_CaptureLayout             = captureLayout;

                //
                // Determination of east-west capture parameters
                //
                if (m_CaptureLayout == NanoEdgeCaptureLayout.BasicGlossy)
                {
                    m_StartX  = EDSettings.LaneSearch.X / 2 * laneDimensions.Width;
                    // The E/W step uses the FOV height and the N/S step uses the FOV width.
                    // Overlap 0.2 with height 1000 gives a step of 800. FovOverlap.X must stay
                    // below 1 for a positive step.
                    m_StepX   = (1.0 - EDSettings.FovOverlap.X) * m_FovPhysDim.Height; // y and x are reversed from camera too
                    // Example: LaneSearch.X 1.2 and lane width 4000 give a start of +2400 and
                    // 4800/800 = 6 FOVs, at +2400, +1600, ..., -1600. Both branches compute the
                    // same values.
                    m_FovCntX = (int)((EDSettings.LaneSearch.X * laneDimensions.Width)/m_StepX);  
                }
                else
                {
                    m_StartX  = EDSettings.LaneSearch.X / 2 * laneDimensions.Width;
                    m_StepX   = (1.0 - EDSettings.FovOverlap.X) * m_FovPhysDim.Height; // y and x are reversed from camera too
                    m_FovCntX = (int)((EDSettings.LaneSearch.X * laneDimensions.Width)/m_StepX);  
                }

                //
                // Determination of north-south capture parameters
                //
                if (m_CaptureLayout == NanoEdgeCaptureLayout.Glossy3SlitGlossy)
                {
                    // Use the glue slit distance to derive the NS search region instead of the lane height
                    double dTempHeight; // temporary height - twice the glue slit to center distance
                    
                    // Twice the glue-slit distance stands in for the lane height in the same
                    // formulas as below.
                    dTempHeight = 2 * EDSettings.GlueSlitToCenterNS;
                    m_StartTopY = dTempHeight * (0.5 - EDSettings.LaneSearch.Y / 4);

                    m_StartBottomY = m_StartTopY - dTempHeight;

                    m_StepY = (1.0 - EDSettings.FovOverlap.Y) * m_FovPhysDim.Width; // y and x are reversed from camera too
                    m_FovCntY = (int)((EDSettings.LaneSearch.Y * dTempHeight)/(2 * m_StepY));
                }
                else
                {    
                    // Each half sweeps LaneSearch.Y*H/2 centred on +H/2 or -H/2. For example, H
                    // 6000, LaneSearch.Y 0.8 and step 600 give a top start of 1800, a bottom start
                    // of -4200 and 4 FOVs per half.
                    m_StartTopY    = laneDimensions.Height * (0.5 - EDSettings.LaneSearch.Y / 4);
                    m_StartBottomY = m_StartTopY - laneDimensions.Height;

                    m_StepY   = (1.0 - EDSettings.FovOverlap.Y) * m_FovPhysDim.Width; // y and x are reversed from camera too
                    // FovCntY counts one half only; the count is truncated, so a fractional FOV is
                    // dropped.
                    m_FovCntY = (int)((EDSettings.LaneSearch.Y * laneDimensions.Height)/(2*m_StepY));
                }
            }

            public List<NanoCoordinate> DetCapCoord(
                NanoCoordinate                   centerPos,
                NanoEdgeDirection                dir
                )
            {
                if ( dir == NanoEdgeDirection.EW )
                {
                    return DetCapCoordEW(centerPos);
                }
                else
                {
                    return DetCapCoordNS(centerPos);
                }
            }
        
            // 
            // Calculate the FOV capture coordinatess for an east-west edge detection sweep
            //
            private List<NanoCoordinate> DetCapCoordEW(
                NanoCoordinate              centerPos
                )
            {
                List<NanoCoordinate>        coords;
                NanoCoordinate              startPos;       // Start coordinate (X-max, with an offset for Z)
                NanoCoordinate              fovPos;         // Loop coordinate

                // Initialize
                coords   = new List<NanoCoordinate>();

                // Start and stop positions (X-dim)
                startPos = new NanoCoordinate(centerPos);
                startPos.X += m_StartX;
                // The glue Z offset applies to every layout except IcyGlossy.
                if (m_CaptureLayout != NanoEdgeCaptureLayout.IcyGlossy)
                {
                    startPos.Z += EDSettings.ZOffsetGlue;
                }
                
                for (int fov = 0; fov < m_FovCntX; ++fov)
                {
                    fovPos = new NanoCoordinate(startPos);
                    fovPos.X -= (m_StepX * fov);
                    coords.Add(fovPos);
                }

                return coords;
            }

            // 
            // Calculate the FOV capture coordinatess for a north-south edge detection sweep
            //
            private List<NanoCoordinate> DetCapCoordNS(
                NanoCoordinate              centerPos
                )
            {
                List<NanoCoordinate>        coords = null;
                
                // Glossy3SlitGlossy sweeps along the glue slit and IcyGlossy sweeps once upward.
                // All other layouts, including Undefined, sweep two halves.
                if (m_CaptureLayout == NanoEdgeCaptureLayout.Glossy3SlitGlossy)
                {
                    coords = DetCapCoordNS_G3GS(centerPos);
                }
                else if (m_CaptureLayout == NanoEdgeCaptureLayout.IcyGlossy)
                {
                    return DetCapCoordNS_G3GR(centerPos);
                }
                else
                {
                    coords = DetCapCoordNS_G3SL(centerPos);
                }
                return coords;
            }

            /* 
             * Capture successive FOVs in one direction, starting from an offset around the top half of the lane.
             */
            private List<NanoCoordinate> DetCapCoordNS_G3GR(NanoCoordinate centerPos)
            {
                List<NanoCoordinate>        coords;
                NanoCoordinate              startPos;
                NanoCoordinate              stepPos;
                double                      segmentUmHalf;
                double                      segmentUmTemp;

                coords        = new List<NanoCoordinate>();             
                
                //
                // Section 1 of capture, heading toward the glue line
                //
                segmentUmHalf = 3000;                            // Lane half segment
                segmentUmTemp = (m_FovCntY)*m_StepY;             // The temporary segment near the glue line

                startPos       = new NanoCoordinate(centerPos);
                startPos.Y    += m_StartTopY + (segmentUmHalf/2);
                // The sweep begins half of FovCntY*StepY below StartTopY+1500 and runs 2*FovCntY
                // FOVs toward +Y.
                startPos.Y    -= (segmentUmTemp / 2);                           // Move to start position
                
                for (int i = 0; i < (2 * m_FovCntY); i++)
                {
                    stepPos    = new NanoCoordinate(startPos);
                    stepPos.Y += m_StepY * i;
                    coords.Add(stepPos);
                }
                return coords;
            }

            //
            // Capture FOVs for the bottom half and then the top half of the lane
            //
            private List<NanoCoordinate> DetCapCoordNS_G3SL(NanoCoordinate centerPos)
            {
                List<NanoCoordinate>    coords;


                //
                // Bottom of lane
                //
                NanoCoordinate startPosBottom   = new NanoCoordinate(centerPos);
                startPosBottom.Y    += m_StartBottomY;
                startPosBottom.Z    += EDSettings.ZOffsetWell;
                
                coords = new List<NanoCoordinate>();
                // Bottom half first, then top half. The detector receives the scores in this
                // capture order.
                AddCapCoordNS_BasicHalf(coords, startPosBottom);
                
                // 
                // Top of lane
                //
                NanoCoordinate startPosTop      = new NanoCoordinate(centerPos);
                startPosTop.Y    += m_StartTopY;
                startPosTop.Z    += EDSettings.ZOffsetWell;
                
                AddCapCoordNS_BasicHalf(coords, startPosTop);
                
                return coords;
            }

            //
            // For glossy3slit lanes, we capture FOVs along the glue slit, offset in X from the lane center. 
            //    
            private List<NanoCoordinate> DetCapCoordNS_G3GS(NanoCoordinate centerPos)
            {
                List<NanoCoordinate>    coords;

                //
                // Bottom of lane
                //
                NanoCoordinate startPosBottom   = new NanoCoordinate(centerPos);
                // The N/S column is shifted in X by the glue-slit distance from the lane centre.
                startPosBottom.X    += EDSettings.GlueSlitToCenterEW;
                startPosBottom.Y    += m_StartBottomY;
                startPosBottom.Z    += EDSettings.ZOffsetWell;
                
                coords = new List<NanoCoordinate>();
                AddCapCoordNS_BasicHalf(coords, startPosBottom);
                
                // 
                // Top of lane
                //
                NanoCoordinate startPosTop      = new NanoCoordinate(centerPos);
                startPosTop.X    += EDSettings.GlueSlitToCenterEW;
                startPosTop.Y    += m_StartTopY; 
                startPosTop.Z    += EDSettings.ZOffsetWell;
                
                AddCapCoordNS_BasicHalf(coords, startPosTop);
                
                return coords;
            }

            //
            // Calculated the NS capture coordinates for half of a lane
            // 
            private void AddCapCoordNS_BasicHalf(
                List<NanoCoordinate>    coordList,
                NanoCoordinate          startPosHalf     
                )
            {
                NanoCoordinate          coord;

                for (int fov = 0; fov < m_FovCntY; ++fov)
                {
                    coord    = new NanoCoordinate(startPosHalf);
                    coord.Y += (m_StepY * fov);

                    // Save off the camera FOV
                    coordList.Add(coord);
                }
            }

            // 
            // Determine the limits of a list of coordinates 
            //
            public NanoStageLimits DetLimits(
                List<NanoXY>            coords
                )
            {
                // The limits are seeded with the extreme values, so an empty list leaves Lower at
                // MaxValue and Upper at MinValue.
                NanoStageLimits limits = new NanoStageLimits();
                limits.XLimit.Lower    = double.MaxValue;
                limits.XLimit.Upper    = double.MinValue;
                limits.YLimit.Lower    = double.MaxValue;
                limits.YLimit.Upper    = double.MinValue;
                // Z is never limited by edge detection.
                limits.ZLimit.Lower    = 0.0;  // no z adjustment
                limits.ZLimit.Upper    = 0.0;

                foreach (NanoXY coord in coords)
                {
                    if (coord.X < limits.XLimit.Lower)
                    {
                        limits.XLimit.Lower = coord.X;
                    }
                    if (coord.X > limits.XLimit.Upper)
                    {
                        limits.XLimit.Upper = coord.X;
                    }

                    if (coord.Y < limits.YLimit.Lower)
                    {
                        limits.YLimit.Lower = coord.Y;
                    }
                    if (coord.Y > limits.YLimit.Upper)
                    {
                        limits.YLimit.Upper = coord.Y;
                    }
                }

                return limits;
            }

            // 
            // Determine the limits of the capture coordinates for ED - include displacements, if any
            //
            public NanoStageLimits DetCapLimits(
                NanoCoordinate          centerPos
                )
            {
                List<NanoXY>            coords;
                NanoStageLimits         limits;
                NanoStageLimits         limitsDisplacement;

                coords = new List<NanoXY>();
                coords.AddRange(DetCapCoordEW(centerPos));
                coords.AddRange(DetCapCoordNS(centerPos));
                limits = DetLimits(coords);

                coords = new List<NanoXY>();
                coords.AddRange(EDSettings.ECDisplacementXDir);
                coords.AddRange(EDSettings.ECDisplacementYDir);
                limitsDisplacement = DetLimits(coords);

                // Combine the two
                limits.XLimit.Lower += limitsDisplacement.XLimit.Lower;
                limits.XLimit.Upper += limitsDisplacement.XLimit.Upper;
                limits.YLimit.Lower += limitsDisplacement.YLimit.Lower;
                limits.YLimit.Upper += limitsDisplacement.YLimit.Upper;
                
                return limits;
            }

            //
            // Character description of capture coordinates
            //
            public string ParamsToString(NanoEdgeDirection dir)
            {
                if ( dir == NanoEdgeDirection.EW )
                {
                    // FovCntX is an int, so "0.0" prints it as e.g. "6.0".
                    return String.Format(
                        "StartX={0:0.0}, StepX={1:0.0}, FovCntX={2:0.0}", 
                        m_StartX,
                        m_StepX,
                        m_FovCntX
                        );
                }
                else
                {
                    return String.Format(
                        "StartTopY={0:0.0}, StartBottomY={1:0.0}, StepY={2:0.0}, FovCntY={3:0.0}", 
                        m_StartTopY,
                        m_StartBottomY,
                        m_StepY,
                        m_FovCntY
                        );
                }
            }

        }
    }

    /*
    * Holder for an image file and its field of view.
    */
    class NanoFeedbackInput
    {
        NanoImageFile               m_ImageFile;        // Input for image
        LaneFov                     m_Fov;              // Field of view

        /*
         * Constructor
         */
        internal NanoFeedbackInput()
        {
            m_ImageFile     = null;
            m_Fov           = null;
        }

        /*
         * Image file - input
         */
        internal NanoImageFile ImageFile
        {
            get { return m_ImageFile;  }
            set { m_ImageFile = value; }
        }

        /*
         * Field of view
         */
        internal LaneFov Fov
        {
            get { return m_Fov;  }
            set { m_Fov = value; }
        }
    }
}
