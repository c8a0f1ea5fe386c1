/*
 * Holds the tuning parameters, flags, output options and per-channel tables for string calling as
 * one flat set of internal fields that other code in the assembly reads and writes directly. The
 * constructor and the public InitializeDefaults method share a single default path, so a new
 * instance and a reset instance start out identical. Every field is assigned there, including
 * fresh arrays, so no field is left null after construction. The per-channel arrays and the
 * bleed-through matrix are all sized for four channels, and the same position means the same
 * channel in each of them.
 */
namespace TalviTo.NanoScout.StringCalling
{
   public class NipSettings
   {
      #region Members

      /// <summary>
      /// Four-by-four matrix indexed by channel on both axes, matching the four entries of the
      /// per-channel arrays; InitializeDefaults fills it with zeros.
      /// </summary>
      internal float[,] m_BleedThroughMap;
      /// <summary>
      /// Per-channel multiplier with one entry per channel; the default of 1 for each channel
      /// leaves values unchanged if they are multiplied by it.
      /// </summary>
      internal float[] m_ArbitraryIlluminationMultiplier;
      internal float[] m_AIMObserved;
      internal float[] m_FidEPMS;
      internal float[] m_BackgroundIntensityMin;
      internal float[] m_BackgroundIntensityMax;
      /// <summary>
      /// Per-channel exposure time, four entries in channel order; m_ApplyUserExposureTimes is a
      /// separate flag, defaulting to false, that sits beside these values.
      /// </summary>
      internal float[] m_ExposureTime;
      internal float[] m_PixelShiftInitialDx;
      internal float[] m_PixelShiftInitialDy;
      /// <summary>
      /// Per-channel fiducial intensity reference; unlike most per-channel defaults, its four
      /// values differ by channel.
      /// </summary>
      internal float[] m_FiducialIntensityAvg;
      /// <summary>
      /// The Obs-suffixed per-channel arrays start at zero in every channel rather than at a
      /// working threshold.
      /// </summary>
      internal float[] m_FiducialIntensityAvgObs;
      internal float[] m_FiducialIntensityStdObs;
      internal float[] m_ReporterIntensityAvgObs;
      internal float[] m_ReporterIntensityStdObs;
      internal float[] m_FiducialIntensityMin;
      internal float[] m_FiducialIntensityMax;
      internal float[] m_FiducialIntensityRatio;
      internal float[] m_SpotAccelerationMins;
      /// <summary>
      /// Integer array, unlike the other per-channel tables, so minimum areas are whole counts.
      /// </summary>
      internal int[] m_SpotAreaMin;
      internal float[] m_SpotIntensityExpected;
      internal float[] m_SpotIntensityMin;
      internal float[] m_SpotIntensityMax;
      internal float[] m_SpotSigmaExpected;
      internal float m_ColorOverlayContrastMultiplier;
      internal float m_DownSampleFinalDC;
      internal float m_ElectronsPerADU;
      internal float m_FidInterSpotTolerance;
      internal float m_FidFubarRadius;
      internal float m_FidItrReqStepReductionInError;
      internal float m_FidItrTerminationTolerance;
      internal float m_FidLocalizationPopAvg;
      internal float m_FidLocalizationPopAvgThres;
      internal float m_FidPreLocalizationPopAvg;
      internal float m_FidNIRPctAvgDevPopAvg;
      internal float m_FidNIRPctAvgDevThres;
      internal float m_FidNIRPctStdDevPopAvg;
      internal float m_FidNIRPctStdDevThres;
      internal float m_FocusQuality;
      internal float m_ReporterLengthAvgObs;
      internal float m_ReporterLengthStdObs;
      /// <summary>
      /// The name marks this as a squared value, so the default of 2.25 corresponds to a plain
      /// distance of 1.5 in the same units.
      /// </summary>
      internal float m_SplitDistanceThresSqr;
      internal float m_SplitResidualThres;
      internal float m_SpotPurgeRadiusMultiplier;
      internal float m_SpotCountSatPerUM2;
      internal float m_SpotShareDist;
      internal float m_SpotToLinRegMax;
      internal float m_SpotToSpotExp;
      internal float m_SpotToSpotMax;
      internal float m_SpotToSpotMin;
      internal float m_SubtractGreenFromYellowScale;
      /// <summary>
      /// Scale between pixels and micrometres; at the default 0.109, a span of 100 pixels is 10.9
      /// micrometres.
      /// </summary>
      internal float m_UmPerPx;
      internal float m_UnstretchedThres;
      internal float m_UnderstretchedThres;
      /// <summary>
      /// Defaults to 2, which lies inside the 0 to 3 range of the four-entry per-channel arrays.
      /// </summary>
      internal int m_BaseChannelIndex;
      internal int m_ClassifyAngledGroups;
      internal int m_ColorOverlayMinFilterWidth;
      internal int m_FocusQualityMethod;
      internal int m_FovIndex;
      internal int m_FocusQualityRoiCount;
      internal int m_FocusQualityRoiWidth;
      internal int m_MaxSegPerCh;
      internal int m_MinStartingMemoryMB;
      internal int m_MinChannelMemoryMB;
      internal int m_MinFiducialCount;
      /// <summary>
      /// Integer setting with a default of 7; its meaning is not expressed in this class.
      /// </summary>
      internal int m_NSpotType;
      internal int m_ReporterOrientation;
      internal int m_ReporterOrientationBasic;
      internal int m_ReporterStretchingMethod;
      internal int m_SubtractGreenFromYellow;
      internal int m_SubtractGreenFromYellowSaveCentroids;
      internal int m_SubtractGreenFromYellowSaveCorrMatrix;
      internal int m_SubtractGreenFromYellowCustomCentroids;
      internal float m_SubtractGreenFromYellowCustomX;
      internal float m_SubtractGreenFromYellowCustomY;
      /// <summary>
      /// Enum-typed settings; InitializeDefaults sets both metrics to ADU and all four relations to
      /// Absolute.
      /// </summary>
      internal NIPIntensityMetric m_FiducialIntensityExpectedMetric;
      internal NIPIntensityMetric m_SpotIntensityExpectedMetric;
      internal NIPIntensityRelation m_FiducialIntensityMinRelation;
      internal NIPIntensityRelation m_FiducialIntensityMaxRelation;
      internal NIPIntensityRelation m_SpotIntensityMinRelation;
      internal NIPIntensityRelation m_SpotIntensityMaxRelation;
      /// <summary>
      /// Holds the extension without a leading dot; the default is jpg.
      /// </summary>
      internal string m_ColorOverlayExtension;
      internal string m_OutputPathFilePrefix;
      internal string m_ReporterLibraryFilePath;
      internal bool m_AddFiducialsToDotsImage;
      internal bool m_AddFiducialsToGroupsImage;
      internal bool m_AddInvalidRepsToDotsImage;
      internal bool m_AddInvalidRepsToGroupsImage;
      internal bool m_AddInvalidSpotsToDotsImage;
      internal bool m_AppendLaplacianS2N;
      internal bool m_AppendResearchValues;
      internal bool m_Apply2ndDegreeRlfRecovery;
      internal bool m_ApplyAllColorBoundary;
      internal bool m_ApplyBleedThroughFilter;
      internal bool m_ApplyUserExposureTimes;
      internal bool m_AutoContrastColorOverlay;
      internal bool m_BridgeDimSpots;
      internal bool m_DownSample16to12bit;
      internal bool m_EmbeddedControlBranch;
      internal bool m_EnableSpotSaturationCutoff;
      internal bool m_EvaluateFocusQuality;
      internal bool m_FidItrDampenTransformUpdates;
      internal bool m_FavorWellStretchedReps;
      internal bool m_FilterFiducialIntensityRatios;
      internal bool m_FilterFiducialIntensityRatiosUserDefined;
      internal bool m_FilterFiducialStrings;
      internal bool m_FlattenColorOverlay;
      internal bool m_InvalidateFailedFidSpots;
      internal bool m_LogBackgroundIntensityStats;
      internal bool m_LogBldThrStats;
      internal bool m_LogInitializationEvents;
      internal bool m_LogFocusScoreData;
      internal bool m_LogLargeAngleReps;
      internal bool m_LogNonLinearReps;
      internal bool m_LogTimeEvents;
      internal bool m_LogTransforms;
      internal bool m_OverrideBackgroundLaplacianStds;
      internal bool m_PurgeInvalidsFromColorOverlay;
      internal bool m_PurgeNoiseFromColorOverlay;
      internal bool m_PurgeValidsFromColorOverlay;
      internal bool m_RefineCentroidsDuringConcatenation;
      internal bool m_RefineCentroidsDuringDetection;
      internal bool m_RegisterColorOverlay;
      internal bool m_ResearchMode;
      internal bool m_RestorePreRegCentroidsPreExport;
      internal bool m_ReverseRlfCodes;
      internal bool m_SaveColorOverlayBackgrounds;
      internal bool m_SaveImages;
      internal bool m_SaveImageBinaryVariant;
      internal bool m_SaveLogFile;
      internal bool m_SaveSeparateChannelImages;
      internal bool m_SplitMergedSpots;
      internal bool m_SpotCountSatDetected;
      internal bool m_SpotCountSatSkipChannels;
      internal bool m_UsePredefinedChannelTransforms;
      internal bool m_ValidateAllRecoveries;
      internal bool m_ValidateAndGroupAllSpots;

