/*
 * Controls valves on two manifolds, card and pump, by reading their state from the board, changing
 * it in a ValveStateMachine and writing it back. Every public change method follows the same
 * read-modify-write path. GetCurrentVSM reads the card bytes, then the pump bytes; the machine
 * applies the request; SetValveStates sends the card bytes, then the pump bytes, each as an
 * asynchronous command that is waited on by polling. Errors inside a write are logged and
 * rethrown, then caught by the public method, which reports them and returns INACTIVE. The board
 * interface, LastKnownState and the power flag are static and shared by all instances.
 */
using Microsoft.VisualBasic;
using TalviTo.DeviceInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;

namespace TalviTo.MicroFluidicsLib {
    public partial class BinaryValve : IBinaryValve {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BinaryValve));
        /// <summary>
        /// Updated with the bytes about to be sent, before each manifold command is issued. After a
        /// failed command it therefore holds the requested bytes, not the board's. It is not
        /// updated for a manifold whose Ignore flag is set.
        /// </summary>
        internal static ValveStateMachine LastKnownState = new ValveStateMachine();
        private static bool _powered = false;

        /// <summary>
        /// Static, so each BinaryValve constructor replaces the interface used by every instance
        /// and by EnablePower.
        /// </summary>
        private static ISystemInterface SystemInterface;
        /// <summary>
        /// When true, the write to that manifold is skipped and counted as SUCCEEDED. GetCurrentVSM
        /// still reads that manifold's status.
        /// </summary>
        public Boolean IgnorePumpManifold { get; set; }
        public Boolean IgnoreCardManifold { get; set; }

        public BinaryValve(bool simulate) {
            baseObj = new DeviceBase();
            SystemInterface = simulate ? new SystemInterfaceBoardDriver.MockSystemInterfaceCreator().Create() : new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
        }

        private void LogAndReport(Exception ex) {
            string strErr = ex.Message;
            Logger.Error(strErr);
            baseObj.DoStatusMsg(strErr);
        }

        public DeviceBase baseObj { get; private set; }


        /// <summary>
        /// Builds the result from a fresh hardware read, not from LastKnownState. If the read
        /// throws, both outputs are null and FAILED is returned.
        /// </summary>
        public DEVICE_RESULT GetStatus(out int[] activeValves, out int[] inactiveValves) {
            activeValves = null;
            inactiveValves = null;
            try {
                ValveStateMachine valveSM = GetCurrentVSM();

                List<int> actives;
                List<int> inactives;

                valveSM.GetActiveStatus(out actives, out inactives);

                // Make copies and porvide those
                activeValves = actives.ToArray();
                inactiveValves = inactives.ToArray();
            }
            catch (Exception ex) {
                LogAndReport(ex);
                activeValves = null;
                inactiveValves = null;

                return DEVICE_RESULT.FAILED;
            }
            return DEVICE_RESULT.SUCCEEDED;
        }

        private void GetCardValveStatus(ValveStateMachine valveSM) {
            byte valveSet1, valveSet2, valveSet3;
            SystemInterface.GetValveStatus(SYSTEM_MODULE.CARD_MANIFOLD, out valveSet1, out valveSet2, out valveSet3);
            valveSM.ApplyCardSets(valveSet1, valveSet2, valveSet3);
        }

        private void GetPumpValveStatus(ValveStateMachine valveSM) {
            byte valveSet1, valveSet2, valveSet3;
            // The pump manifold read returns three bytes, but only the first two are applied,
            // matching the two pump bytes that SetValveStates sends.
            SystemInterface.GetValveStatus(SYSTEM_MODULE.PUMP_MANIFOLD, out valveSet1, out valveSet2, out valveSet3);
            valveSM.ApplyPumpSets(valveSet1, valveSet2);
        }

        /// <summary>
        /// Card bytes are applied before pump bytes. An exception from either read goes up to the
        /// public caller's catch.
        /// </summary>
        private ValveStateMachine GetCurrentVSM() {
            var valveSM = new ValveStateMachine();

            GetCardValveStatus(valveSM);
            GetPumpValveStatus(valveSM);

            return valveSM;
        }

        /// <summary>
        /// Serves both Activate and Deactivate: bActive true activates the listed valves and false
        /// deactivates them. The change is applied on top of the state just read, so valves not
        /// listed keep their current hardware state.
        /// </summary>
        private DEVICE_RESULT Activate(Int32[] valves, Boolean bActive) {
            try {
                ValveStateMachine valveSM = GetCurrentVSM();

                valveSM.Activate(valves, bActive);

                return SetValveStates(valveSM);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        // makes it so that all valves are NO, connecting waste and source for all open ports
        public DEVICE_RESULT Activate(Int32[] valves) {
            return Activate(valves, true);
        }

        // makes specific valve NO (connecting waste and source)
        public DEVICE_RESULT Activate(int valve) {
            // Wraps the single valve in a one-element array so it follows the same
            // read-modify-write path as the array overload.
            var arrayHack = new Int32[] { valve };
            return Activate(arrayHack, true);
        }

        // makes it so that all valves are NC, disconnecting waste and source for all open ports
        public DEVICE_RESULT Deactivate(Int32[] valves) {
            return Activate(valves, false);
        }

        // makes specific valve NC
        public DEVICE_RESULT Deactivate(int valve) {
            var arrayHack = new Int32[] { valve };
            return Activate(arrayHack, false);
        }

        public DEVICE_RESULT Open(Int32[] valves) {
            return Open(valves, true);
        }

        /// <summary>
        /// Same read-modify-write path as Activate: bOpen true opens the listed valves and false
        /// closes them, and other valves keep their read state.
        /// </summary>
        private DEVICE_RESULT Open(Int32[] valves, Boolean bOpen) {
            try {
                ValveStateMachine valveSM = GetCurrentVSM();
                valveSM.Open(valves, bOpen);

                return SetValveStates(valveSM);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        // makes it so that all valves are NC, disconnecting waste and source for all open ports
        public DEVICE_RESULT Close(Int32[] valves) {
            return Open(valves, false);
        }
       
        /// <summary>
        /// Both lists are applied to one hardware read and sent in one write. OffList is applied
        /// after OnList, so it is the last request applied to any valve that appears in both.
        /// </summary>
        public DEVICE_RESULT TurnOnAndOff(List<int> OnList, List<int> OffList) {
            try {
                ValveStateMachine vsm = GetCurrentVSM();
                vsm.Activate(OnList, true);
                vsm.Activate(OffList, false);

                return SetValveStates(vsm);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        private DEVICE_RESULT SetValveStates(ValveStateMachine valveSM) {
            return SetValveStates(valveSM.CardSet1, valveSM.CardSet2, valveSM.CardSet3, valveSM.PumpSet1, valveSM.PumpSet2);
        }

        /// <summary>
        /// The card write goes first. Pump bytes are sent only if it succeeded, so a card failure
        /// leaves the pump manifold untouched.
        /// </summary>
        private DEVICE_RESULT SetValveStates(byte cardValveSet1, byte cardValveSet2, byte cardValveSet3, byte pumpValveSet1, byte pumpValveSet2) {
            DEVICE_RESULT ret = SetCardValveStates(cardValveSet1, cardValveSet2, cardValveSet3);
            if (ret == DEVICE_RESULT.SUCCEEDED) {
                ret = SetPumpValveStates(pumpValveSet1, pumpValveSet2);
            }
            return ret;
        }

        /// <summary>
        /// The Ignore check comes before the LastKnownState update, so a skipped manifold leaves
        /// its recorded state as it was.
        /// </summary>
        private DEVICE_RESULT SetCardValveStates(byte cardValveSet1, byte cardValveSet2, byte cardValveSet3) {
            if (this.IgnoreCardManifold) {
                return DEVICE_RESULT.SUCCEEDED;
            }

            try {
                LastKnownState.ApplyCardSets(cardValveSet1, cardValveSet2, cardValveSet3);

                var completedSuccessfully = false;
                var completedFailed = false;
                SystemInterface.ActivateCardManifoldValves((response) => {
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.TimedOut:
                        case AsyncResponse.State.Failed:
                            completedFailed = true;
                            break;
                    }
                }, cardValveSet1, cardValveSet2, cardValveSet3);

                // No timeout of its own; polling stops only when the callback reports Success,
                // TimedOut or Failed.
                while (!completedSuccessfully && !completedFailed) { Thread.Sleep(1); }

                // On timeout or failure, the board's card valve status is reset and FAILED is
                // returned without throwing. SetValveStates then skips the pump write.
                if (!completedSuccessfully) {
                    SystemInterface.ResetValveStatus(SYSTEM_MODULE.CARD_MANIFOLD);
                    Logger.Error("Failed to activate the CARD manifold valves.");
                    return DEVICE_RESULT.FAILED;
                }
            }
            catch (Exception Ex) {
                string strErr = string.Format(Ex.Message);
                Logger.Error(strErr);
                throw new Exception(strErr);
            }

            return DEVICE_RESULT.SUCCEEDED;
        }

        /// <summary>
        /// Mirrors SetCardValveStates for the two pump bytes, including the Ignore check, the
        /// LastKnownState update, the polling wait and the status reset on failure.
        /// </summary>
        private DEVICE_RESULT SetPumpValveStates(byte pumpValveSet1, byte pumpValveSet2) {
            if (this.IgnorePumpManifold) {
                return DEVICE_RESULT.SUCCEEDED;
            }

            try {
                LastKnownState.ApplyPumpSets(pumpValveSet1, pumpValveSet2);

                var completedSuccessfully = false;
                var completedFailed = false;
                SystemInterface.ActivatePumpManifoldValves((response) => {
                    switch (response.CurrentState) {
                        case AsyncResponse.State.Success:
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.TimedOut:
                        case AsyncResponse.State.Failed:
                            completedFailed = true;
                            break;
                    }
                }, pumpValveSet1, pumpValveSet2);

                while (!completedSuccessfully && !completedFailed) { Thread.Sleep(1); }

                if (!completedSuccessfully) {
                    SystemInterface.ResetValveStatus(SYSTEM_MODULE.PUMP_MANIFOLD);
                    Logger.Error("Failed to activate the PUMP manifold valves.");
                    return DEVICE_RESULT.FAILED;
                }
            }
            catch (Exception Ex) {
                string strErr = string.Format(Ex.Message);
                Logger.Error(strErr);
                throw new Exception(strErr);
            }

            return DEVICE_RESULT.SUCCEEDED;
        }

        /// <summary>
        /// The ValveStateMachine works out which valves link the two waste manifold ports from the
        /// state just read. Both manifolds are then rewritten.
        /// </summary>
        public DEVICE_RESULT Connect(WasteManifoldPort source1, WasteManifoldPort source2) {
            try {
                ValveStateMachine valveSM = GetCurrentVSM();

                valveSM.Connect(source1, source2);

                return SetValveStates(valveSM);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        /// <summary>
        /// Sets the valves so P1 leads to the named valve, starting from the current hardware
        /// state.
        /// </summary>
        public DEVICE_RESULT OpenP1To(ValveNameP1 valve) {
            try {
                ValveStateMachine valveSM = GetCurrentVSM();

                valveSM.OpenP1To(valve);

                return SetValveStates(valveSM);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        /// <summary>
        /// Same as OpenP1To, but for P2 and its own set of valve names.
        /// </summary>
        public DEVICE_RESULT OpenP2To(ValveNameP2 valve) {
            try {
                ValveStateMachine valveSM = GetCurrentVSM();

                valveSM.OpenP2To(valve);

                return SetValveStates(valveSM);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        /// <summary>
        /// Starts from a new machine instead of a hardware read, so no status read happens first.
        /// The bytes written depend only on ResetAllValves, not on the current valve state.
        /// </summary>
        public DEVICE_RESULT ResetAllValves() {
            try {
                // Start from a clean slate!
                ValveStateMachine valveSM = new ValveStateMachine();

                valveSM.ResetAllValves();

                return SetValveStates(valveSM);
            }
            catch (Exception ex) {
                LogAndReport(ex);
                return DEVICE_RESULT.INACTIVE;
            }
        }

        /// <summary>
        /// Powers the pump manifold, then the card manifold. If the pump call fails, the card call
        /// is not attempted and _powered stays unchanged. If the card call fails, the pump manifold
        /// has already been switched but _powered still keeps its old value.
        /// </summary>
        internal static void EnablePower(bool enable) {
            if (SystemInterface == null) SystemInterface = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();

            var ret = SystemInterface.EnablePower(DEVICES.MANIFOLD_PUMP, enable);
            if (ret != RESULT.SUCCEEDED) {
                throw new Exception("Failed Enabling power to the Pump Manifold");
            }
            ret = SystemInterface.EnablePower(DEVICES.MANIFOLD_CARD, enable);
            if (ret != RESULT.SUCCEEDED) {
                throw new Exception("Failed Enabling power to the Card Manifold");
            }

            // if they have both been see to success, mark this object as being powered.
            _powered = enable;
        }

        /// <summary>
        /// Reports the last value set by a fully successful EnablePower call, not a reading from
        /// the board.
        /// </summary>
        internal static bool IsPowered() {
            return _powered;
        }
    }
}
