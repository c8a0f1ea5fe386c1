/*
 * Focuses the Z axis and stores the outcome in NanoFocusArgs: the chosen start, the range used,
 * ZFocusPos and, when asked, per-slice focus records. The Confirm* entry points read an AlgType
 * from the auto, fine, rough, extended-rough or surface-detection settings and dispatch to one of
 * three methods: OEM, where the scanner runs a whole sweep; DAC, an iterative estimator that
 * moves, captures and re-estimates; and StepByStep, which captures at fixed Z planes and picks the
 * best score. Rough variants may bleach first and may then check for a second surface. Failures
 * return false and usually leave a message in Error; the Z-axis limit is fetched once and cached
 * for later range clamping.
 */
using System;
using System.Collections;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.AnalyzerLib;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using ConfigSC = TalviTo.IO.ConfigSC;
using FocusTypes = TalviTo.IO.ConfigSC.FocusType;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoIO;
using TalviTo.NanoScout.NanoAlgorithms;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Yields m_Steps evenly spaced values; for example, initial 10, delta 0.5 and steps 3 give 10,
    /// 10.5 and 11, after which HasNext is false. GetNext does not test HasNext itself.
    /// </summary>
    public class NanoFocusStepper
        {
        private double m_Initial;
        private double m_Delta;
        private int m_Steps;
        /// <summary>
        /// Counts the values already returned; it is both the multiplier for the next value and the
        /// stop test.
        /// </summary>
        private int m_StepIndex;

        public NanoFocusStepper(double initial, double delta, int steps)
            {
            m_Initial = initial;
            m_Delta = delta;
            m_Steps = steps;
            m_StepIndex = 0;
            }

        public bool HasNext() => m_StepIndex < m_Steps;

        public double GetNext()
            {
            // Computing from the index, rather than adding delta again each call, keeps rounding
            // error from building up over many steps.
            double nextZ = m_Initial + m_StepIndex * m_Delta;
            m_StepIndex++;
            return nextZ;
            }
        }

    /// <summary>Performs the focusing algorithms.</summary>
    public class FocusController
        {
        /// <summary>
        /// Holds the text of the latest failure and is never cleared on success, so read it only
        /// after a method has returned false.
        /// </summary>
        private string m_Error;
        private bool m_ReportScores;
        private MainController m_Controller;
        private ImageController m_ImageController;
        private NanoLogFile m_LogFileMSG;
        /// <summary>
        /// Null until ConfineRangeInbounds first runs; after that the stage limit is reused for the
        /// life of this controller.
        /// </summary>
        private NanoMotorLimit m_ZMotorLimit;

        public FocusController(MainController controller, ImageController imageController)
            {
            m_Controller = controller;
            m_ImageController = imageController;
            m_LogFileMSG = null;
            m_Error = null;
            m_ReportScores = false;
            }
        private Settings Settings => m_Controller.Settings;
        private NanoScanner Scanner => m_Controller.Scanner;
        internal NanoLogFile LogFileMSG { set => m_LogFileMSG = value; }

        public string Error => m_Error;

        public bool ReportScores
            {
            get => m_ReportScores;
            set => m_ReportScores = value;
            }

        /// <summary>
        /// Auto focus accepts OEM, DAC and StepByStep, each with its own settings block; any other
        /// AlgType fails and records the numeric value in Error.
        /// </summary>
        internal bool ConfirmAutoFocus(NanoFocusArgs args)
            {
            bool success = true;
            FocusTypes type = (FocusTypes)Settings.AutoFocus.AlgType;
            switch (type)
                {
                case FocusTypes.OEM:
                    success = ConfirmFocusTypeOEM(args, Settings.AutoFocus.SettingsOEM);
                break;
                case FocusTypes.DAC:
                    success = ConfirmFocusTypeDAC(args, Settings.AutoFocus.SettingsDAC);
                    break;
                case FocusTypes.StepByStep:
                    success = ConfirmFocusTypeStep(args, Settings.AutoFocus.SettingsStep);
                    break;
                default:
                    success = false;
                    m_Error = String.Format("Invalid Auto-Focus type: {0}", (int)type);
                    break;
                }

            return success;
            }

        /// <summary>
        /// Fine focus accepts only DAC and OEM, so a StepByStep AlgType here lands in the default
        /// branch and fails.
        /// </summary>
        internal bool ConfirmFineFocus(NanoFocusArgs args)
            {
            bool success = true;
            FocusTypes type = (FocusTypes)Settings.FineFocus.AlgType;
            switch (type)
                {
                case FocusTypes.DAC:
                    success = ConfirmFocusTypeDAC(args, Settings.FineFocus.SettingsDAC);
                    break;
                case FocusTypes.OEM:
                    success = ConfirmFocusTypeOEM(args, Settings.FineFocus.SettingsOEM);
                    break;
                default:
                    success = false;
                    m_Error = String.Format("Invalid Fine-Focus type: {0}", (int)type);
                    break;
                }

            return success;
            }

        /// <summary>
        /// Loads OEM parameters into Obdavo, with the global scoring method forced in, then runs
        /// the shared scanner sweep using the settings' ZRange and ZDelta. Any exception becomes
        /// false, with the message in Error.
        /// </summary>
        public bool ConfirmFocusTypeOEM(NanoFocusArgs args, ConfigSC.FocusSetImpl.OEM settings)
            {
            try
                {
                // When SetParams fails, false is returned without writing Error, so Error may
                // still hold an older message.
                if (!SetFocus(settings))
                    return false;
                return ConfirmFocusTypeObdavo_Core(args, settings.ZRange, settings.ZDelta);
                }
            catch (Exception ex)
                {
                    m_Error = String.Format("ConfimFocusTypeAPI: {0}", ex.Message);
                return false;
                }
            }

        /// <summary>
        /// Same flow as the OEM overload, except that SetFocus for FocusSetObdavo keeps the scoring
        /// method from the settings instead of the global one.
        /// </summary>
        public bool ConfirmFocusTypeObdavo(NanoFocusArgs args, ConfigSC.FocusSetObdavo settings)
            {
            try
                {
                if (!SetFocus(settings))
                    return false;
                return ConfirmFocusTypeObdavo_Core(args, settings.ZRange, settings.ZDelta);
                }
            catch (Exception ex)
                {
                m_Error = String.Format("ConfimFocusTypeObdavo: {0}", ex.Message);
                return false;
                }
            }

        /// <summary>
        /// Takes parameters already built by the caller, sets their scoringMethod to the global
        /// value and uses their stepSize as the Z step of the sweep.
        /// </summary>
        public bool ConfirmFocusTypeObdavo(NanoFocusArgs args, AutoFocusParams kAfParams, double zRange) // NEW WAY
            {
            try
                {
                kAfParams.scoringMethod = Settings.Config.Settings.NativeFocusScoringMethod;

                if (!m_ImageController.Obdavo.SetParams(kAfParams))
                    return false;
                return ConfirmFocusTypeObdavo_Core(args, zRange, kAfParams.stepSize);
                }
            catch (Exception ex)
                {
                m_Error = String.Format("ConfimFocusTypeObdavo: {0}", ex.Message);
                return false;
                }
            }

        // Limit range to lie within the upper and lower bounds of the Z-axis.
        private void ConfineRangeInbounds(NanoZRange rangeObj)
            {
            // The stage limits are queried only once; if they change later, the cached value is
            // still used.
            if (m_ZMotorLimit == null)
                {
                NanoStageLimits limits = Scanner.GetStageLimits();
                m_ZMotorLimit = limits.ZLimit;
                }

            double originalCenter = rangeObj.Center;
            rangeObj.ConfineWithin(m_ZMotorLimit.Lower, m_ZMotorLimit.Upper);

            // Only a change of the range center is taken as a sign that clamping happened, and
            // only then is anything logged.
            if (rangeObj.Center != originalCenter)
                {
                LogInfo("Focus", "Original Z-range extends outside axis limits.");
                LogInfo("Focus", String.Format("Z-range center moved to {0:0.0}", rangeObj.Center));
                }
            }

        // This is the shared functionality for Native Focus and Api Focus, 
        // which differ only in the used of settings
        // zRange and zDelta are in microns
        private bool ConfirmFocusTypeObdavo_Core(NanoFocusArgs args, double zRange, double zDelta)
            {
            bool success = true;
            // The range comes from args and the requested width, then is clamped to the axis
            // limits before any check.
            NanoZRange range = args.GetZRangeObj(zRange);

            if (success)
                ConfineRangeInbounds(range);

            // A range whose Max lies below Min after clamping is rejected before the scanner is
            // asked to move.
            if (range.Max < range.Min)
                {
                m_Error = "Cannot focus across a negative range.";
                return false;
                }

            // Records the center and width after clamping, so callers see the values actually
            // swept and not the ones they asked for.
            args.ZInitialUsed = range.Center;
            args.ZRangeUsed = range.Value;

            // returns success/fail.

            m_Controller.ErrorRecovery.InitializeState();

            // Each attempt gets a fresh results object. On OK the method returns at once;
            // otherwise the error is stored and logged, and the loop repeats only while Recover
            // returns true. The recovery state is reset before the first attempt.
            do
                {
                AutoFocusResults results = new AutoFocusResults();

                IRESULT sResult = Scanner.Focus(range.Min, range.Max, results);

                if (sResult == IRESULT.OK)
                    {
                    // The score list is built only if something consumes it: archiving into args,
                    // or reporting each slice.
                    if (args.ArchiveFocusRecords || m_ReportScores)
                        {
                        ArrayList records = ListScores(results);

                        if (args.ArchiveFocusRecords)
                            {
                            args.FocusRecords = records;
                            args.FocusRecordBestIndex = results.bestScoreIndex;
                            }
                        }

                    // The focus position is the z of the slice at bestScoreIndex, so that index
                    // must lie within sliceArray.
                    args.ZFocusPos = results.sliceArray[results.bestScoreIndex].z;
                    return true;
                    }
                else
                    {
                    SetError(NanoScannerTask.Focus);
                    m_Controller.LogSystem(m_Error);
                    }
                }
            while (m_Controller.Recover(NanoScannerTask.Focus));

            return false;
            }

        /// <summary>
        /// Wraps each slice in a NanoFocusSlice in array order, so record positions line up with
        /// bestScoreIndex. Each slice is also reported as text when ReportScores is set.
        /// </summary>
        private ArrayList ListScores(AutoFocusResults results)
            {
            // Log the focus z-positions and z-scores

            ArrayList list = new ArrayList();

            for (int ii = results.sliceArray.Length, index = 0; index < ii; index++)
                {
                AFSliceResults slice = results.sliceArray[index];
                NanoFocusSlice foc = new NanoFocusSlice(slice);
                list.Add(foc);

                if (m_ReportScores)
                    m_Controller.ScanTask.ReportInfo("Focus", foc.ToString());
                }

            return list;
            }

        //
        // CONFIRM FOCUS - DAC
        //
        internal bool ConfirmFocusTypeDAC(NanoFocusArgs args, ConfigSC.FocusSetImpl.NanoDAC settings)
            {
            IRESULT res = IRESULT.OK;

            // Cast to the based class. Doesn't copy the fields.
            ConfigSC.AcquireSet acqSet = settings.GetAcquireSet();

            try
                {
                // A false from SetStateMod returns without writing Error here.
                if (!m_ImageController.SetStateMod(acqSet))
                    return false;

                // Measure the Z position to start at.
                NanoCoordinate coord = DetermineInitPos(args);
                if (coord == null)
                    return false;

                args.ZInitialUsed = coord.Z;
                args.ZRangeUsed = settings.ZRange;

                // r is a boundary in microns to be added left and right of the focus area
                NanoFineFocus focus =
                    new NanoFineFocus(settings.ZRange / 2, settings.ZDelta);
                // The config stores the score type as an integer, which is cast to the enum
                // without any range check.
                focus.ZScoreMethod = (NanoZScoreMethod)settings.ZScoreType;

                // Run through all focus-images
                int iSlice = 0;

                while (focus.HasNext())
                    {
                    //
                    // MOVE TO FOCUS OBJECTIVE
                    //

                    res = m_Controller.MoveAbs(MoveAxisType.Focus, coord);
                    // A failed move returns false without calling SetError, so Error is not
                    // updated for it.
                    if (res != IRESULT.OK)
                        return false;

                    //
                    // CAPTURE FAST IMAGE
                    //
                    NanoAcquireResults results = m_ImageController.CaptureChannel(coord);
                    if (results == null)
                        {
                        SetError(NanoScannerTask.Capture);
                        return false;
                        }

                    //
                    // COMPUTE FOCUS SCORE
                    //
                    NanoImage image = new NanoImage(results.Height, results.Width,
                                                    NanoImageBitFormat.UnsignedInt16,
                                                    1, results.Channels[0].Data);

                    double newZ = focus.GetNextFocalEstimate(coord.Z, image);
                    NanoFocalScore score = (NanoFocalScore)focus.Scores[iSlice];

                    // The next loop pass moves to the Z the estimator has just proposed.
                    coord.Z = newZ;

                    iSlice++;

                    // iSlice++ and focus.GetNextFocalEstimate() each affect the array "focus.Scores"
                    // in a manner that depends upon the differences of their indexes.
                    // Reading the current element before calling GetNextFocalEstimate()
                    // has been making the index 2 instead of 1. 
                    // Although neither is equal to the array index value.

                    if (m_Controller.ScanTask.m_CancellationPending)
                        return false;
                    }

                // Determine the best focus score from the focus array
                args.ZFocusPos = focus.BestScore.Coord.Z;
                }
            catch (Exception ex)
                {
                m_Error = String.Format("ConfimFocusTypeFF: {0}", ex.Message);
                return false;
                }

            return true;
            }

        //
        // CONFIRM FOCUS - STEP-BY-STEP
        //
        internal bool ConfirmFocusTypeStep(NanoFocusArgs args, ConfigSC.FocusSetImpl.NanoStep settings)
            {
            bool bStoreImages = false;// Enable only for debugging !
            bool success = true;

            try
                {
                // Cast to the based class. Doesn't copy the fields.
                ConfigSC.AcquireSet acqSet = settings.GetAcquireSet();

                if (!m_ImageController.SetStateMod(acqSet))
                    return false;

                NanoFocusAnalyzer nanoFocus = new NanoFocusAnalyzer();
                nanoFocus.ZScoreMethod = (NanoZScoreMethod)settings.ZScoreType;
                if (nanoFocus.ZScoreMethod == NanoZScoreMethod.Fast)
                    nanoFocus.FocusMethod = NanoRoughFocusMethod.RmsStdDev;
                else
                    nanoFocus.FocusMethod = NanoRoughFocusMethod.AvgKurtosis;
             
                double zInit = settings.ZPlaneInitial * args.ZRangeMultiplier;
                double zDelta = settings.ZPlaneDelta;
                // The cast truncates; 15 planes at multiplier 0.5 give 7. A count of zero or less
                // skips the loop and ends in the empty-list error.
                int zCount = (int)(settings.ZPlaneCount * args.ZRangeMultiplier);
                

                // Measure the Z position to start at.
                NanoCoordinate coordI = DetermineInitPos(args);
                if (coordI == null)
                    return false;

                args.ZInitialUsed = coordI.Z;
                // ZRangeUsed receives zInit, the scaled start offset, not a sweep width.
                args.ZRangeUsed = zInit;
                coordI.Z += zInit;

                // Clones are taken so coordI keeps the start Z that the final position is computed
                // from.
                NanoCoordinate coordC = (NanoCoordinate)coordI.Clone(); // Current remembers.
                NanoCoordinate coordN = (NanoCoordinate)coordI.Clone(); // Next starts a step away.

                // Advance to prime the cycle.
                coordN.Z += zDelta;

                // Record scores.
                ArrayList bestScores = new ArrayList();

                if (args.ArchiveFocusRecords)
                    args.FocusRecords = new ArrayList();

                NanoImageFile imageFile = null;
                string sImageName;
                if (bStoreImages)
                    {
                    // Debug images to ensure that focusing works
                    sImageName = NanoDateTime.NowDateTime + "_FocusImages.TIF";
                    // The file is named from the current timestamp and placed in the Temp folder.
                    imageFile = new NanoImageFile(Settings.Folders.Temp + @"\" + sImageName);
                    }

                //
                // MOVE TO START
                //

                IRESULT res = IRESULT.OK;
                // All axes, including X and Y, move to the start before the loop, whose captures
                // target coordN.
                res = m_Controller.MoveAbs(MoveAxisType.All, coordC);

                if (res != IRESULT.OK)
                    return false;

                //
                // FOCUS ALGORITHM
                //

                for (int ii = 1; ii <= zCount; ii++)
                    {
                    //
                    // CAPTURE IMAGE
                    //

                    NanoAcquireResults results = m_ImageController.CaptureChannel(coordN);
                    if (results == null)
                        {
                        SetError(NanoScannerTask.Capture);
                        return false;
                        }

                    //
                    // READ FROM IMAGE TABLE
                    //

                    NanoImage image = new NanoImage(results.Height, results.Width,
                                                    NanoImageBitFormat.UnsignedInt16,
                                                    1, results.Channels[0].Data);

                    if (bStoreImages)
                        {
                        // Debugging - save images for review later to make sure the camera acquisition works!
                        NanoImage copy = image.CopyImage();
                        imageFile.AddPage(copy);
                        }

                    //
                    // COMPUTE FOCUS SCORE : Z-SCORE
                    //
                    float fZScore = nanoFocus.ComputeZScore(image);
                    bestScores.Add(fZScore);

                    if (args.ArchiveFocusRecords)
                        {
                        // FocusRecords was created above under the same flag, so it is not null
                        // here.
                        args.FocusRecords.Add(new NanoFocusRecord(fZScore, coordC.Z));
                        }
                    // coordC catches up to the z just captured, keeping it exactly one step behind
                    // coordN while more planes remain.
                    coordC.Z = coordN.Z;

                    // coordN advances only when another plane follows, so after the loop it rests
                    // on the last captured z.
                    if (ii < zCount)
                        {
                        //
                        // MOVE ALONG Z-LINE
                        //
                        coordN.Z += zDelta;
                        }

                    // On cancellation any debug image file is neither written nor disposed, and
                    // the stage is left at the last plane.
                    if (m_Controller.ScanTask.m_CancellationPending)
                        return success = false; // keep calm!
                    }

                if (bStoreImages)
                    {
                    imageFile.Write();
                    imageFile.Dispose();
                    }

                //
                // DETERMINE THE BEST Z-SCORE
                //

                int iBestScore;
                if (bestScores.Count > 0)
                    {
                    iBestScore = nanoFocus.DetermineBestZScore(bestScores);
                    // A negative index means the analyzer made no choice, and that is reported as
                    // an error.
                    if (iBestScore >= 0)
                        {
                        float fBestScore = (float)bestScores[iBestScore];
                        // Uses the same offset as the records: coordI.Z 90, best index 3 and delta
                        // 2 give 96.
                        args.ZFocusPos = coordI.Z + iBestScore * zDelta;

                        //
                        // MOVE TO BEST Z
                        //
                        res = m_Controller.MoveAbs(MoveAxisType.Focus, 0, 0, args.ZFocusPos);

                        if (res != IRESULT.OK)
                            {
                            SetError(NanoScannerTask.Move);
                            return success = false;
                            }
                        }
                    else
                        {
                        m_Error = String.Format("Invalid z-score index: {0}", iBestScore);
                        return success = false;
                        }
                    }
                else
                    {
                    m_Error = String.Format("Empty z-score list.");
                    return success = false;
                    }
                }
            catch (Exception ex)
                {
                m_Error = "ConfirmFocusTypeRF: " + ex.Message;
                return success = false;
                }

            return success;
            }


        /// <summary>
        /// Copies the acquisition set so the bleach exposure does not change the caller's settings,
        /// then converts it to channel parameters for the current field of view. It uses the same
        /// reset-and-retry pattern as the scanner sweep, and reports cancellation as a failure even
        /// after a successful bleach.
        /// </summary>
        internal bool ConfirmFocusBleach(NanoFocusArgs args, ConfigSC.AcquireSet settings, int bleachTime)
            { 
            try
                {
                ConfigSC.AcquireSet tempSettings = new ConfigSC.AcquireSet(settings);               
                tempSettings.ExpTime = bleachTime;
                TalviTo.AnalyzerLib.ChannelParams channelParams = m_ImageController.Converter.GetChannel(m_Controller.Settings.Fov, tempSettings);
                m_Controller.ErrorRecovery.InitializeState();

                bool bleached = false;
                do
                    {   
                    IRESULT res = m_Controller.Scanner.LightEngineBleach(channelParams);

                    if (res == IRESULT.OK)
                        {
                        bleached = true;
                        break;
                        }

                    SetError(NanoScannerTask.Bleach);
                    m_Controller.LogSystem(m_Error);
                    }
                while (m_Controller.Recover(NanoScannerTask.Bleach)); // Returns true if Recover succeeds.

                if (!bleached)
                    return false;

                if (m_Controller.ScanTask.m_CancellationPending)
                    return false;
                }
            catch (Exception ex)
                {
                m_Error = string.Format("ConfimFocusBleach: {0}", ex.Message);
                return false;
                }
       
            return true;
            }


        /// <summary>
        /// Runs RoughFocusLogic over the focus records just archived. A null result is logged and
        /// fails without setting Error. A move happens only for the Peak2NowBest outcome, and a
        /// failed move records a Move error.
        /// </summary>
        private bool HandleOtherSurface(NanoFocusArgs args)
            {
            // PART 1 = INVESTIGATE THE DATA

            RoughFocusLogic logic = new RoughFocusLogic(m_Controller.Config);
            RoughFocusLogic.Metrics metrics = logic.CheckForOtherSurface(args);

            if (metrics == null)
                { 
                LogInfo("2ndSurface", "Error...");
                return false;
                }

            LogInfo("2ndSurface", metrics.GetLogLine());


            // PART 2 - IF NEEDED, LOCATE THE FOCUS POSITION ON TOP OF THE GLASS

             if (metrics.Outcome == RoughFocusLogic.OutcomeType.Peak2NowBest)
                {
                // Uses desired z-value in args.ZFocusPos
                if (m_Controller.MoveAbs(MoveAxisType.Focus, 0, 0, args.ZFocusPos) != IRESULT.OK)
                    {
                    SetError( NanoScannerTask.Move);
                    return false;
                    }
                }
            
            return true;
            }


        /// <summary>
        /// Bleaches first when BleachTime is positive, stopping on failure. Then it runs OEM or
        /// StepByStep, and checks for another surface only if focusing succeeded.
        /// </summary>
        internal bool ConfirmRoughFocus(NanoFocusArgs args)
            {
            bool success = true;
            FocusTypes type = (FocusTypes)Settings.RoughFocus.AlgType;

            int bleachTime = Settings.RoughFocus.BleachTime;
            if (bleachTime > 0)
                {
                success = ConfirmFocusBleach(args, Settings.RoughFocus, bleachTime);

                if (!success)
                    return false;
                }

            // This is the proper place to decide whether to investigate other focus areas.
            if (Settings.RoughFocusLogic.HandleOtherSurface)
                args.ArchiveFocusRecords = true;

            switch (type)
                {
                case FocusTypes.OEM:
                    success = ConfirmFocusTypeOEM(args, Settings.RoughFocus.SettingsOEM);
                    break;
                case FocusTypes.StepByStep:
                    success = ConfirmFocusTypeStep(args, Settings.RoughFocus.SettingsStep);
                    break;
                default:
                    success = false;
                    m_Error = String.Format("Invalid Rough-Focus AlgType: {0}", (int)type);
                    break;
                }

            if (success && Settings.RoughFocusLogic.HandleOtherSurface)
                {
                success = HandleOtherSurface(args);
                }

            return success;
            }

        /// <summary>
        /// Same flow as ConfirmRoughFocus, but only OEM is accepted, and the bleach uses the
        /// extended acquisition set. The other-surface switch is still the shared RoughFocusLogic
        /// setting.
        /// </summary>
        internal bool ConfirmRoughFocusExt(NanoFocusArgs args)
            {
            bool success = true;
            FocusTypes type = (FocusTypes)Settings.RoughFocusExt.AlgType;

            int bleachTime = Settings.RoughFocusExt.BleachTime;
            if (bleachTime > 0)
                {
                success = ConfirmFocusBleach(args, Settings.RoughFocusExt, bleachTime);

                if (!success)
                    return false;
                }

            // This is the proper place to decide whether to investigate other focus areas.
            if (Settings.RoughFocusLogic.HandleOtherSurface)
                args.ArchiveFocusRecords = true;

            switch (type)
                {
                case FocusTypes.OEM:
                    success = ConfirmFocusTypeOEM(args, Settings.RoughFocusExt.SettingsOEM);
                    break;
                default:
                    success = false;
                    m_Error = String.Format("Invalid Rough-Focus AlgType: {0}", (int)type);
                    break;
                }

            if (success && Settings.RoughFocusLogic.HandleOtherSurface)
                {
                success = HandleOtherSurface(args);
                }

            return success;
            }

        /// <summary>
        /// The bleach time comes from SurfaceDetection, but the acquisition set passed to the
        /// bleach is Settings.RoughFocus. No other-surface check follows.
        /// </summary>
        internal bool ConfirmRoughRoughFocus(NanoFocusArgs args)
            {
            bool success = true;

            int bleachTime = Settings.SurfaceDetection.BleachTime;
            if (bleachTime > 0)
                {
                success = ConfirmFocusBleach(args, Settings.RoughFocus, bleachTime);

                if (!success)
                    return false;
                }

            // Forces step to be called; doesn't check settings.SurfaceDetection.AlgType
            return ConfirmFocusTypeStep(args, Settings.SurfaceDetection.SettingsRF);
            }

        /// <summary>
        /// With no InitialXYZ, the stage position is read and its Z is replaced by args.ZFocusPos,
        /// so an earlier focus result becomes the start. Otherwise a clone is returned, so later Z
        /// changes never touch args.InitialXYZ. Returns null, with Error set, when the stage query
        /// fails.
        /// </summary>
        private NanoCoordinate DetermineInitPos(NanoFocusArgs args)
            {
            if (args.InitialXYZ == null)
                {
                // No coordinates were provided by the caller. Measure from the stage.
                NanoCoordinate coord = Scanner.GetStagePosition();
                if (coord == null)
                    {
                    SetError(NanoScannerTask.Query);
                    return null;
                    }

                coord.Z = args.ZFocusPos;
                return coord;
                }

            return (NanoCoordinate)args.InitialXYZ.Clone();
            }

        private void LogInfo(string sName, string sMessage)
            {
            m_Controller.ReportToMSG(sName, sMessage);
            }

        /// <summary>
        /// Reads Scanner.Error at the moment of the call, so it should follow the failing scanner
        /// call directly. It also logs that text under the task name.
        /// </summary>
        private void SetError(NanoScannerTask task)
            {
            m_Error = string.Format("{0} error: {1}", task, Scanner.Error);
            LogInfo(task.ToString(), Scanner.Error);
            }

        /// <summary>
        /// The global scoring method replaces the one converted from the OEM settings before the
        /// parameters reach Obdavo.
        /// </summary>
        private bool SetFocus(ConfigSC.FocusSetImpl.OEM settings)
            {
            AutoFocusParams focusParams = m_ImageController.Converter.GetFocus(settings);

            // This reassignment overrides the criteria to provide a global decision
            focusParams.scoringMethod = Settings.Config.Settings.NativeFocusScoringMethod;

            return m_ImageController.Obdavo.SetParams(focusParams);
            }

        private bool SetFocus(ConfigSC.FocusSetObdavo settings)
            {
            AutoFocusParams focusParams = m_ImageController.Converter.GetFocus(settings);

            return m_ImageController.Obdavo.SetParams(focusParams);
            }
        }
    }
