/*
 * Base class for native workflow activities that provides status reporting, design-time checking
 * of DeviceIndex, a reflection-built summary of inputs, and typed access to workflow extensions.
 * Nearly every helper reads _Context, which Execute stores. A derived Execute must therefore
 * assign it, or call base.Execute, before calling OutputStatus, ActivityInfo or any
 * Get...Extension method. ActivityInfo combines GetActivityMembers, which is filtered by both
 * ShouldInfoIncludeMember overloads, with GetActivityArguments, which evaluates input arguments
 * against that context.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Activities.Tracking;
using System.Reflection;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using PelriNo;


namespace EvnoLiaActivities
{
    [Designer(typeof(ActivityComments))]
    public class EvnoLiaNativeActivity : NativeActivity
    {
        public String DeviceIndex 
        {
            get;
            set;
        }

        public string Comments
        {
            get;
            set;
        }

        /// <summary>
        /// False unless a derived constructor sets it. When true, CacheMetadata rejects an empty
        /// DeviceIndex at design time, and the index always appears in ActivityInfo.
        /// </summary>
        protected bool DeviceIndexRequired { get; set; }

        protected NativeActivityContext _Context;

        public static string LOG_SEPARATOR = "**********************************************************************";

        protected void UnhandledError(Exception ex)
        {
        }

        private CustomTrackingRecord NewStatusMsgRecord(string msg)
        {
            var record = new CustomTrackingRecord("StatusMsg");
            record.Data.Add("Status", msg);
            return record;
        }

        protected void OutputStatus(string msg)
        {
            _Context.Track(NewStatusMsgRecord(msg));
        }
        
        /// <summary>
        /// Uses the NanoTrackingService extension's TrackNow when one is registered, and otherwise
        /// falls back to ordinary tracking through OutputStatus.
        /// </summary>
        protected void OutputStatusNow(string msg)
        {
            var tracker = GetNanoTrackingService();
            if (tracker != null)
            {
                tracker.TrackNow(NewStatusMsgRecord(msg));
            }
            else
            {
                OutputStatus(msg);
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            if (string.IsNullOrEmpty(DeviceIndex) && DeviceIndexRequired)
            {
                metadata.AddValidationError("Device Index is required.");
            }
        }

        protected override void Execute(NativeActivityContext context)
        {
            _Context = context;
        }

        /// <summary>
        /// Filters by name for the PROPERTIES part of ActivityInfo. DisplayName and Id are never
        /// shown, DeviceIndex is shown when it is set or required, Comments only when it is
        /// non-empty, and every other property is shown.
        /// </summary>
        bool ShouldInfoIncludeMember(string memberName) 
        {
            switch (memberName)
            {   
                case "DisplayName":
                    return false;

                case "Id":
                    return false;

                case "DeviceIndex":
                    if (!string.IsNullOrEmpty(DeviceIndex))
                        return true;
                    return DeviceIndexRequired;

                case "Comments":
                    if (!string.IsNullOrEmpty(Comments))
                        return true;
                    return false;
            }

            return true;
        }

        bool ShouldInfoIncludeMember(Type memberType)
        {
            string memberTypeAsString = memberType.ToString();
            // A closed generic type prints as, for example,
            // System.Activities.InArgument`1[System.Int32], so the prefix test matches any type
            // argument. GetActivityArguments reports only the InArgument values among these.
            if (memberTypeAsString.StartsWith("System.Activities.InArgument") ||
                memberTypeAsString.StartsWith("System.Activities.OutArgument") ||
                memberTypeAsString.StartsWith("System.Activities.InOutArgument"))
            {
                return false;
            }

            return true;
        }

        protected string ActivityInfo()
        {   
            string members = GetActivityMembers();
            string arguments = GetActivityArguments();

            // For an activity named Read with one shown property SPF = a.spf and one InArgument
            // Count holding 3, the text is "Read invoked using inputs:", then "PROPERTIES: SPF:
            // a.spf", then "VARIABLE INPUT ARGUMENTS: Count: 3", joined by newlines. The last line
            // is dropped when the arguments text is empty.
            string delimString = this.DisplayName + " invoked using inputs:" + "\n" +
                    "PROPERTIES: " + members;

            if (!string.IsNullOrEmpty(arguments))
            {   
                delimString += "\n" + "VARIABLE INPUT ARGUMENTS: " + arguments;
            }
            
            return delimString;
        }

        string GetActivityMembers()
        {
            string info = string.Empty;
            // GetProperties returns public instance properties, inherited ones included. Entries
            // are joined with "; " and a null value prints as [NULL].
            foreach (PropertyInfo p in this.GetType().GetProperties())
            {   
                if (ShouldInfoIncludeMember(p.Name) && ShouldInfoIncludeMember(p.PropertyType))
                {   
                    if (!string.IsNullOrEmpty(info))
                    {
                        info += "; ";
                    }

                    var objInfo = (string)null;
                    var obj = p.GetValue(this); 
                    
                    if (obj != null)
                        objInfo = obj.ToString();
                    else
                        objInfo = "[NULL]";

                    
                    info += p.Name + ": " + objInfo;
                }
            }

            return info;
        }

        string GetActivityArguments()
        {
            string info = string.Empty;

            foreach (PropertyInfo p in this.GetType().GetProperties())
            {   
                if (p.PropertyType.ToString().StartsWith("System.Activities.InArgument"))
                {   
                    if (!string.IsNullOrEmpty(info))
                    {
                        info += "; ";
                    }

                    var objInfo = (string)null;
                    // An unset argument property and an argument that evaluates to null both print
                    // [NULL]. Get needs _Context to be the current execution context.
                    var arg = p.GetValue(this) as InArgument;
                    var obj = (arg != null) ? arg.Get(_Context) : null;
                   
                    if (obj != null)
                        objInfo = obj.ToString();
                    else
                        objInfo = "[NULL]";

                    
                    info += p.Name + ": " + objInfo;
                }
            }

            return info;
        }

        /// <summary>
        /// Creates a new valve on every call and routes its status messages into OutputStatus, so
        /// they are tracked through whatever _Context holds when they are raised.
        /// </summary>
        protected BinaryValve GetNativeValve()
        {
            var Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
            BinaryValve valve = new BinaryValve(Simulate);
            valve.baseObj.OnStatusMsg += OutputStatus;
            
            return valve;
        }

        /// <summary>
        /// These getters return the extension registered with the running workflow, or null when
        /// none was added.
        /// </summary>
        protected FailTestExtension GetFailTestExtension()
        {
            return _Context.GetExtension<FailTestExtension>();
        }

        protected MonitorExtension GetMonitorExtension()
        {
            return _Context.GetExtension<MonitorExtension>();
        }

        protected NanoTrackingService GetNanoTrackingService()
        {
            return _Context.GetExtension<NanoTrackingService>();
        }

        protected TalviTo.SystemLib.SystemLibrary GetSystemLibrary()
        {
            return _Context.GetExtension<TalviTo.SystemLib.SystemLibrary>();
        }

        protected TestReportExtension GetTestReportExtension()
        {
            return _Context.GetExtension<TestReportExtension>();
        }
    }
}
