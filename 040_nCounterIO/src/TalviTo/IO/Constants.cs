/*
 * Defines the numeric codes for file, archive and backbone kinds, string and focus classes,
 * channels, and versioned tag lists for the CDF, RCC and MTX sections. A member without an
 * explicit value counts on from the previous one, so a tag's number is its position in its list.
 * That position starts at 0, except in the per-channel metric lists, which start at 1. Versioned
 * copies of a list differ by added, dropped or reordered names, so one name can carry different
 * numbers across versions. NanoSSVReader uses SSVBracketType to pick its header syntax and
 * INICtrlVal to test how a line starts.
 */
namespace TalviTo.IO
{
	namespace Constants
	{
		#region TalviTo File type codes
		public enum InvEstMathMode
		{
			Average=0,
			WeightedAverage
		}// InvEstMathMode
		
		/// <summary>
		/// Disabled is an alias of Off, so both names are 0, and Enum.ToString on that value may
		/// give either name.
		/// </summary>
		public enum InvCorrectionMode
		{
			Off = 0, 
			FlatRate,
			DynamicPerLane,
			Disabled = Off
		}// InvCorrectionMode
		
		/// <summary>
		/// LaneRCC and RCCheader both alias RCC at 0, while MTX is 1 and BinaryRCC is 2.
		/// </summary>
		public enum LaneFileType
		{
			RCC = 0,
			MTX,
			BinaryRCC,
			LaneRCC = RCC,
			RCCheader = RCC // the service tool's (026) name
		}// LaneFileType
		
		public enum NanoBackboneType
		{
			M13 = 0,
			DV1,
			UNI,
			None = -1
		}// NanoBackboneType
		
		public enum ArchiveFileType
		{
			ArchiveZip = 0, 
			ArchiveTar,
			Deflate = ArchiveZip
		}// ArchiveFileType
		
		/// <summary>
		/// NanoSSVReader matches headers as &lt;name&gt; for Angled and [name] for Square, and a
		/// line starting with '&lt;' or '[' ends a section; Preceeds aliases Square.
		/// </summary>
		public enum SSVBracketType
		{
			Angled = 0,
			Square,
			Preceeds = Square
		}// SSVBracketType
		
		/// <summary>
		/// Values are explicit and run from 3 down to -20 without gaps, so every name has its own
		/// number; the trailing comma after PossibleFiducial is legal C#.
		/// </summary>
		public enum StringClass
		{
			RecoveredReporter2ndDegree = 3,
			RecoveredReporter = 2,
			Valid = 1,
			Unclassified = 0,
			Invalid = -1,
			Fiducial = -2,
			BrightBlob = -3,
			SpeckleString = -4,
			UnstretchedString = -5,
			UnderStretchedString = -6,
			SpotSharingReporterN = -7,
			SpotSharingReporter1 = -8,
			SpotSharingReporter2 = -9,
			SpotSharingReporter3 = -10,
			FiducialString = -11,
			InvalidSpotCount = -12,
			InvalidRecovery = -13,
			InvalidSpacing = -14,
			QuestionableRecovery = -15,
			SingleSpot = -16,
			RemovedSpotShare = -17,
			AngledString = -18,
			InvalidClump = -19, 
			PossibleFiducial = -20,
		}// StringClass
		
		/// <summary>
		/// B, G, Y and R take 0 to 3, the same numbers as Blue, Green, Yellow and Red in
		/// ChannelColor, so a cast between the two enums keeps the channel.
		/// </summary>
		public enum ChannelCode
		{
			B=0,
			G,
			Y,
			R
		}// ChannelCode
		
		/// <summary>
		/// The upper-case names are aliases, with ORANGE and YELLOW both mapping to Yellow at 2;
		/// None at -1 lies outside the four channels.
		/// </summary>
		public enum ChannelColor
		{
			Blue=0,
			Green,
			Yellow,
			Red,
			None = -1,
			BLUE = Blue, GREEN = Green, YELLOW = Yellow, ORANGE = Yellow, RED = Red // the service tool's (026) names
		}// ChannelColor
		
