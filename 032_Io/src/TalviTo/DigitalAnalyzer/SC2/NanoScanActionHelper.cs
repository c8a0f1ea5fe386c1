/*
 * Fills in NanoScanActionInfo records that describe scan events. The two GetActionInfo overloads
 * build a baseline record for a cartridge or a lane, marked Complete with Normal priority and no
 * action or reason. The Apply methods then overwrite only the priority, reason and action to
 * classify a failure. Applying a second outcome to the same record replaces all three of those
 * fields.
 */
namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoScanActionHelper {

        /// <summary>
        /// A user abort of one cartridge is a Warning that skips only that cartridge, while
        /// ApplyAbortRun skips the rest of the run.
        /// </summary>
        public static void ApplyAbortCartridge(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Warning;
            aInfo.ReasonType = Constants.NanoScanReasonType.UserAbort;
            aInfo.ActionType = Constants.NanoScanActionType.CartridgeSkipped;
        }

        public static void ApplyAbortRun(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Warning;
            aInfo.ReasonType = Constants.NanoScanReasonType.UserAbort;
            aInfo.ActionType = Constants.NanoScanActionType.RunSkipped;
        }

        /// <summary>
        /// A failed automatic recovery is Critical but skips just the cartridge. NanoStatusHelper
        /// pairs AutoRestartFailure with a reboot message.
        /// </summary>
        public static void ApplyErrorRecoveryFailed(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.AutoRestartFailure;
            aInfo.ActionType = Constants.NanoScanActionType.CartridgeSkipped;
        }

        public static void ApplyLowDiskSpace(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.LowDiskSpace;
            aInfo.ActionType = Constants.NanoScanActionType.RunSkipped;
        }

        public static void ApplyNoEdge(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.NoEdge;
            aInfo.ActionType = Constants.NanoScanActionType.CartridgeSkipped;
        }

        /// <summary>
        /// This is the only helper here that produces LaneSkipped, so it fits records built by the
        /// lane overload of GetActionInfo.
        /// </summary>
        public static void ApplyNoLaneFocus(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.NoFocus;
            aInfo.ActionType = Constants.NanoScanActionType.LaneSkipped;
        }

        public static void ApplyNoLight(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.NoLight;
            aInfo.ActionType = Constants.NanoScanActionType.RunSkipped;
        }

        public static void ApplySystemNotReady(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.ScannerNotReady;
            aInfo.ActionType = Constants.NanoScanActionType.RunSkipped;
        }

        /// <summary>
        /// This shares ScannerUnknownError with ApplyUnknownLaneError, but the two differ in
        /// priority and in what is skipped, so the reason alone does not identify the outcome.
        /// </summary>
        public static void ApplyUnknownCartridgeError(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Warning;
            aInfo.ReasonType = Constants.NanoScanReasonType.ScannerUnknownError;
            aInfo.ActionType = Constants.NanoScanActionType.RunSkipped;
        }

        public static void ApplyUnknownLaneError(NanoScanActionInfo aInfo) {
            aInfo.PriorityType = Constants.NanoScanPriorityType.Critical;
            aInfo.ReasonType = Constants.NanoScanReasonType.ScannerUnknownError;
            aInfo.ActionType = Constants.NanoScanActionType.CartridgeSkipped;
        }


        internal static NanoScanActionInfo GetActionInfo(CartridgeModel model) {
            NanoScanActionInfo info = new NanoScanActionInfo();
            // A LanePosition of -1 marks a cartridge-level record. GetActionMessage prints
            // StagePosition for Cartridge events, so this value is never shown there.
            info.LanePosition = -1;
            info.SampleID = "";
            info.StagePosition = model.StagePosition;
            info.EventLevel = Constants.NanoScanEventLevel.Cartridge;
            info.EventState = Constants.NanoScanEventState.Complete;
            info.PriorityType = Constants.NanoScanPriorityType.Normal;
            info.ActionType = Constants.NanoScanActionType.None;
            info.ReasonType = Constants.NanoScanReasonType.None;
            info.Message = "";
            // Set runs after every field above, so if it writes any of them, its value wins.
            info.Set(model.m_Info);
            return info;
        }

        internal static NanoScanActionInfo GetActionInfo(LaneModel lane) {
            NanoScanActionInfo info = new NanoScanActionInfo();
            // The lane number comes from m_SampleNumber. GetActionMessage prints it as "Lane N"
            // and returns null when it is negative.
            info.LanePosition = lane.m_SampleNumber;
            info.SampleID = lane.m_SampleID;
            // The stage position comes from the lane's cartridge info, so a lane record still
            // identifies its slot.
            info.StagePosition = lane.m_CartInfo.StagePosition;
            info.EventLevel = Constants.NanoScanEventLevel.Lane;
            info.EventState = Constants.NanoScanEventState.Complete;
            info.PriorityType = Constants.NanoScanPriorityType.Normal;
            info.ActionType = Constants.NanoScanActionType.None;
            info.ReasonType = Constants.NanoScanReasonType.None;
            info.Message = "";
            info.Set(lane.m_CartInfo);
            return info;
        }



    }
}
