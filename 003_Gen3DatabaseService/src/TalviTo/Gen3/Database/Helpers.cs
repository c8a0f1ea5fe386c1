/*
 * Static support code in several groups: lookups of configuration and hardware-log entries in
 * SampleTrackingMgr.SysConfigInfo; Windows service control, reading and changing the start mode
 * through WMI's Win32_Service and starting or stopping through ServiceController; Application
 * event log writes; Allocate* factories that build data objects with nested members already
 * created; case-insensitive mapping of names to enum values; reading an attribute from a workflow
 * XAML file; and consumable barcode validation. Most methods report failure through a ref err
 * string, a None value or a status field rather than by throwing, and StartStopService builds on
 * the service helpers above it.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Management;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.Database
{
    public class Helpers
    {
        /// <summary>
        /// Matches on the enum's name through the ConfigFile.ByType predicate; err is written only
        /// when nothing matches and is left as it was on success, so clear it beforehand.
        /// </summary>
        public static ConfigFile GetConfigFileByType(ConfigurationType ct, ref string err)
        {
            ConfigFile cfg = null;

            cfg = SampleTrackingMgr.SysConfigInfo.ConfigFileList.Find(ConfigFile.ByType(ct.ToString()));
            if (cfg == null)
            {
                err = string.Format("Unable to locate configuration file for type={0}", ct);
            }

            return cfg;
        }

        /// <summary>
        /// Same lookup against HWLogFileList, keyed by the LogType name.
        /// </summary>
        public static ComponentFile GetComponentFileByLogType(LogType lt, ref string err)
        {
            ComponentFile cmp = null;

            cmp = SampleTrackingMgr.SysConfigInfo.HWLogFileList.Find(ComponentFile.ByType(lt.ToString()));
            if (cmp == null)
            {
                err = string.Format("Unable to locate component file for type={0}", lt);
            }

            return cmp;
        }
        /// <summary>
        /// Binds through the WMI object path Win32_Service.Name='name' and returns StartMode text,
        /// which WMI reports as values such as "Auto", "Manual" or "Disabled"; an unknown service
        /// makes the property read throw, giving null and the message in err.
        /// </summary>
        public static string GetServiceStartupType(string srvc, ref string err)
        {
            try
            {
                string service = "Win32_Service.Name='" + srvc + "'";
                ManagementPath path = new ManagementPath(service);
                ManagementObject managementObject = new ManagementObject(path);
                return managementObject["StartMode"].ToString();
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads the current mode first only to confirm the service exists, then calls WMI's
        /// ChangeStartMode with the ServiceStartMode name, e.g. Automatic becomes "Automatic", a
        /// value that method accepts. ChangeStartMode returns 0 on success; any other code goes
        /// into err and gives false.
        /// </summary>
        public static bool ChangeServiceStartupType(string srvc, ServiceStartMode st, ref string err)
        {
            string method = "ChangeServiceStartupType";

            if (String.IsNullOrEmpty(srvc))
            {
                err = string.Format("{0}, Invalid service name", method);
                return false;
            }

            try
            {
                string mode = GetServiceStartupType(srvc, ref err);
                if (String.IsNullOrEmpty(mode))
                {
                    return false;
                }
                string service = "Win32_Service.Name='" + srvc + "'";
                ManagementPath path = new ManagementPath(service);
                ManagementObject managementObject = new ManagementObject(path);
                object result = managementObject.InvokeMethod("ChangeStartMode", new object[] { st.ToString() });
                uint rc = Convert.ToUInt32(result);
                if (rc != 0)
                {
                    err = string.Format("{0}, ChangeStartMode returned {1}", method, rc);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Only Running counts, so a service that is starting, stopping or paused gives false; a
        /// false caused by an exception, such as an unknown name, is recognised by err being set.
        /// </summary>
        public static bool IsServiceRunning(string srvc, ref string err)
        {
            try
            {
                ServiceController svc = new ServiceController(srvc);
                if (svc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Waits up to timeoutMilliseconds (5000 gives five seconds) for Running or Stopped, and
        /// returns true without acting when the service is already in the wanted state. The start
        /// mode is set to Automatic before starting and to Disabled after stopping; those return
        /// values are ignored, so a failed mode change shows only in err while true can still be
        /// returned. An expired wait throws, which the catch turns into false.
        /// </summary>
        public static bool StartStopService(bool bStart, string srvc, int timeoutMilliseconds, ref string err)
        {
            try
            {
                ServiceControllerStatus sct;
                ServiceController svc = new ServiceController(srvc);
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                if (bStart)
                {
                    if (!IsServiceRunning(srvc, ref err))
                    {
                        //we need to enable the service before we can start it
                        ChangeServiceStartupType(srvc, ServiceStartMode.Automatic, ref err);

                        sct = ServiceControllerStatus.Running;
                        svc.Start();
                        svc.WaitForStatus(sct, timeout);
                    }
                }
                else
                {
                    if (IsServiceRunning(srvc, ref err))
                    {
                        sct = ServiceControllerStatus.Stopped;
                        svc.Stop();
                        svc.WaitForStatus(sct, timeout);

                        //we need to disable the service once it was stopped
                        ChangeServiceStartupType(srvc, ServiceStartMode.Disabled, ref err);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uses the executing assembly's title as the event source; any failure, such as an absent
        /// AssemblyTitle attribute or no right to register a new source, is swallowed so logging
        /// never throws to callers.
        /// </summary>
        public static void WriteToEventLog(String sMsg, EventLogEntryType nType)
        {
            try
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                System.Reflection.AssemblyProductAttribute apa = (System.Reflection.AssemblyProductAttribute)System.Reflection.AssemblyProductAttribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyProductAttribute));
                System.Reflection.AssemblyTitleAttribute ata = (System.Reflection.AssemblyTitleAttribute)System.Reflection.AssemblyTitleAttribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyTitleAttribute));

                EventLog eLog = new EventLog();
                eLog.Log = "Application";
                eLog.Source = ata.Title;
                eLog.WriteEntry(sMsg, nType);
            }
            catch (Exception)
            {
                /* do nothing */
            }
        }

        /// <summary>
        /// The Allocate* factories create each nested member up front, so callers can fill fields
        /// such as BarcodeInfo.Code directly.
        /// </summary>
        public static BottleMonitor AllocateBottleMonitor()
        {
            BottleMonitor bif = new BottleMonitor();
            bif.BottleTypeInfo = new BottleTypeInfo();
            bif.InstrumentInfo = Helpers.AllocateInstrument();
            bif.BarcodeInfo = Helpers.AllocateBarcode();

            return bif;
        }

        /// <summary>
        /// Starts expired, with no code, validity NotDefined and expiration at the current time,
        /// until ParseBarcode sets real values.
        /// </summary>
        public static Barcode AllocateBarcode()
        {
            Barcode bc = new Barcode();
            bc.IsExpired = true;
            bc.Code = null;
            bc.ExpirationDate = DateTime.Now;
            bc.IsValid = ValidateBarcodeType.NotDefined;

            return bc;
        }

        /// <summary>
        /// Only this factory gives its user a RoleInfo; Project, Run and Sample users are allocated
        /// without one.
        /// </summary>
        public static SystemInformation AllocateSystemInformation()
        {
            SystemInformation si = new SystemInformation();
            si.UserInfo = Helpers.AllocateUserAccount(true);

            return si;
        }

        public static Project AllocateProject()
        {
            Project proj = new Project();
            proj.UserInfo = Helpers.AllocateUserAccount(false);

            return proj;
        }

        /// <summary>
        /// Builds the whole run graph: a project with a user, four separate consumables each with
        /// its own instrument, a post-hyb protocol whose script group has the four bottle entries
        /// but no privilege, and empty status and run-type objects.
        /// </summary>
        public static Run AllocateRun()
        {
            Run run = new Run();
            run.ProjectInfo = Helpers.AllocateProject();
            run.CardInfo = Helpers.AllocateConsumable();
            run.CleaningInfo = Helpers.AllocateConsumable();
            run.ElutionInfo = Helpers.AllocateConsumable();
            run.ImmobilizationInfo = Helpers.AllocateConsumable();
            run.InstrumentInfo = Helpers.AllocateInstrument();
            run.UserInfo = Helpers.AllocateUserAccount(false);
            run.PostHybInfo = Helpers.AllocatePostHybProtocol(false);
            run.StatusInfo = new StatusType();
            run.RunType = new RunTypeInfo();

            return run;
        }

        /// <summary>
        /// Carries a full AllocateRun graph plus a code set with an assay attached.
        /// </summary>
        public static Sample AllocateSample()
        {
            Sample s = new Sample();
            s.RunInfo = Helpers.AllocateRun();
            s.CodesetConsumble = Helpers.AllocateConsumable();
            s.CodeSetInfo = Helpers.AllocateCodeset(true);
            s.UserInfo = Helpers.AllocateUserAccount(false);
            s.StatusInfo = new StatusType();
            s.ScanInfo = new ScanTypeInfo();

            return s;
        }

        public static Assay AllocateAssay()
        {
            return new Assay();
        }

        /// <summary>
        /// AssayInfo is allocated only when assay is true; the set starts active (1) either way.
        /// </summary>
        public static CodeSet AllocateCodeset(bool assay)
        {
            CodeSet cs = new CodeSet();
            if (assay)
            {
                cs.AssayInfo = Helpers.AllocateAssay();
            }
            cs.Active = 1;
            return cs;
        }

        public static UserAccount AllocateUserAccount(bool role)
        {
            UserAccount u = new UserAccount();
            if (role)
            {
                u.RoleInfo = new Role();
            }

            return u;
        }

        public static Role AllocateRole()
        {
            return new Role();
        }

        public static Alert AllocateAlert()
        {
            Alert a = new Alert();
            a.TypeInfo = new AlertType();
            return a;
        }

        public static Consumable AllocateConsumable()
        {
            Consumable c = new Consumable();
            c.TypeInfo = new ConsumableType();
            c.InstrumentInfo = Helpers.AllocateInstrument();

            return c;
        }

        /// <summary>
        /// Unlike the parameterless overload this leaves InstrumentInfo unset, and stores the class
        /// both as an enum and as its name, e.g. ConsumableClassType.Cleaning gives Type
        /// "Cleaning".
        /// </summary>
        public static Consumable AllocateConsumable(string barcode, ConsumableClassType cct)
        {
            Consumable c = new Consumable();
            c.Barcode = barcode;
            c.TypeInfo = new ConsumableType();
            c.TypeInfo.DisposableType = cct;
            c.TypeInfo.Type = cct.ToString();
            
            return c;
        }

        public static Instrument AllocateInstrument()
        {
            Instrument i = new Instrument();
            i.InstrumentTypeInfo = new InstrumentType();
            return i;
        }
        public static SampleFile AllocateSampleFile()
        {
            SampleFile sf = new SampleFile();
            sf.TypeInfo = new FileTypeInfo();
            return sf;
        }

        public static RunFile AllocateRunFile()
        {
            RunFile rf = new RunFile();
            rf.TypeInfo = new FileTypeInfo();
            return rf;
        }

        /// <summary>
        /// Both dates come from one DateTime.Now read, so they match exactly.
        /// </summary>
        public static ScriptPackage AllocateScriptPackage()
        {
            ScriptPackage pkg = new ScriptPackage();
            pkg.CreatedDate = DateTime.Now;
            pkg.UpdatedDate = pkg.CreatedDate;

            return pkg;
        }

        /// <summary>
        /// BottleMetaData is pre-filled with a 0.0 entry for each of the four bottle classes;
        /// adding one of those keys again throws, so update values through the indexer.
        /// PrivilegeInfo exists only when priv is true.
        /// </summary>
        public static ScriptGroup AllocateScriptGroup(bool priv)
        {
            ScriptGroup sg = new ScriptGroup();
            sg.BottleMetaData = new System.Collections.Generic.Dictionary<BottleClassType, float>();
            sg.BottleMetaData.Add(BottleClassType.Waste, 0.0f);
            sg.BottleMetaData.Add(BottleClassType.Cleaning, 0.0f);
            sg.BottleMetaData.Add(BottleClassType.Elution, 0.0f);
            sg.BottleMetaData.Add(BottleClassType.Immobilization, 0.0f);

            if (priv)
            {
                sg.PrivilegeInfo = new Privilege();
            }
            sg.CreatedDate = DateTime.Now;
            sg.UpdatedDate = sg.CreatedDate;

            return sg;
        }

        public static ScriptFile AllocateScriptFile()
        {
            ScriptFile sf = new ScriptFile();
            sf.CreatedDate = DateTime.Now;
            sf.UpdatedDate = sf.CreatedDate;
            sf.Active = 1;
            return sf;
        }

        public static PostHybProtocol AllocatePostHybProtocol(bool priv)
        {
            PostHybProtocol ph = new PostHybProtocol();
            ph.ProtocolScript = AllocateScriptGroup(priv);
            return ph;

        }

        /// <summary>
        /// Compares each enum name with name ignoring case, so "waste" and "WASTE" both give Waste;
        /// a null or unmatched name gives None.
        /// </summary>
        public static BottleClassType LookupBottleClassType(string name)
        {
            foreach (BottleClassType bct in Enum.GetValues(typeof(BottleClassType)))
            {
                string entry = Enum.GetName(typeof(BottleClassType), bct);
                if (String.Compare(entry, name, true) == 0)
                {
                    return bct;
                }
            }
            return BottleClassType.None;
        }

        /// <summary>
        /// Waste has no consumable counterpart and maps to None, the same result as any class not
        /// listed.
        /// </summary>
        public static ConsumableClassType LookupConsumableClassType(BottleClassType bct)
        {
            if (bct == BottleClassType.Waste)
            {
                return ConsumableClassType.None;
            }

            if (bct == BottleClassType.Cleaning)
            {
                return ConsumableClassType.Cleaning;
            }

            if (bct == BottleClassType.Elution)
            {
                return ConsumableClassType.Elution;
            }

            if (bct == BottleClassType.Immobilization)
            {
                return ConsumableClassType.Immobilization;
            }

            return ConsumableClassType.None;
        }

        /// <summary>
        /// Each of the four bottle classes maps to the node element of the same name; anything else
        /// gives NoElement.
        /// </summary>
        public static NodeElements LookupNodeElementType(BottleClassType bct)
        {
            if (bct == BottleClassType.Waste)
            {
                return NodeElements.Waste;
            }

            if (bct == BottleClassType.Cleaning)
            {
                return NodeElements.Cleaning;
            }

            if (bct == BottleClassType.Elution)
            {
                return NodeElements.Elution;
            }

            if (bct == BottleClassType.Immobilization)
            {
                return NodeElements.Immobilization;
            }

            return NodeElements.NoElement;
        }

        /// <summary>
        /// Same case-insensitive name scan as LookupBottleClassType; the Lookup* methods below
        /// follow it, each falling back to its enum's None.
        /// </summary>
        public static StatusClassType LookupStatusClassType(string name)
        {
            foreach (StatusClassType sct in Enum.GetValues(typeof(StatusClassType)))
            {
                string entry = Enum.GetName(typeof(StatusClassType), sct);
                if (String.Compare(entry, name, true) == 0)
                {
                    return sct;
                }
            }
            return StatusClassType.None;
        }

        public static RunType LookupRunType(string name)
        {
            foreach (RunType rt in Enum.GetValues(typeof(RunType)))
            {
                string entry = Enum.GetName(typeof(RunType), rt);
                if (String.Compare(entry, name, true) == 0)
                {
                    return rt;
                }
            }
            return RunType.None;
        }

        public static ConsumableClassType LookupConsumableClassType(string name)
        {
            foreach (ConsumableClassType cct in Enum.GetValues(typeof(ConsumableClassType)))
            {
                string entry = Enum.GetName(typeof(ConsumableClassType), cct);
                if (String.Compare(entry, name, true) == 0)
                {
                    return cct;
                }
            }
            return ConsumableClassType.None;
        }

        public static InstrumentClassType LookupInstrumentClassType(string name)
        {
            foreach (InstrumentClassType ict in Enum.GetValues(typeof(InstrumentClassType)))
            {
                string entry = Enum.GetName(typeof(InstrumentClassType), ict);
                if (String.Compare(entry, name, true) == 0)
                {
                    return ict;
                }
            }
            return InstrumentClassType.None;
        }

        public static RoleClassType LookupRoleClassType(string name)
        {
            foreach (RoleClassType rct in Enum.GetValues(typeof(RoleClassType)))
            {
                string entry = Enum.GetName(typeof(RoleClassType), rct);
                if (String.Compare(entry, name, true) == 0)
                {
                    return rct;
                }
            }
            return RoleClassType.None;
        }

        /// <summary>
        /// Unlike DetermineFileType this matches names only, ignoring case, so "rlf" gives RLF and
        /// a numeric string gives None.
        /// </summary>
        public static FileType LookupFileType(string type)
        {
            foreach (FileType fT in Enum.GetValues(typeof(FileType)))
            {
                string entry = Enum.GetName(typeof(FileType), fT);
                if (String.Compare(entry, type, true) == 0)
                {
                    return fT;
                }
            }
            return FileType.None;
        }

        public static ScanType LookupScanType(string type)
        {
            foreach (ScanType scT in Enum.GetValues(typeof(ScanType)))
            {
                string entry = Enum.GetName(typeof(ScanType), scT);
                if (String.Compare(entry, type, true) == 0)
                {
                    return scT;
                }
            }
            return ScanType.None;
        }

        /// <summary>
        /// Returns the attributeValue attribute of the first element named element in the
        /// activities namespace whose attributeName attribute equals attributeTag exactly; element
        /// "Variable", attributeName "Name", attributeTag "Count" and attributeValue "Default"
        /// return that variable's Default text. An empty path, absent file or no match gives "",
        /// while load errors or a matched element without the value attribute raise exceptions out
        /// of this method.
        /// </summary>
        public static string GetXamlVariable(string xamlFile, string element, string attributeName, string attributeTag, string attributeValue)
        {
            string varValue = "";

            if (String.IsNullOrEmpty(xamlFile))
            {
                return varValue;
            }

            if (!File.Exists(xamlFile))
            {
                return varValue;
            }

            var xDoc = System.Xml.Linq.XDocument.Load(xamlFile);

            System.Xml.Linq.XNamespace xmlns = "http://schemas.microsoft.com/netfx/2009/xaml/activities";
            System.Xml.Linq.XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

            foreach (var assignNode in xDoc.Root.Descendants(xmlns+element))
            {
                System.Xml.Linq.XAttribute name = assignNode.Attribute(attributeName);
                if ((name != null) && (name.Value == attributeTag))
                {
                    System.Xml.Linq.XAttribute value = assignNode.Attribute(attributeValue);
                    varValue = value.Value;
                    return varValue;
                }
            }

            return varValue;
        }

        /// <summary>
        /// Null and DateTime are never numeric, the listed numeric types and Boolean always are;
        /// anything else goes through ToString and Double.TryParse with the current culture, which
        /// accepts a sign, decimal point, exponent and group separators, so "-1.5e3" passes and
        /// "12a" fails.
        /// </summary>
        public static bool IsNumeric(object expression)
        {
            string caller = "IsNumeric";
            if ((expression == null) || (expression is System.DateTime)) return false;
            if ((expression is System.Int16) ||
                (expression is System.Int32) ||
                (expression is System.Int64) ||
                (expression is System.Single) ||
                (expression is System.Double) ||
                (expression is System.Decimal) ||
                (expression is System.Boolean))
            {
                return true;
            }

            try
            {
                double theValue = 0.0;
                string val = "";

                if (expression.GetType() == typeof(System.String))
                {
                    val = (string)expression;
                }
                else
                {
                    val = expression.ToString();
                }

                return Double.TryParse(val, out theValue);
            }
            catch (Exception ex)
            {
                SampleTrackingMgr.RecordEvent(string.Format("{0}: {1}", caller, ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Validates and splits wcfBarcode.Code in place, setting IsValid from the first check that
        /// fails: length, numeric, month and year parse, month range, then expiry. The trimmed text
        /// is written back into Code, and a null Code throws inside the try, giving the Exception
        /// status.
        /// </summary>
        public static void ParseBarcode(Barcode wcfBarcode)
        {
            string caller = "ParseBarcode";
            try
            {
                wcfBarcode.Code = wcfBarcode.Code.Trim();// remove any leading and trailing whitespace
                // Field order is product 1, version 1, lot 4, serial 3, expiry month 2, expiry
                // year 2, 13 digits in all, or 14 for a card whose version takes 2;
                // "1203456780627" splits into product 1, version "2", lot "0345", serial "678",
                // month "06" and year "27".
                int sizeProductCode = 1;
                int sizeVersion = 1;
                int sizeLot = 4;
                int sizeSerialNumber = 3;
                int sizeExpYear = 2;
                int sizeExpMonth = 2;
                int sizeExp = 0;

                if (wcfBarcode.DisposableType == ConsumableClassType.Card)
                {
                    //card barcode
                    sizeExp = 14;
                    sizeVersion = 2;
                }
                else
                {
                    //all other consumable barcodes
                    sizeExp = 13;
                    sizeVersion = 1;
                }
                // Checking the length first keeps every Substring below within the code.
                if (wcfBarcode.Code.Length != sizeExp)
                {
                    //not the correct format
                    wcfBarcode.IsValid = ValidateBarcodeType.Length;
                    return;
                }

                if (!IsNumeric(wcfBarcode.Code))
                {
                    //not numeric
                    wcfBarcode.IsValid = ValidateBarcodeType.NonNumeric;
                    return;
                }

                // Determine current date values
                DateTime now = DateTime.Now;
                int monthNow = now.Month;
                int yearNow = 0;
                // Two-digit current year, compared against the barcode's two-digit year.
                int.TryParse(now.ToString("yy"), out yearNow);

                int offset = 0;
                int theNumber = 0;
                
                string strProduct = wcfBarcode.Code.Substring(offset, sizeProductCode);
                int.TryParse(strProduct, out theNumber);
                wcfBarcode.ProductCode = theNumber; offset += sizeProductCode;

                wcfBarcode.Version = wcfBarcode.Code.Substring(offset, sizeVersion); offset += sizeVersion;
                wcfBarcode.LotNumber = wcfBarcode.Code.Substring(offset, sizeLot); offset += sizeLot;
                wcfBarcode.SerialNumber = wcfBarcode.Code.Substring(offset, sizeSerialNumber); offset += sizeSerialNumber;
                wcfBarcode.ExpirationMonth = wcfBarcode.Code.Substring(offset, sizeExpMonth); offset += sizeExpMonth;
                wcfBarcode.ExpirationYear = wcfBarcode.Code.Substring(offset, sizeExpYear);
                string strExpDate = string.Format("{0}{1}", wcfBarcode.ExpirationMonth, wcfBarcode.ExpirationYear);
                string dateNow = now.ToString("MMyy");

                int month = 0;
                if (!int.TryParse(wcfBarcode.ExpirationMonth, out month))
                {
                    //not the correct month format
                    wcfBarcode.IsValid = ValidateBarcodeType.InvalidFormat;
                    return;
                }

                int year = 0;
                if (!int.TryParse(wcfBarcode.ExpirationYear, out year))
                {
                    //not the correct year format
                    wcfBarcode.IsValid = ValidateBarcodeType.InvalidFormat;
                    return;
                }

                // Month 00 or above 12 is rejected here; like the earlier failures it leaves
                // IsExpired at whatever it already held.
                if ((month <= 0) || (month > 12))
                {
                    //card number is wrong
                    wcfBarcode.IsValid = ValidateBarcodeType.InvalidFormat;
                    return;
                }
                //create a Datetime from our year and month for the expiration date
                int yr = year + 2000;
                wcfBarcode.ExpirationDate = new DateTime(yr, month, DateTime.DaysInMonth(yr, month));

                // Expired only when the year is earlier, or the same year with an earlier month,
                // so a barcode stays valid through its whole expiry month; ExpirationDate is
                // already set either way.
                if ((year < yearNow) || ((year == yearNow) && (month < monthNow)))
                {
                    //the expiration date has passed
                    wcfBarcode.IsExpired = true;
                    wcfBarcode.IsValid = ValidateBarcodeType.Expired;
                    return;
                }

                //must be of the correct signature
                wcfBarcode.IsExpired = false;
                wcfBarcode.IsValid = ValidateBarcodeType.Valid;
            }
            catch (Exception ex)
            {
                wcfBarcode.IsValid = ValidateBarcodeType.Exception;
                SampleTrackingMgr.RecordEvent(string.Format("{0}: {1}", caller, ex.ToString()));
            }
        }
    }
}
