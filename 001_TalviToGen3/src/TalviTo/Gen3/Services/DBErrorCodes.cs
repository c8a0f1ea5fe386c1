/*
 * Holds the string error codes for database operations, each made of the letters DB followed by
 * five digits. The codes are grouped by number. The 000 block covers connecting, logging in, and
 * the get, add, update, activate and delete calls on stored records. The 002 block covers system,
 * SSH and date information. The 003 block covers the steps of a run, from its creation to the
 * completed report.
 */
namespace TalviTo.Gen3.Services
{
	/// <summary>
	/// The class has only static fields, so callers read the codes straight from the type without
	/// making an instance.
	/// </summary>
	public class DBErrorCodes
	{
		/// <summary>
		/// These are static fields rather than constants. Each use reads the value from the field
		/// instead of having it copied into the calling code at build time.
		/// </summary>
		public static string ErrorSocket = "DB00000";
		public static string ErrorConnection = "DB00001";
		public static string ErrorCommunication = "DB00002";
		public static string ErrorInvalidHostName = "DB00003";
		public static string ErrorLogin = "DB00004";
		public static string ErrorGetInstrument = "DB00005";
		public static string ErrorGetIsIVD = "DB00007";
		public static string ErrorGetRun = "DB00008";
		public static string ErrorGetSample = "DB00009"; 
		public static string ErrorGetSamples = "DB00010";
		public static string ErrorGetScanCount = "DB00011";
		public static string ErrorGetUserAccount = "DB00012";
		public static string ErrorGetFiles = "DB00013";
		public static string ErrorGetDocument = "DB00014"; 
		public static string ErrorGetConsumable = "DB00015";
		public static string ErrorGetSampleHistory = "DB00016";
		public static string ErrorGetPrivileges = "DB00017";
		public static string ErrorGetRoles = "DB00018";
		public static string ErrorAddUser = "DB00019";
		public static string ErrorUpdateUser = "DB00020";
		public static string ErrorGetAssay = "DB00021";
		public static string ErrorGetCodeset = "DB00022";
		public static string ErrorGetConsumableType = "DB00023";
		public static string ErrorGetFileType = "DB00024";
		public static string ErrorAddCodeset = "DB00025";
		public static string ErrorActivateCodeset = "DB00026";
		public static string ErrorActivateRun = "DB00027";
		public static string ErrorAddInstrument = "DB00028";
		public static string ErrorAddConsumable = "DB00029";
		public static string ErrorDeleteUser = "DB00030";
		public static string ErrorDeleteRun = "DB00031";
		public static string ErrorDeleteCodeSet = "DB00032";
		public static string ErrorDeleteObject = "DB00033";
		public static string ErrorGetStatusType = "DB00034";
		public static string ErrorGetScanType = "DB00035";
		public static string ErrorGetBottleType = "DB00036";
		public static string ErrorAddBottleMonitor = "DB00037";
		public static string ErrorGetAlerts = "DB00040";
		public static string ErrorGetAlertTypes = "DB00041";
		public static string ErrorGetUserAlerts = "DB00042";
		public static string ErrorGetProject = "DB00043";
		public static string ErrorAddProject = "DB00044";
		public static string ErrorUpdateProject = "DB00045";
		public static string ErrorGetScript  = "DB00046";
		public static string ErrorUploadScriptPackage = "DB00047";
		public static string ErrorGetNextRunName = "DB00048";
		public static string ErrorUpdateCodeSetAssay = "DB00049";

		/// <summary>
		/// The codes from DB00200 cover reading system, SSH and date information rather than stored
		/// records.
		/// </summary>
		public static string ErrorGetSysInfo = "DB00200";
		public static string ErrorGetSshInfo = "DB00201";
		public static string ErrorGetDateInfo = "DB00202";
		/// <summary>
		/// The codes from DB00300 follow a run through its listed steps: creation, post-hyb, scan,
		/// analysis and report, then run, sample and run file updates.
		/// </summary>
		public static string ErrorRunCreate = "DB00300";
		public static string ErrorPostHybStart = "DB00301"; 
		public static string ErrorPostHybComplete = "DB00302"; 
		public static string ErrorScanStart = "DB00303"; 
		public static string ErrorScanComplete = "DB00304"; 
		public static string ErrorAnalyzeComplete = "DB00305"; 
		public static string ErrorReportUpdate = "DB00306"; 
		public static string ErrorReportComplete = "DB00307"; 
		public static string ErrorRunUpdate = "DB00308"; 
		public static string ErrorSampleUpdate = "DB00309"; 
		public static string ErrorRunFile = "DB00310"; 

		/// <summary>
		/// The two service-run codes continue the DB003 numbering after ErrorRunFile and stay apart
		/// from the codes for ordinary runs.
		/// </summary>
		public static string ErrorServiceRunCreate = "DB00311";
		public static string ErrorServiceRunUpdate = "DB00312";
	}
}