		public enum CDFHeaderTags
		{
			FileVersion = 0, CartridgeID,
			Email, ArchiveFolder
		}// CDFHeaderTags
		
		public enum CDFSectionTags
		{
			Header=0, Samples, Lanes
		}// CDFSectionTags
		
		public enum CDFSamplesTags
		{
			SampleID, Owner, Comments, Date, GeneRLF
		}// CDFSamplesTags
		
		/// <summary>
		/// Putting LaneID first shifts every shared name up by one, so SampleID is 1 here but 0 in
		/// CDFSamplesTags.
		/// </summary>
		public enum CDFSamplesTags_1_1
		{
			LaneID, SampleID, Owner, Comments, Date, FovCount, GeneRLF
		}// CDFSamplesTags_1_1

		public enum CDFSamplesTags_1_3
		{
			LaneID, SampleID, Owner, Comments, Date, FovCount, GeneRLF, AssayType
		}// CDFSamplesTags_1_3
		
		public enum CDFLanesTags
		{
			SampleID=0, LaneID, FovCount
		}// CDFLanesTags

		public enum RCCHeaderTags
		{
			FileVersion = 0
		}// RCCHeaderTags
		
		public enum RCCHeaderTags_1_4
		{
			FileVersion = 0,
			SoftwareVersion
		}// RCCHeaderTags_1_4
		
		public enum RCCHeaderTags_1_5
		{
			FileVersion = 0,
			SoftwareVersion,
			SystemType
		}// RCCHeaderTags_1_5

		public enum RCCSectionTags
		{
			Header = 0, Sample_Attributes, Lane_Attributes, Code_Summary, Messages
		}// RCCSectionTags

		public enum RCCSample_AttributesTags
		{
			ID=0, Owner, Comments, Date, GeneRLF
		}// RCCSample_AttributesTags

		public enum RCCSample_AttributesTags_1_1
		{
			ID=0, Owner, Comments, Date, GeneRLF, SystemAPF
		}// RCCSample_AttributesTags_1_1

		public enum RCCSample_AttributesTags_1_2
		{
			ID=0, Owner, Comments, Date, GeneRLF, SystemAPF, AssayType
		}// RCCSample_AttributesTags_1_2

		/// <summary>
		/// QualityScore is 2 here, yet the 1_1 list drops it and the 1_2 list puts ScannerID at 2,
		/// so a value of 2 names a different tag per version.
		/// </summary>
		public enum RCCLane_AttributesTags
		{
			ID=0, FovCount, QualityScore
		}// RCCLane_AttributesTags

		public enum RCCLane_AttributesTags_1_1
		{
			ID=0, FovCount
		}// RCCLane_AttributesTags_1_1
		
		public enum RCCLane_AttributesTags_1_2
		{
			ID=0, FovCount, ScannerID
		}// RCCLane_AttributesTags_1_2

		/// <summary>
		/// FovCounted is inserted at 2, which moves ScannerID from 2 in the 1_2 list to 3 here; the
		/// later lane lists only append.
		/// </summary>
		public enum RCCLane_AttributesTags_1_3
		{
			ID=0, FovCount, FovCounted, ScannerID
		}// RCCLane_AttributesTags_1_3
		
		public enum RCCLane_AttributesTags_1_4
		{
			ID=0, FovCount, FovCounted, ScannerID, StagePosition
		}// RCCLane_AttributesTags_1_4
		
		public enum RCCLane_AttributesTags_1_5
		{
			ID=0, FovCount, FovCounted, ScannerID, StagePosition, BindingDensity
		}// RCCLane_AttributesTags_1_5

