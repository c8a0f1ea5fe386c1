/*
 * A status record of name, value and NanoStatusType. Constructors fill any field they are not
 * given with null or Message, and Clone goes through the copy constructor.
 */
using System;

namespace TalviTo.DigitalAnalyzer.SC2 {
  /// <summary>
  /// Aliases share values: Ready equals NDAIdle (6), and Informational and Default equal Message
  /// (0).
  /// </summary>
  public enum NanoStatusType {
    Message = 0,
    Failure = 1,
    Success = 2,
    Special = 3,
    Warning = 4, Busy = 5, NDAIdle = 6, Ready = NDAIdle, Informational = Message, Default = Message, // the service tool's (026, 035) names
  }

  public class NanoStatusInfo {
    private string m_Name;
    private string m_Value;
    private NanoStatusType m_Type;

    public NanoStatusInfo() {
      m_Name = null;
      m_Value = null;
      m_Type = NanoStatusType.Message;
    }

    public NanoStatusInfo(string name) {
      m_Name = name;
      m_Value = null;
      m_Type = NanoStatusType.Message;
    }

    public NanoStatusInfo(string name, string value) {
      m_Name = name;
      m_Value = value;
      m_Type = NanoStatusType.Message;
    }

    public NanoStatusInfo(string name, string value, NanoStatusType statusType) {
      m_Name = name;
      m_Value = value;
      m_Type = statusType;
    }

    /// <summary>
    /// Copies all three fields from another instance, and a null argument throws
    /// NullReferenceException. The two strings are shared by reference, which is harmless because
    /// strings are immutable.
    /// </summary>
    public NanoStatusInfo(NanoStatusInfo info) {
      m_Name = info.m_Name;
      m_Value = info.m_Value;
      m_Type = info.m_Type;
    }

    /// <summary>
    /// Returns a separate instance, so calling a setter on either object later does not change the
    /// other.
    /// </summary>
    public NanoStatusInfo Clone() {
      return new NanoStatusInfo(this);
    }

    #region Properties

    public string Name {
      get { return m_Name; }
      set { m_Name = value; }
    }

    public string Value {
      get { return m_Value; }
      set { m_Value = value; }
    }

    public NanoStatusType Type {
      get { return m_Type; }
      set { m_Type = value; }
    }
    #endregion

  }
}
