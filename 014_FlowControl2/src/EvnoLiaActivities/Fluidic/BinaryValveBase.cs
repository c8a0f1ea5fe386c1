/*
 * Holds the shared logic for the valve activities. Subclasses expose either a comma-separated
 * Signals string or a computed SignalCalculated argument, then call the protected Execute with a
 * mode and an on/off flag. CacheMetadata checks the literal list at design time. At run time
 * Execute parses the numbers, gets a device from BinaryValveFactory with simulation taken from
 * configuration, and issues Activate/Deactivate or Open/Close. When ValveMonitor is on and a
 * MonitorExtension exists, it logs the requested state before the device call and the device's
 * active and inactive lists after it.
 */
using System;
using TalviTo.DeviceInterfaces;
using System.Security.Principal;

using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Activities;
using System.Windows;

namespace EvnoLiaActivities.Fluidic
{
    public abstract class BinaryValveBase : EvnoLiaNativeActivity
    {
        /// <summary>
        /// Comma-separated valve numbers such as "3,5"; when non-empty they take precedence over
        /// m_SignalCalculated in ParseValveNumbers.
        /// </summary>
        protected string m_Signals;
        protected InArgument<int> m_SignalCalculated;
        private static int VALVE_NUMBER_MAX = 34;
        /// <summary>
        /// Activation maps to Activate/Deactivate and FlowState to Open/Close; the mode also picks
        /// the ON/OFF or OPEN/CLOSE monitor prefix.
        /// </summary>
        protected enum ToggleMode { Activation, FlowState };

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // One of the two sources must be set; if neither is, this single error is added and no
            // further checks run.
            if (String.IsNullOrEmpty(m_Signals) && m_SignalCalculated == null)
            {
                metadata.AddValidationError("Valve numbers are required.");
                return;
            }

            if (!String.IsNullOrEmpty(m_Signals))
            {
                try
                {
                    // Entries are checked in order and the loop stops at the first out-of-range
                    // one, so at most one range error is added; e.g. "3,40" passes 3, then reports
                    // 40 as above 34.
                    string[] vals = m_Signals.Split(',');
                    foreach (string str in vals)
                    {
                        int val = Convert.ToInt32(str);
                        if (val < 1)
                        {
                            metadata.AddValidationError("Valve numbers cannot be less than 1.");
                            break;
                        }

                        if (val > VALVE_NUMBER_MAX)
                        {
                            metadata.AddValidationError("Valve numbers cannot be greater than " + VALVE_NUMBER_MAX + ".");
                            break;
                        }
                    }
                }
                catch
                {
                    // Convert.ToInt32 throws on a non-numeric or empty entry, e.g. "3,x" or the
                    // trailing comma in "3,", which lands here.
                    metadata.AddValidationError("Valve numbers are not valid.  Please enter a comma-delimited list of valve numbers.");
                }
            }
        }

        protected void Execute(NativeActivityContext context, ToggleMode mode, bool bYes)
        {
            try
            {
                // Stored first because ParseValveNumbers and LogCurrentValveState read _Context
                // rather than a parameter.
                _Context = context;
                OutputStatus(ActivityInfo());

                bool bEnabled = IsValveMonitorEnabled();
                TalviTo.DeviceFactory.BinaryValveFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
                IBinaryValve Valve = TalviTo.DeviceFactory.BinaryValveFactory.ConfigFactory();
                Valve.baseObj.OnStatusMsg += OutputStatus;

                // Parsing happens before any device command, so a malformed list fails before a
                // valve is touched.
                int[] numbers = ParseValveNumbers();

                if (bEnabled && _Context.GetExtension<MonitorExtension>() != null)
                {
                    // The log line is the prefix plus the numbers: Activation with bYes true and
                    // numbers {3,5} gives "ON:,3,5". It is written before the device call, so it
                    // records the request even if that call fails.
                    string state = "";
                    if (mode == ToggleMode.Activation)
                        state = bYes ? "ON:," : "OFF:,";
                    else
                        state = bYes ? "OPEN:," : "CLOSE:,";
                    state += ToString(numbers);
                    _Context.GetExtension<MonitorExtension>().LogValveState(state);
                }

                if (mode == ToggleMode.Activation)
                {
                    DEVICE_RESULT result;
                    if (bYes)
                        result = Valve.Activate(numbers);
                    else
                        result = Valve.Deactivate(numbers);
                    if (result != DEVICE_RESULT.SUCCESS)
                        throw new Exception("Error during Valve activation: " + result);
                }
                else
                {
                    DEVICE_RESULT result;
                    if (bYes)
                        result = Valve.Open(numbers);
                    else
                        result = Valve.Close(numbers);
                    if (result != DEVICE_RESULT.SUCCESS)
                        throw new Exception("Error changing Valve flow-state: " + result);
                }

                // Reached only after a successful command, because failures throw above.
                if (bEnabled)
                    LogCurrentValveState(Valve);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                // The error is reported through the base activity, then rethrown so the workflow
                // still faults.
                throw;
            }
        }

        private bool IsValveMonitorEnabled()
        {
            return WorkflowConfiguration.Read(GeneralSectionBoolean.ValveMonitor);
        }

        private void LogCurrentValveState(IBinaryValve Valve)
        {
            if (_Context.GetExtension<MonitorExtension>() != null)
            {
                int[] cActive = null;
                int[] cInactive = null;
                // GetStatus fills both arrays, and each is logged as its own line, e.g.
                // "ACTIVE:,3" then "INACTIVE:,5,7".
                DEVICE_RESULT result = Valve.GetStatus(out cActive, out cInactive);
                if (result != DEVICE_RESULT.SUCCESS)
                    throw new Exception("Error during Valve check state: " + result);
                string state = "ACTIVE:,";
                state += ToString(cActive);
                _Context.GetExtension<MonitorExtension>().LogValveState(state);

                state = "INACTIVE:,";
                state += ToString(cInactive);
                _Context.GetExtension<MonitorExtension>().LogValveState(state);
            }
        }

        protected int[] ParseValveNumbers()
        {
            // With no literal list, the single computed number is used, evaluated against
            // _Context.
            if (String.IsNullOrEmpty(m_Signals))
                return new int[] { m_SignalCalculated.Get(_Context) };

            string[] values = m_Signals.Split(',');
            return values.Select<string, int>(x => Int32.Parse(x)).ToArray<int>();
        }

        protected void SetSignalsTo(nCounterHW.Shared.Types.ValveName valveByName)
        {
            // Stores the enum's underlying integer as a one-entry list; OpenValve and CloseValve
            // use this to keep m_Signals matched to ValveName.
            m_Signals = ((int)valveByName).ToString();
        }

        private static string ToString(int[] valveNumbers)
        {
            return String.Join(",", valveNumbers.Select<int, string>(x => x.ToString()).ToArray());
        }
    }
}