		public enum RCCLane_AttributesTags_1_6
		{
			 ID=0, FovCount, FovCounted, ScannerID, StagePosition, BindingDensity, CartridgeID
		}// RCCLane_AttributesTags_1_6
		
		public enum RCCLane_AttributesTags_1_7
		{
			 ID=0, FovCount, FovCounted, ScannerID, StagePosition, BindingDensity, CartridgeID, CartridgeBarcode
		}// RCCLane_AttributesTags_1_7

		public enum RCCCode_SummaryTags
		{
			Code=0, GeneName, QualityScore, Count
		}// RCCCode_SummaryTags
		
		public enum RCCCode_SummaryTags_1_1
		{
			Code=0, GeneName, Accession, Count
		}// RCCCode_SummaryTags_1_1

		public enum RCCCode_SummaryTags_1_3
		{
			CodeClass=0, Code, Name, Accession, Count
		}// RCCCode_SummaryTags_1_3
		
		/// <summary>
		/// Code is dropped relative to the 1_3 list, so Name moves from 2 to 1 and Count from 4 to
		/// 3.
		/// </summary>
		public enum RCCCode_SummaryTags_1_4
		{
			CodeClass=0, Name, Accession, Count
		}// RCCCode_SummaryTags_1_4

		public enum MTXSectionTags
		{
			Fov_Metrics=0, Fov_Classes, Code_Classes, Lane_Metrics
		}// MTXSectionTags
		
		public enum MTXFov_ClassesTags
		{
			ID=0, Class
		}// MTXFov_ClassesTags
		
		public enum MTXFov_MetricsTags
		{
			ID=0, Class, Registered, FiducialCount, FocusQuality,
			FiducialLocalizationPopAvg,
			FiducialNIRPctAvgDevPopAvg, FiducialNIRPctStdDevPopAvg,
			FiducialPreLocalizationPopAvg,
			X, Y, Z
		}// MTXFov_MetricsTags

		/// <summary>
		/// This list reorders MTXFov_MetricsTags completely: Class moves from 1 to 5, while
		/// FocusQuality stays at 4.
		/// </summary>
		public enum MTXFov_MetricsTags_1_1
		{
			ID=0 ,X, Y, Z, FocusQuality, Class, Reg, FidCnt, FidLocAvg, FidLocRawAvg,
			FidNirAvgDev, FidNirStdDev, RepLenAvg, RepLenStd
		}// MTXFov_MetricsTags_1_1
		
		/// <summary>
		/// RepCnt is inserted at 7, so FidCnt moves from 7 to 8 and every later name shifts by one.
		/// </summary>
		public enum MTXFov_MetricsTags_1_4
		{
			ID=0 ,X, Y, Z, FocusQuality, Class, Reg, RepCnt, FidCnt, FidLocAvg, FidLocRawAvg,
			FidNirAvgDev, FidNirStdDev, RepLenAvg, RepLenStd
		}// MTXFov_MetricsTags_1_4

		public enum MTXFov_MetricsTags_1_5
		{
			ID=0 ,X, Y, Z, FocusQuality, Class, Reg, RepCnt, FidCnt, FidLocAvg, FidLocRawAvg,
			FidNirAvgDev, FidNirStdDev, RepLenAvg, RepLenStd, TimeAcq, TimePro
		}// MTXFov_MetricsTags_1_5

		public enum MTXFov_MetricsTags_1_6
		{
			ID=0 ,X, Y, Z, FocusQuality, Class, Reg, RepCnt, FidCnt, FidLocAvg, FidLocRawAvg,
			FidNirAvgDev, FidNirStdDev, RepLenAvg, RepLenStd, TimeAcq, TimePro, FocusAction
		}// MTXFov_MetricsTags_1_6

