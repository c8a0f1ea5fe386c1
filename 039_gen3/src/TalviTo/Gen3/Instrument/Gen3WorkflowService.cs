/*
 * Static helpers for the instrument workflow: they translate between the status, result and
 * user-action enumerations of different subsystems, build event records for callbacks, decide
 * which run statuses allow post-hyb or scanning, format elapsed times, send run notification
 * emails and read the host's IIS and SQL Server versions. None of the methods keeps state between
 * calls. Methods with a ref err parameter write a message into it on failure and return null,
 * false or "Not Defined" instead of a result. The mapping methods return a neutral value such as
 * None, No, unknown or Invalid for any input they do not list.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;
using System.Net.Mail;
using System.ServiceProcess;

// using TalviTo.Gen3.WorkflowService.GenAppScript; (nothing declares it)

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.WC;
using TalviTo.Gen3.CC;
// using TalviTo.Gen3.IC; (nothing declares it)
// using TalviTo.IO.DB; (nothing declares it)
using TalviTo.Gen3.FC;
// using TalviTo.Gen3.SampleTracking; (nothing declares it)

using TalviTo.Gen3.Services.SampleTrackingMgr;
// using TalviTo.Gen3.WorkflowService; (nothing declares it)
using System.Data.SqlClient;
using TalviTo.IO.ConfigNDA;
using EvnoLiaActivities;


namespace TalviTo.Gen3.Instrument
{
    public class Helpers
    {
        /// <summary>
        /// Returns the first script whose type matches pt's name. If none matches it returns null
        /// and writes a message into err; on success err is left as the caller passed it.
        /// </summary>
        public static SystemResetScript GetSystemResetScriptByType(List<SystemResetScript> scriptList, SystemResetScript.ProcessType pt, ref string err)
        {
            SystemResetScript sr = null;

            sr = scriptList.Find(SystemResetScript.ByType(pt.ToString()));

            if (sr == null)
            {
                err = string.Format("Unable to locate system reset script for type={0}", pt);
            }

            return sr;
        }

        /// <summary>
        /// Only five run statuses have an email type. For example, RunRegistered maps to
        /// ReregistryRun, and every other status, including Ready or ScanPending, yields unknown.
        /// </summary>
        public static EmailStatusType GetEmailStatusTypeByRunStatus(TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType sct)
        {
            //Map "SampleTrackingMgr.StatusClassType" -> "EmailStatusType"
            EmailStatusType emailStatusType = EmailStatusType.unknown;

            if (sct == StatusClassType.ScanComplete)
            {
                emailStatusType = EmailStatusType.CardScanned;
            }
            else if (sct == StatusClassType.ScanError)
            {
                emailStatusType = EmailStatusType.ErrorScan;
            }
            else if (sct == StatusClassType.RunRegistered)
            {
                emailStatusType = EmailStatusType.ReregistryRun;
            }
            else if (sct == StatusClassType.PostHybComplete)
            {
                emailStatusType = EmailStatusType.CardPostHyb;
            }
            else if (sct == StatusClassType.PostHybError)
            {
                emailStatusType = EmailStatusType.ErrorPostHyb;
            }
            else
            {
                emailStatusType = EmailStatusType.unknown;
            }

            return emailStatusType;
        }

        /// <summary>
        /// Sends up to two notifications for the run: the progress PDF with the report flag false,
        /// then the report PDF with the flag true. Each is skipped when its file name is null or
        /// empty, so a run with neither sends nothing and still returns true. The first failed send
        /// copies the manager's error into err and returns false, so the report is never sent after
        /// a failed progress notification.
        /// </summary>
        public static bool SendEmailForRun(DatabaseProvider db, Database.Run wcfRun, ref string err)
        {
            bool bSuccess = false;

            // The run's raw status value is cast to the sample-tracking status enumeration before
            // it is mapped to an email type.
            EmailStatusType emailStatusType = GetEmailStatusTypeByRunStatus((TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)wcfRun.Status);
            EmailManager mgr = new EmailManager(db);

            // Send Notification for Progress.
            string filenameProgressReportPDF = wcfRun.NotificationProgress;
            if (!string.IsNullOrEmpty(filenameProgressReportPDF))
            {
                bSuccess = mgr.SendNotification(emailStatusType, wcfRun, filenameProgressReportPDF, false);

                if (!bSuccess)
                {
                    err = mgr.Error;
                    return false;
                }
            }

            // Send Notification for Report.
            string filenameReportPDF = wcfRun.NotificationReport;
            if (!string.IsNullOrEmpty(filenameReportPDF))
            {
                bSuccess = mgr.SendNotification(emailStatusType, wcfRun, filenameReportPDF, true);

                if (!bSuccess)
                {
                    err = mgr.Error;
                    return false;
                }
            }


            return true;
        }

        public static bool SendEmailForSample()
        {
            return true;
        }

        /// <summary>
        /// Elution, Immobilization and Cleaning are the only bottle types that map; any other value
        /// becomes Invalid.
        /// </summary>
        public static nCounterHW.Shared.Types.BOTTLE_TYPE MapBottleType(BottleType bt)
        {
            if (bt == BottleType.Elution) return nCounterHW.Shared.Types.BOTTLE_TYPE.ELUTION;
            if (bt == BottleType.Immobilization) return nCounterHW.Shared.Types.BOTTLE_TYPE.Immobilize;
            if (bt == BottleType.Cleaning) return nCounterHW.Shared.Types.BOTTLE_TYPE.Cleaning;

            return nCounterHW.Shared.Types.BOTTLE_TYPE.Invalid;
        }

        public static StateType MapStateCodeTypeToStateType(ISTATE_CODE sc)
        {
            // Only YES and FAIL have their own state; every other code, including unlisted ones,
            // is treated as No.
            if (sc == TalviTo.Gen3.CC.ISTATE_CODE.YES)
                return StateType.Yes;

            if (sc == TalviTo.Gen3.CC.ISTATE_CODE.FAIL)
                return StateType.Fail;

            return StateType.No;
        }

        public static ResultType MapMessageTypeToResultType(TalviTo.Gen3.Core.MessageType mt)
        {
            // Several message types collapse into one result. For example, Warning, Critical and
            // Fail all report as Error, Event reports as Message, and Cancel and Cancelled both
            // report as Cancel.
            switch (mt)
            {
                case MessageType.None:
                    return ResultType.None;

                case MessageType.Message:
                case MessageType.Event:
                    return ResultType.Message;

                case MessageType.Success:
                    return ResultType.Success;

                case MessageType.Error:
                case MessageType.Critical:
                case MessageType.Fail:
                case MessageType.Warning:
                    return ResultType.Error;

                case MessageType.Cancel:
                case MessageType.Cancelled:
                    return ResultType.Cancel;

                case MessageType.Exception:
                    return ResultType.Exception;

                case MessageType.Pause:
                    return ResultType.Pause;

                case MessageType.Resume:
                    return ResultType.Resume;

                case MessageType.Status:
                    return ResultType.Status;

                default:
                    return ResultType.None;
            }
        }

        public static UserActionType MapUserActionType(FailTestExtension FailTest)
        {
            // A null fail-test means no user action is required.
            if (FailTest == null)
                return UserActionType.None;

            if (FailTest.UserAction == FailTestExtension.USER_ACTION_REQUIRED.INSERT_CARD)
                return UserActionType.InsertCard;

            if (FailTest.UserAction == FailTestExtension.USER_ACTION_REQUIRED.REMOVE_STICKER)
                return UserActionType.RemoveSticker;

            if (FailTest.UserAction == FailTestExtension.USER_ACTION_REQUIRED.OTHER)
                return UserActionType.Other;

            if (FailTest.UserAction == FailTestExtension.USER_ACTION_REQUIRED.ADD_STICKER)
                return UserActionType.AddSticker;

            if (FailTest.UserAction == FailTestExtension.USER_ACTION_REQUIRED.STICKER_CHECK_LIMIT_REACHED)
                return UserActionType.StickerCheckLimitReached;

            return UserActionType.None;
        }

        public static UserActionType MapUserActionType(IRESULT_CODE rc)
        {
            // OK and any code not listed here give None, while the generic FAIL code asks for an
            // Other action.
            if (rc == IRESULT_CODE.OK)
            {
                return UserActionType.None;
            }
            else if (rc == IRESULT_CODE.JamSensorOnOpenError)
            {
                return UserActionType.Error_JamSensor_OnOpen;
            }
            else if (rc == IRESULT_CODE.JamSensorOnCloseError)
            {
                return UserActionType.Error_JamSensor_OnClose;
            }
            else if (rc == IRESULT_CODE.DrawerCloseError)
            {
                return UserActionType.Error_Drawer_OnClose;
            }
            else if (rc == IRESULT_CODE.DrawerOpenError)
            {
                return UserActionType.Error_Drawer_OnOpen;
            }
            else if (rc == IRESULT_CODE.BarcodeNotRead)
            {
                return UserActionType.BarcodeNotRead;
            }
            else if (rc == IRESULT_CODE.BarcodeReadError)
            {
                return UserActionType.Error_BarcodeRead;
            }
            else if (rc == IRESULT_CODE.CardNotDetected)
            {
                return UserActionType.CardNotDetected;
            }
            else if (rc == IRESULT_CODE.FAIL)
            {
                return UserActionType.Other;
            }

            return UserActionType.None;
        }
        
      /// <summary>
      /// Maps each critical startup mode to the matching hardware error action; every other mode
      /// gives None.
      /// </summary>
      public static UserActionType MapUserActionType(StateKey.HardwareStartupMode startupMode)
      {
        if (startupMode == StateKey.HardwareStartupMode.CriticalJamDuringCloseDrawer)
        {
          return UserActionType.Error_JamSensor_OnClose;
        }
        else if (startupMode == StateKey.HardwareStartupMode.CriticalJamDuringOpenDrawer)
        {
          return UserActionType.Error_JamSensor_OnOpen;
        }
        else if (startupMode == StateKey.HardwareStartupMode.CriticalHardware)
        {
          return UserActionType.Error_Hardware;
        }
        else if (startupMode == StateKey.HardwareStartupMode.CriticalPump)
        {
          return UserActionType.Error_Pump;
        }
        else if (startupMode == StateKey.HardwareStartupMode.CriticalClamp)
        {
          return UserActionType.Error_Clamp;
        }

        return UserActionType.None;
      }

      /// <summary>
      /// UserAction is not set here, so it keeps the default value of EventDataType.
      /// </summary>
      public static EventDataType SetCallbackData(string run, string msg, ResultType rt, ProcessType pt)
        {
            EventDataType cbData = new EventDataType
            {
                RunName = run,
                EventMessage = msg,
                EventResult = rt,
                CurrentProcess = pt
            };

            return cbData;
        }

        public static EventDataType SetCallbackData(string run, string msg, ResultType rt, ProcessType pt, IRESULT_CODE rc)
        {
            EventDataType cbData = new EventDataType
            {
                RunName = run,
                EventMessage = msg,
                EventResult = rt,
                UserAction = MapUserActionType(rc),
                CurrentProcess = pt
            };

            return cbData;
        }

        /// <summary>
        /// No run name is set. The result is derived from the code alone: OK gives Success and any
        /// other code gives Error. For example, CardNotDetected produces an Error event with the
        /// CardNotDetected user action.
        /// </summary>
        public static EventDataType SetCallbackData(string msg, ProcessType pt, IRESULT_CODE rc)
        {
            EventDataType cbData = new EventDataType
            {
                EventMessage = msg,
                EventResult = rc == TalviTo.Gen3.CC.IRESULT_CODE.OK ? ResultType.Success : ResultType.Error,
                UserAction = MapUserActionType(rc),
                CurrentProcess = pt
            };

            return cbData;
        }

        /// <summary>
        /// fs is dereferenced directly, so it must not be null. Its FailTest, which may be null,
        /// decides the user action.
        /// </summary>
        public static EventDataType SetCallbackData(FluidicsState fs, ProcessType pt)
        {
            EventDataType cbData = new EventDataType
            {
                RunName = fs.Run,
                EventMessage = fs.Message,
                Highlight = fs.Highlight,
                EventResult = Helpers.MapMessageTypeToResultType(fs.Type),
                UserAction = Helpers.MapUserActionType(fs.FailTest),
                CurrentProcess = pt
            };

            return cbData;
        }

        /// <summary>
        /// Only a run that is registered and not yet processed can go to post-hyb.
        /// </summary>
        public static bool ReadyForPostHyb(StatusClassType sct)
        {
            if (sct == StatusClassType.RunRegistered)
            {
                return true;
            }
            return false;
        }

        public static bool ReadyForScan(StatusClassType sct)
        {
            // A run can be scanned when it is ready, pending a scan, or back from an aborted scan.
            // Post-hyb also qualifies whether it finished or failed. PostHybComplete, PostHybError
            // and ScanAbort also count as complete in IsRunComplete.
            if (sct == StatusClassType.Ready ||
                sct == StatusClassType.PostHybComplete ||
                sct == StatusClassType.PostHybError ||
                sct == StatusClassType.ScanPending ||
                sct == StatusClassType.ScanAbort
                )
            {
                return true;
            }

            return false;
        }

        public static bool IsRunComplete(StatusClassType sct)
        {
            if (sct == StatusClassType.PostHybError ||
                sct == StatusClassType.PostHybComplete ||
                sct == StatusClassType.ScanComplete ||
                sct == StatusClassType.ScanError ||
                sct == StatusClassType.Archived ||
                sct == StatusClassType.Deleted ||
                sct == StatusClassType.QC ||
                sct == StatusClassType.ScanAbort
                )
            {
                return true;
            }

            return false;
        }

        public static int GetTotalElapsedHours(TimeSpan elapsedTime)
        {
            // Days are folded into hours, so a span of 1 day 2 hours gives 26. A negative span is
            // clamped to 0.
            int elapsedHours = (elapsedTime.Days * 24) + elapsedTime.Hours;

            if (elapsedHours < 0)
            {
                elapsedHours = 0;
            }

            return elapsedHours;
        }

        public static string GetTotalElapsedTime(TimeSpan elapsedTime)
        {
            string elapsedTimeString = "";

            int totalElapsedHours = GetTotalElapsedHours(elapsedTime);

            // Each field is padded to at least two digits, so 1 day 2 h 5 min 9 s formats as
            // "26:05:09", and 100 hours shows as "100:...".
            elapsedTimeString = string.Format("{0:00}:{1:00}:{2:00}",
                totalElapsedHours , elapsedTime.Minutes, elapsedTime.Seconds);

            return elapsedTimeString;
        }

        public static Version GetIISVersion(ref string err)
        {
            try
            {
                // The key is opened read-only. A missing key, or a key without both MajorVersion
                // and MinorVersion values, gives version 0.0 rather than null.
                using (Microsoft.Win32.RegistryKey versionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp",
                    false))
                {
                    if (versionKey != null)
                    {
                        // A value stored in the registry as something other than an integer fails
                        // this cast, and the catch below then returns null with the exception text
                        // in err.
                        int majorVersion = (int)versionKey.GetValue("MajorVersion", -1);
                        int minorVersion = (int)versionKey.GetValue("MinorVersion", -1);

                        if (majorVersion != -1 && minorVersion != -1)
                        {
                            return new Version(majorVersion, minorVersion);
                        }
                    }

                    return new Version(0, 0);
                }
            } catch(Exception ex)
            {
                err = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Copies the configured values into a builder: Database becomes InitialCatalog and
        /// DataSource stays DataSource. User, password and timeout are set whatever the
        /// integrated-security flag is.
        /// </summary>
        public static string GetConnectionString(SystemDatabase dbConfig)
        {
            string sql_server_name = dbConfig.Database;
            string sql_server_instance = dbConfig.DataSource;
            string sql_user_name = dbConfig.User;
            string sql_user_password = dbConfig.Password;
            int sql_connection_timeout = dbConfig.ConnectionTimeout;
            bool bIntegratedSecurity = dbConfig.IntegratedSecurity;

            // Prepare connection string
            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
            connectionString.IntegratedSecurity = bIntegratedSecurity;
            connectionString.DataSource = sql_server_instance;
            connectionString.InitialCatalog = sql_server_name;
            connectionString.UserID = sql_user_name;
            connectionString.Password = sql_user_password;
            connectionString.ConnectTimeout = sql_connection_timeout;

            return connectionString.ConnectionString;
        }

        /// <summary>
        /// Runs two scalar queries on one connection, for the product version and the edition, then
        /// reads the major version from the connection's ServerVersion. The result combines all
        /// three, for example "SQL Server 2012 Express - 11.0.x".
        /// </summary>
        public static string GetSQLServerVersion(string connStr, ref string err)
        {
            string sqlServerVersion = "Not Defined";
            string sqlVersion = "Not Defined";
            string sqlVersionDetails = "Not Defined";
            object result = null;
            string queryText = null;

            SqlConnection myConnection = null;
            SqlCommand myCommand = null;

            try
            {
                //Open the connection and run the queries.
                myConnection = new SqlConnection(connStr);
                myConnection.Open();
                myCommand = myConnection.CreateCommand();
                queryText = "SELECT SERVERPROPERTY('ProductVersion')";
                myCommand.CommandText = queryText;

                result = myCommand.ExecuteScalar();
                if (result == null)
                {
                    err = "Failed to query SQL Server edition.";
                    return "Not Defined";
                }

                // Convert the row back into its native format.
                sqlVersion = (string)result;

                queryText = "SELECT SERVERPROPERTY('Edition')";
                myCommand.CommandText = queryText;

                result = myCommand.ExecuteScalar();
                if (result == null)
                {
                    err = "Failed to query SQL Server edition.";
                    return "Not Defined";
                }

                // Convert the row back into its native format.
                sqlVersionDetails = (string)result;

                // Only the first word of the edition is kept, so "Express Edition" becomes
                // "Express".
                string[] parts = sqlVersionDetails.Split(new string[] { " " }, StringSplitOptions.None);

                if (parts.Length >= 1)
                {
                    sqlVersionDetails = parts[0];
                }

                string serverVersion = myConnection.ServerVersion;

                string[] serverVersionParts = serverVersion.Split(new string[] { "." }, StringSplitOptions.None);

                // The text before the first dot is the major number, so "11.00.2100" gives 11.
                // Majors not listed below are shown by number, for example "SQL Server 13".
                int major_version = int.Parse(serverVersionParts[0]);

                switch (major_version)
                {
                    case 8:
                        sqlServerVersion = "SQL Server 2000";
                        break;
                    case 9:
                        sqlServerVersion = "SQL Server 2005";
                        break;
                    case 10:
                        sqlServerVersion = "SQL Server 2008";
                        break;
                    case 11:
                        sqlServerVersion = "SQL Server 2012";
                        break;
                    case 12:
                        sqlServerVersion = "SQL Server 2014";
                        break;
                    default:
                        sqlServerVersion = string.Format("SQL Server {0}", major_version.ToString());
                        break;
                }

                return string.Format("{0} {1} - {2}", sqlServerVersion, sqlVersionDetails, sqlVersion);
            }
            catch (Exception ex)
            {
                err = ex.ToString();
                return "Not Defined";
            }
            finally
            {
                // Runs on every path, including the early returns and the exception path, so the
                // connection is always closed once it has been created.
                if (myConnection != null) myConnection.Close();
            }
        }
    }
}
