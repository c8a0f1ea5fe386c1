/*
 * Turns NanoScanActionInfo records into text. ClientMessageLookup picks a customer-facing string
 * from the reason, and for some reasons also from the action, falling back to the general contact
 * message for any reason it does not list. GetActionMessage instead builds a status sentence that
 * names the lane or slot, the enum names of the reason and action, and the priority. The message
 * strings are public static fields that are not readonly, so they can be reassigned at run time.
 */
namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoStatusHelper {

        public static string GetMessage(NanoScanActionInfo info) {
            return ClientMessageLookup(info.ActionType, info.ReasonType);
        }

        /// <summary>
        /// Each listed reason replaces the default, and AutoRestartFailure and NoEdge append a
        /// second message after a space. For example, NoFocus with LaneSkipped gives ClientMsg09
        /// and with CartridgeSkipped gives ClientMsg10. ScannerUnknownError is not listed, so it
        /// gets ClientMsg02.
        /// </summary>
        public static string ClientMessageLookup(Constants.NanoScanActionType nActionType, Constants.NanoScanReasonType nReasonType) {
            string sMessage = ClientMsg02;
            if (nReasonType == Constants.NanoScanReasonType.AutoRestartFailure) {
                sMessage = ClientMsg06;
                sMessage += string.Format(" {0}", ClientMsg03);
            } else if (nReasonType == Constants.NanoScanReasonType.OutOfBounds) {
                if (nActionType == Constants.NanoScanActionType.CartridgeSkipped)
                    sMessage = ClientMsg10;
                else
                    sMessage = ClientMsg09;
            } else if (nReasonType == Constants.NanoScanReasonType.NoFocus) {
                if (nActionType == Constants.NanoScanActionType.CartridgeSkipped)
                    sMessage = ClientMsg10;
                else
                    sMessage = ClientMsg09;
            } else if (nReasonType == Constants.NanoScanReasonType.NoEdge) {
                sMessage = ClientMsg10;
                sMessage += string.Format(" {0}", ClientMsg11);
            } else if (nReasonType == Constants.NanoScanReasonType.NoLight) {
                sMessage = ClientMsg05;
            } else if (nReasonType == Constants.NanoScanReasonType.UserAbort) {
                // Any action other than CartridgeSkipped, RunSkipped included, gets the run-abort
                // message.
                if (nActionType == Constants.NanoScanActionType.CartridgeSkipped)
                    sMessage = ClientMsg12;
                else if (nActionType == Constants.NanoScanActionType.RunSkipped)
                    sMessage = ClientMsg13;
                else
                    sMessage = ClientMsg13;
            }
            return sMessage;
        }

        /// <summary>
        /// Returns null when the level is neither Lane nor Cartridge, when the position is
        /// negative, or when the state is neither Started nor Complete, so callers must handle
        /// null. Lane records use LanePosition and cartridge records use StagePosition. For
        /// example, a cartridge record at stage 2 after ApplyNoEdge gives "Slot 2 failed because
        /// NoEdge resulting in CartridgeSkipped. Critical priority level."
        /// </summary>
        public static string GetActionMessage(NanoScanActionInfo aInfo) {
            string sLevel = "";
            int iPosition = -1;
            if (aInfo.EventLevel == Constants.NanoScanEventLevel.Lane) {
                sLevel = "Lane";
                iPosition = aInfo.LanePosition;
            } else if (aInfo.EventLevel == Constants.NanoScanEventLevel.Cartridge) {
                sLevel = "Slot";
                iPosition = aInfo.StagePosition;
            }
            if (iPosition >= 0) {
                if (aInfo.EventState == Constants.NanoScanEventState.Started) {
                    return string.Format("{0} {1} started.", sLevel, iPosition);
                } else if (aInfo.EventState == Constants.NanoScanEventState.Complete) {
                    if (aInfo.ActionType == Constants.NanoScanActionType.None)
                        return string.Format("{0} {1} complete.", sLevel, iPosition);
                    else {
                        // Enum values are formatted by their member names, so renaming an enum
                        // member changes this text.
                        return string.Format("{0} {1} failed because {2} resulting in {3}. {4} priority level.",
                            sLevel,
                            iPosition,
                            aInfo.ReasonType,
                            aInfo.ActionType,
                            aInfo.PriorityType);
                    }
                }
            }
            return null;
        }
        #region Client Error Message Definitions
        //  The message types are errors that are known to TalviTo, but may not be known to the customer.

        // 0
        // General Supplements
        public static string ClientMsg00 = "If this fails to resolve your issue, contact Talvito at 1-555-010-0199.";
        // 1
        public static string ClientMsg01 = "If this fails to resolve your issue, contact Talvito at 1-555-010-0199 and reference error number";
        // 2
        public static string ClientMsg02 = "Please contact TalviTo at 1-555-010-0199 should you need further assistance.";
        // 3
        public static string ClientMsg03 = "Please reboot the system and rescan.";
        // 4
        public static string ClientMsg04 = "Please re-insert your cartridge and restart your scan.";

        // 5
        // Light engine failed to turn on
        public static string ClientMsg05 = "Potential light engine failure. Please reboot the system and rescan.";

        // 6
        // Failed to auto recover
        public static string ClientMsg06 = "Failed all attempts to automatically recover from an error. All scan operations will be disabled.";

        // 7
        // Sample level error
        public static string ClientMsg07 = "Scanner failed to properly scan this sample.";

        // 8
        // Cartridge level error
        public static string ClientMsg08 = "Scanner failed to properly scan this cartridge.";

        // 9
        // Sample level supplements to errors
        // Out Of Bounds, No Focus
        public static string ClientMsg09 = "Scanner failed to properly scan this sample.\u00A0Re-insert cartridge and rescan.";

        // 10
        // Cartridge level supplements to errors
        // Out Of Bounds, No Focus, No Edge
        public static string ClientMsg10 = "Scanner failed to properly scan this cartridge. Re-insert cartridge and rescan.";

        // 11
        // No Edge
        public static string ClientMsg11 = "Cartridge may not be present. If you forgot to insert the cartridge, please insert it and rescan.";

        // 12
        public static string ClientMsg12 = "User aborted the scan. Current cartridge will not be scanned.";
        // 13
        public static string ClientMsg13 = "User aborted the run. Remaining cartridges will not be scanned.";
        #endregion
    }
}