		/// <summary>
		/// Per-channel lists start at 1 instead of 0, so no name here has the value 0.
		/// </summary>
		public enum MTXFov_PerChannelMetricsTags
		{
			BackgroundLaplacianStd = 1,
			BackgroundIntensityAvg,
			BackgroundIntensityStd,
			AIMObserved,
			PixelShiftInitialX,
			PixelShiftInitialY,
			FiducialIntensityAvg,
			FiducialIntensityStd,
			ReporterIntensityAvg,
			ReporterIntensityStd 
		}// MTXFov_PerChannelMetricsTags
		
		/// <summary>
		/// This list has the same ten entries as MTXFov_PerChannelMetricsTags, but in another
		/// order: AimObs is 1 here, while AIMObserved is 4 there.
		/// </summary>
		public enum MTXFov_PerChannelMetricsTags_1_1
		{
			AimObs = 1,
			FidIbsAvg,
			FidIbsStd,
			RepIbsAvg,
			RepIbsStd,
			BkgLapStd,
			BkgIntAvg,
			BkgIntStd,
			PxDxRaw,
			PxDyRaw
		}// MTXFov_PerChannelMetricsTags_1_1

		/// <summary>
		/// From this list on, the per-channel lists only append: SpotCnt is 11, FidEPMS is 12, and
		/// ChTForm1 to ChTForm6 take 13 to 18.
		/// </summary>
		public enum MTXFov_PerChannelMetricsTags_1_3
		{
			AimObs = 1,
			FidIbsAvg,
			FidIbsStd,
			RepIbsAvg,
			RepIbsStd,
			BkgLapStd,
			BkgIntAvg,
			BkgIntStd,
			PxDxRaw,
			PxDyRaw,
			SpotCnt
		}// MTXFov_PerChannelMetricsTags_1_3
		
		public enum MTXFov_PerChannelMetricsTags_1_4
		{
			AimObs = 1,
			FidIbsAvg,
			FidIbsStd,
			RepIbsAvg,
			RepIbsStd,
			BkgLapStd,
			BkgIntAvg,
			BkgIntStd,
			PxDxRaw,
			PxDyRaw,
			SpotCnt,
			FidEPMS
		}// MTXFov_PerChannelMetricsTags_1_4

		public enum MTXFov_PerChannelMetricsTags_2_1
		{
			AimObs = 1,
			FidIbsAvg,
			FidIbsStd,
			RepIbsAvg,
			RepIbsStd,
			BkgLapStd,
			BkgIntAvg,
			BkgIntStd,
			PxDxRaw,
			PxDyRaw,
			SpotCnt,
			FidEPMS,
			ChTForm1,
			ChTForm2,
			ChTForm3,
			ChTForm4,
			ChTForm5,
			ChTForm6
		}// MTXFov_PerChannelMetricsTags_2_1
		
		public enum MTXLane_MetricsTags_1_5
		{
			InvRateObs = 0,
			InvRateApp
		}// MTXLane_MetricsTags_1_5

		public enum MTXCode_ClassesTags
		{
			Code, GeneName, Class
		}// MTXCode_ClassesTags
		
		public enum MTXCode_ClassesTags_1_1
		{
			Code, GeneName, Accession, Count, Class
		}// MTXCode_ClassesTags_1_1
		
		public enum MTXCode_ClassesTags_1_4
		{
			CodeClass=0, Code, Name, Accession, Count, Class
		}// MTXCode_ClassesTags_1_4
		
		public enum NanoFocusAction
		{
			NoFocus=0, RoughFocus, AutoFocus,
			Missing,
			FocusStart,
			FocusEnd,
			None = NoFocus
		}// NanoFocusAction
		
		/// <summary>
		/// Each value is the character code of its symbol, so it can be cast to int and compared
		/// with the first character of a peeked line.
		/// </summary>
		public enum INICtrlVal
		{
			Semicolon = ';',
	    	AngleLeft= '<',
	    	Equals= '=',
	    	AngleRight = '>',
	    	BracketLeft = '[',
	    	BracketRight = ']'
		}// INICtrlVal
		#endregion File type codes
	}// Constants
}// TalviTo.IO
