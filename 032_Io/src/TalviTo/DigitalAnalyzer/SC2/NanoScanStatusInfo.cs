/*
 * Carries one scan status update: event type, active device index, message, action details, and
 * time-left values for the run and the current device. The completion strings are read from those
 * time-left values. Clone copies the fields into a new instance and duplicates the action info
 * through its own Clone.
 */
using System;

namespace TalviTo.DigitalAnalyzer.SC2
{

  ////////////////////////////////////////////////////////////////////////////////
  // NanoScanStatusInfo
  ////////////////////////////////////////////////////////////////////////////////
  public class NanoScanStatusInfo : System.ICloneable
  {
    private Constants.NanoScanStatusType m_EventType;
    private int m_ActiveDeviceIndex;
    private NanoScanTimeLeft m_TimeLeftRun;
    private NanoScanTimeLeft m_TimeLeftDevice;
    private String m_Message;
    private NanoScanActionInfo m_ActionInfo;


    #region Constructors

    public NanoScanStatusInfo()
    {
      InitializeDefaults();
    }

    public NanoScanStatusInfo(int deviceIndex, String message)
    {
      InitializeDefaults();

      m_ActiveDeviceIndex = deviceIndex;
      m_Message = message;
    }

    private NanoScanStatusInfo(NanoScanStatusInfo info) 
    {
      m_Message = info.m_Message;
      m_EventType = info.m_EventType;
      m_ActiveDeviceIndex = info.m_ActiveDeviceIndex;
      m_TimeLeftRun = info.m_TimeLeftRun;
      m_TimeLeftDevice = info.m_TimeLeftDevice;
      // Only the action info is copied through Clone; the other fields are assigned directly. This
      // throws if ActionInfo was set to null.
      m_ActionInfo = (NanoScanActionInfo)info.m_ActionInfo.Clone();
    }

    public object Clone()
    {
      return new NanoScanStatusInfo(this);
    }

    #endregion

    public NanoScanActionInfo ActionInfo
    {
      get { return m_ActionInfo; }
      set { m_ActionInfo = value; }
    }

    public int ActiveDeviceIndex
    {
      get { return m_ActiveDeviceIndex; }
      set { m_ActiveDeviceIndex = value; }
    }

    public NanoScanTimeLeft TimeLeftRun
    {
      get { return m_TimeLeftRun; }
      set { m_TimeLeftRun = value; }
    }

    public NanoScanTimeLeft TimeLeftDevice
    {
      get { return m_TimeLeftDevice; }
      set { m_TimeLeftDevice = value; }
    }

    public String TimeToRunCompletion
    {
      // Both time-left objects are created in InitializeDefaults, so these strings read valid
      // values unless a setter assigned null.
      get { return m_TimeLeftRun.ToTimeLeft(); }
    }

    public String TimeToDeviceCompletion
    {
      get { return m_TimeLeftDevice.ToTimeLeft(); }
    }

    public String TimeOfRunCompletion
    {
      get { return m_TimeLeftRun.ToCompletionTime(); }
    }

    public Constants.NanoScanStatusType EventType
    {
      get { return m_EventType; }
      set { m_EventType = value; }
    }

    public String Message
    {
      get { return m_Message; }
      set { m_Message = value;}
    }

    /// <summary>
    /// Called by both public constructors; the copy constructor sets every field itself and skips
    /// this. It guarantees non-null action info and time-left objects, with zero time remaining,
    /// event type Message, device 0 and no message.
    /// </summary>
    private void InitializeDefaults()
    {
      m_ActionInfo = new NanoScanActionInfo();
      m_EventType = Constants.NanoScanStatusType.Message;
      m_ActiveDeviceIndex = 0;
      m_TimeLeftRun = new NanoScanTimeLeft(0);
      m_TimeLeftDevice = new NanoScanTimeLeft(0);
      m_Message = null;
    }

  }
}