      #endregion

      #region Standard constructor

      /// <summary>
      /// Standard constructor
      /// </summary>
      public NipSettings()
      {
         // Delegates to InitializeDefaults so construction and a later reset go through the same
         // assignments and cannot drift apart.
         InitializeDefaults();
      }

      #endregion

      #region Methods

      /// <summary>
      /// Method sets all members to default values
      /// </summary>
      public void InitializeDefaults()
      {
         // Assigns every member in turn, booleans first, then floats, integers, strings, enums and
         // finally the arrays; calling it on a live instance discards all earlier changes. Each
         // array is replaced with a newly created one, so code that kept a reference to a previous
         // array keeps the old contents and does not see the reset values.
         m_AddFiducialsToDotsImage = true;
         m_AddFiducialsToGroupsImage = true;
         m_AddInvalidRepsToGroupsImage = false;
         m_AddInvalidRepsToDotsImage = true;
         m_AddInvalidSpotsToDotsImage = false;
         m_AppendLaplacianS2N = false;
         m_AppendResearchValues = false;
         m_Apply2ndDegreeRlfRecovery = false;
         m_ApplyAllColorBoundary = false;
         m_ApplyBleedThroughFilter = true;
         m_ApplyUserExposureTimes = false;
         m_AutoContrastColorOverlay = true;
         m_BridgeDimSpots = false;
         m_EmbeddedControlBranch = false;
         m_EnableSpotSaturationCutoff = true;
         m_EvaluateFocusQuality = false;
         m_FidItrDampenTransformUpdates = false;
         m_FavorWellStretchedReps = false;
         m_FilterFiducialStrings = true;
         m_FilterFiducialIntensityRatios = false;
         m_FilterFiducialIntensityRatiosUserDefined = false;
         m_FlattenColorOverlay = false;
         m_InvalidateFailedFidSpots = false;
         m_LogBackgroundIntensityStats = false;
         m_LogBldThrStats = false;
         m_LogInitializationEvents = false;
         m_LogFocusScoreData = false;
         m_LogNonLinearReps = false;
         m_LogLargeAngleReps = false;
         m_LogTimeEvents = false;
         m_LogTransforms = false;
         m_DownSample16to12bit = false;
         m_OverrideBackgroundLaplacianStds = false;
         m_PurgeInvalidsFromColorOverlay = false;
         m_PurgeNoiseFromColorOverlay = false;
         m_PurgeValidsFromColorOverlay = false;
         m_RefineCentroidsDuringConcatenation = true;
         m_RefineCentroidsDuringDetection = false;
         m_RegisterColorOverlay = false;
         m_ResearchMode = false;
         m_RestorePreRegCentroidsPreExport = false;
         m_ReverseRlfCodes = false;
         m_SaveColorOverlayBackgrounds = false;
         m_SaveImages = true;
         m_SaveImageBinaryVariant = false;
         m_SaveLogFile = false;
         m_SaveSeparateChannelImages = false;
         m_SplitMergedSpots = true;
         m_SpotCountSatDetected = false;
         m_SpotCountSatSkipChannels = true;
         m_UsePredefinedChannelTransforms = false;
         m_ValidateAllRecoveries = false;
         m_ValidateAndGroupAllSpots = false;
         // Float defaults; several population averages and observed values, such as
         // m_FidLocalizationPopAvg and m_FocusQuality, start at zero while their paired thresholds
         // carry non-zero defaults.
         m_ColorOverlayContrastMultiplier = 1.0f;
         m_DownSampleFinalDC = 200;
         m_ElectronsPerADU = 4.0f;
         m_FidInterSpotTolerance = 0.75f;
         m_FidFubarRadius =  7.5f;
         m_FidItrReqStepReductionInError = 0.5f;
         m_FidItrTerminationTolerance = 0.3f;
         m_FidLocalizationPopAvg = 0.0f;
         m_FidLocalizationPopAvgThres = 0.5f;
         m_FidPreLocalizationPopAvg = 0.0f;
         m_FidNIRPctAvgDevPopAvg = 0.0f;
         m_FidNIRPctAvgDevThres = 0.5f;
         m_FidNIRPctStdDevPopAvg = 0.0f;
         m_FidNIRPctStdDevThres = 0.5f;
         m_FocusQuality = 0.0f;
         m_ReporterLengthAvgObs = 0.0f;
         m_ReporterLengthStdObs = 0.0f;
         // The squared split distance and the residual threshold both belong to the merged-spot
         // splitting setting; m_SplitMergedSpots is set to true above.
         m_SplitDistanceThresSqr = 2.25f;
         m_SplitResidualThres = 0.05f;
         m_SpotCountSatPerUM2 = 2.5f;
         m_SpotPurgeRadiusMultiplier = 0.75f;
         m_SpotShareDist = 1.125f;
         m_SpotToLinRegMax = 1.125f;
         m_SpotToSpotExp = 0.0f;
         // Min 1.75 and max 3.25 bound an expected spot spacing, while the expected value itself
         // starts at zero.
         m_SpotToSpotMax = 3.25f;
         m_SpotToSpotMin = 1.75f;
         m_SubtractGreenFromYellowScale = 0.4f;
         m_UmPerPx = 0.109f;
         m_UnstretchedThres = 4.2f;
         m_UnderstretchedThres = 0.0f;
         
         // Integer defaults; both reporter orientation settings start at the same value of 270.
         m_BaseChannelIndex = 2;
         m_ClassifyAngledGroups = 0;
         m_ColorOverlayMinFilterWidth = 4;
         m_FocusQualityMethod = 0;
         m_FovIndex = 1;
         m_FocusQualityRoiCount = 4;
         m_FocusQualityRoiWidth = 256;
         // Cap per channel on the count named by the field; the default is 20000.
         m_MaxSegPerCh = 20000;
         m_MinFiducialCount = 6;
         // Memory floors in megabytes: 200 for the start and 45 per channel, so with four channels
         // the two together come to 200 + 4 × 45 = 380 MB.
         m_MinStartingMemoryMB = 200;
         m_MinChannelMemoryMB = 45;
         m_NSpotType = 7;
         m_ReporterOrientation = 270;
         m_ReporterOrientationBasic = 270;
         m_ReporterStretchingMethod = 0;
         // The subtract-green-from-yellow mode defaults to 3, while its save and custom-centroid
         // switches default to 0 and the custom X and Y offsets to zero.
         m_SubtractGreenFromYellow = 3;
         m_SubtractGreenFromYellowSaveCentroids = 0;
         m_SubtractGreenFromYellowSaveCorrMatrix = 0;
         m_SubtractGreenFromYellowCustomCentroids = 0;
         m_SubtractGreenFromYellowCustomX = 0.0f;
         m_SubtractGreenFromYellowCustomY = 0.0f;
         m_ColorOverlayExtension = "jpg";
         // Prefix string stored as given; InitializeDefaults puts no file name after it.
         m_OutputPathFilePrefix = "C:\\Temp\\~";
         // The reporter library path defaults to an empty string, not null.
         m_ReporterLibraryFilePath = "";
         m_FiducialIntensityExpectedMetric = NIPIntensityMetric.ADU;
         m_SpotIntensityExpectedMetric = NIPIntensityMetric.ADU;
         m_FiducialIntensityMinRelation = NIPIntensityRelation.Absolute;
         m_FiducialIntensityMaxRelation = NIPIntensityRelation.Absolute;
         m_SpotIntensityMinRelation = NIPIntensityRelation.Absolute;
         m_SpotIntensityMaxRelation = NIPIntensityRelation.Absolute;

         // The default bleed-through matrix is all zeros even though m_ApplyBleedThroughFilter
         // defaults to true.
         m_BleedThroughMap = new float[4, 4]
         {
                 { 0.000f, 0.000f, 0.000f, 0.000f },
                 { 0.000f, 0.000f, 0.000f, 0.000f },
                 { 0.000f, 0.000f, 0.000f, 0.000f },
                 { 0.000f, 0.000f, 0.000f, 0.000f }
         };

         m_ArbitraryIlluminationMultiplier = new float[] 
         {
            1f, 
            1f,
            1f,
            1f 
         };

         // Observed multipliers start at 1 in every channel, the same value as
         // m_ArbitraryIlluminationMultiplier.
         m_AIMObserved = new float[] 
         {
            1.0f,
            1.0f,
            1.0f,
            1.0f
         };

         m_FidEPMS = new float[] 
         { 
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         // Initial pixel shifts in X and Y start at zero for all four channels, meaning no offset
         // by default.
         m_PixelShiftInitialDx = new float[] 
         { 
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         m_PixelShiftInitialDy = new float[] 
         { 
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         // Default background window of 200 to 500 in every channel; the minimum array stays below
         // the maximum array entry by entry.
         m_BackgroundIntensityMin = new float[] 
         { 
            200f,
            200f,
            200f,
            200f 
         };

         m_BackgroundIntensityMax = new float[] 
         {
            500f,
            500f,
            500f,
            500f 
         };

         m_ExposureTime = new float[] 
         { 
            100f,
            100f,
            100f,
            100f 
         };

         m_FiducialIntensityAvgObs = new float[] 
         {
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         m_FiducialIntensityStdObs = new float[] 
         { 
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         m_ReporterIntensityAvgObs = new float[] 
         {
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         m_ReporterIntensityStdObs = new float[] 
         { 
            0.0f,
            0.0f,
            0.0f,
            0.0f 
         };

         // Four channel-specific defaults, in the same channel order as the other per-channel
         // arrays.
         m_FiducialIntensityAvg = new float[] 
         {
            255.0f,
            247.0f,
            830.0f,
            763.0f 
         };

         // Default fiducial intensity bounds of 100 to 4000 in all four channels, applied with the
         // Absolute relations set above.
         m_FiducialIntensityMin = new float[] 
         { 
            100f,
            100f,
            100f,
            100f 
         };

         m_FiducialIntensityMax = new float[] 
         {
            4000f,
            4000f,
            4000f,
            4000f 
         };

         // Channel-specific fiducial ratios; m_FilterFiducialIntensityRatios is a separate flag
         // that defaults to false.
         m_FiducialIntensityRatio = new float[] 
         {
            0.13f,
            0.11f,
            0.37f,
            0.39f 
         };

         // The fourth channel gets a lower default of 4.0 against 6.0 for the others, like its
         // smaller area minimum of 3 against 4 below.
         m_SpotAccelerationMins = new float[] 
         {
             6.0f,
             6.0f,
             6.0f,
             4.0f
         };

         m_SpotAreaMin = new int[] 
         {
            4,
            4,
            4,
            3
         };

         // Expected spot intensities fall from 350 in the first channel to 166 in the fourth, and
         // each stays within that channel's min and max defaults.
         m_SpotIntensityExpected = new float[] 
         {
            350f,
            210f,
            175f,
            166f 
         };

         // Spot intensity floor of 30 in the first three channels and 10 in the fourth.
         m_SpotIntensityMin = new float[] 
         {
            30f,
            30f,
            30f,
            10f 
         };

         // Spot intensity ceiling of 4095 in all four channels; m_EnableSpotSaturationCutoff,
         // which defaults to true, sits beside these values.
         m_SpotIntensityMax = new float[] 
         {
            4095f,
            4095f,
            4095f,
            4095f 
         };

         // Expected spot widths rise from 1.1 in the first channel to 1.3 in the fourth.
         m_SpotSigmaExpected = new float[] 
         {
         1.1f,
         1.2f,
         1.2f,
         1.3f 
         };
      }

      #endregion
   }
}
