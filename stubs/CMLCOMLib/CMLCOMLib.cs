// Stand-in for CMLCOMLib (Copley Motion Objects, COM interop): only the members TalviTo calls.
// The amplifier keeps the state the calls set and answers from it; a move lands at once on its target.
using System;

namespace CMLCOMLib
{
    public enum CML_BIT_RATES
    {
        CML_BITRATE_1_Mbit_per_sec = 1000000
    }

    public enum CML_HOME_METHOD
    {
        CML_HOME_NEG_CAPTURE,
        CML_HOME_NEG_INDEX_FAST,
        CML_HOME_POS_INDEX_FAST
    }

    public enum CML_PROFILE_TYPE
    {
        CML_PROFILE_TRAP
    }

    [Flags]
    public enum CML_AMP_FAULT
    {
        CML_AMP_FAULT_NONE = 0
    }

    [Flags]
    public enum CML_EVENT_STATUS
    {
        CML_EVENT_NONE = 0,
        CML_EVENT_COMMAND_IN_PROGRESS = 0x8000
    }

    [Flags]
    public enum CML_AMP_EVENT
    {
        CML_AMP_EVENT_HOME_OCCURRED = 0x1,
        CML_AMP_EVENT_POS_LIMIT_OCCURRED = 0x2,
        CML_AMP_EVENT_NEG_LIMIT_OCCURRED = 0x4
    }

    public class canOpenObj
    {
        public string PortName { get; set; }
        public CML_BIT_RATES BitRate { get; set; }
        public void Initialize() { }
    }

    public class ampSettingsObj
    {
        public int guardTime { get; set; }
        public bool enableOnInit { get; set; }
    }

    public class HomeSettingsObj
    {
        public CML_HOME_METHOD HomeMethod { get; set; }
        public double HomeAccel { get; set; }
        public double HomeVelFast { get; set; }
        public double HomeVelSlow { get; set; }
    }

    public class ProfileSettingsObj
    {
        public CML_PROFILE_TYPE ProfileType { get; set; }
        public double ProfileVel { get; set; }
        public double ProfileAccel { get; set; }
        public double ProfileDecel { get; set; }
        public double ProfileJerk { get; set; }
    }

    public class TrackingWindowsObj
    {
        public double PositionErrorWindow { get; set; }
        public double PositionWarnWindow { get; set; }
        public short SettlingTime { get; set; }
        public double SettlingWindow { get; set; }
        public double VelocityWarnWindow { get; set; }
        public short VelocityWarnTime { get; set; }
    }

    public class CurrentLoopSettingsObj
    {
        public short CrntLoopContCrntLim { get; set; }
        public short CrntLoopStepHoldCrnt { get; set; }
        public short CrntLoopPeakCrntLim { get; set; }
    }

    public class MotorInfoObj
    {
        public int stepsPerRev { get; set; }
    }

    public class AmpInfoObj
    {
        public double crntPeak { get; set; }
        public double crntCont { get; set; }
    }

    public class AmpObj
    {
        private CML_AMP_EVENT _events;

        public bool IsSoftwareEnabled { get; private set; }
        public bool IsHardwareEnabled { get; private set; }
        public bool IsReferenced { get; private set; }
        public double CountsPerUnit { get; } = 1.0;
        public double PositionCommand { get; private set; }
        public double PositionActual { get; private set; }
        public HomeSettingsObj HomeSettings { get; set; } = new HomeSettingsObj();
        public ProfileSettingsObj ProfileSettings { get; set; } = new ProfileSettingsObj();
        public TrackingWindowsObj TrackingWindows { get; set; } = new TrackingWindowsObj();
        public CurrentLoopSettingsObj CurrentLoopSettings { get; set; } = new CurrentLoopSettingsObj();
        public MotorInfoObj MotorInfo { get; set; } = new MotorInfoObj();
        public AmpInfoObj AmpInfo { get; set; } = new AmpInfoObj();

        public void InitializeExt(canOpenObj network, short nodeId, ampSettingsObj settings)
        {
            IsHardwareEnabled = true;
            IsSoftwareEnabled = settings.enableOnInit;
        }

        public void ReInit()
        {
            IsReferenced = false;
        }

        public void Enable()
        {
            IsSoftwareEnabled = true;
        }

        public void ClearFaults() { }
        public void Reset() { }
        public void StopGuarding() { }
        public void ClearNodeGuardEvent() { }

        public void MoveAbs(double position)
        {
            PositionCommand = position;
            PositionActual = position;
        }

        public void MoveRel(double distance)
        {
            MoveAbs(PositionCommand + distance);
        }

        public void GoHome()
        {
            PositionCommand = 0;
            PositionActual = 0;
            IsReferenced = true;
            _events |= CML_AMP_EVENT.CML_AMP_EVENT_HOME_OCCURRED;
        }

        public void HaltMove()
        {
            PositionCommand = PositionActual;
        }

        public void WaitMoveDone(int timeoutMs) { }

        public void ReadFaults(ref CML_AMP_FAULT faults)
        {
            faults = CML_AMP_FAULT.CML_AMP_FAULT_NONE;
        }

        public void ReadEventStatus(ref CML_EVENT_STATUS status)
        {
            status = CML_EVENT_STATUS.CML_EVENT_NONE;
        }

        public void ReadEventLatch(ref CML_EVENT_STATUS latch)
        {
            latch = CML_EVENT_STATUS.CML_EVENT_NONE;
        }

        public void ReadEventMask(ref CML_AMP_EVENT mask)
        {
            mask = _events;
        }
    }
}
