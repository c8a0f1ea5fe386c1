/*
 * Holds the error-recovery settings behind property accessors. There are three general options
 * (enabled, retract distance, hardware restart delay), a group of Count values, a
 * StartupRetryAllErrors flag and a group of Limit values. The copy constructor duplicates every
 * field so a snapshot can be taken and edited separately.
 */
namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: ErrorRecoveryKey
  //=========================================================================================================
  public class ErrorRecoveryKey {
    private bool m_Enabled;
    private double m_RetractDistance;
    private int m_HWRestartDelay;

    /// <summary>
    /// This group of five counts and the flag get no value in the default constructor, so they
    /// start at 0 and false.
    /// </summary>
    private int m_CommandRetryCount;
    private int m_HWRestartCount;
    private int m_SWRestartCount;
    private int m_OSRebootCount;
    private int m_StartupRetryCount;
    private bool m_StartupRetryAllErrors;

    /// <summary>
    /// The limits also start at 0. CommandRetry, HWRestart, SWRestart and OSReboot each pair a
    /// Count with a Limit by name, but nothing in this class compares them; StartupRetryCount has
    /// no matching limit.
    /// </summary>
    private int m_CommandRetryLimit;
    private int m_HWRestartLimit;
    private int m_SWRestartLimit;
    private int m_OSRebootLimit;

    /// <summary>
    /// Sets only the three general options: enabled, a retract distance of 5.0 and a restart delay
    /// of 1.
    /// </summary>
    public ErrorRecoveryKey() {
      m_Enabled = true;
      m_RetractDistance = 5.0;
      m_HWRestartDelay = 1;
    }
    /// <summary>
    /// Reads the source's private fields directly, which C# allows within the same class. All
    /// thirteen fields are value types, so the copy is fully independent; a null source throws
    /// NullReferenceException.
    /// </summary>
    public ErrorRecoveryKey(ErrorRecoveryKey src) {
      m_Enabled = src.m_Enabled;
      m_RetractDistance = src.m_RetractDistance;
      m_HWRestartDelay = src.m_HWRestartDelay;

      m_CommandRetryCount = src.m_CommandRetryCount;
      m_HWRestartCount = src.m_HWRestartCount;
      m_SWRestartCount = src.m_SWRestartCount;
      m_OSRebootCount = src.m_OSRebootCount;
      m_StartupRetryCount = src.m_StartupRetryCount;
      m_StartupRetryAllErrors = src.m_StartupRetryAllErrors;

      m_CommandRetryLimit = src.m_CommandRetryLimit;
      m_HWRestartLimit = src.m_HWRestartLimit;
      m_SWRestartLimit = src.m_SWRestartLimit;
      m_OSRebootLimit = src.m_OSRebootLimit;
    }

    //--------------------------------------------------------
    // Accessors
    //--------------------------------------------------------
    public bool         Enabled          { get { return m_Enabled; }        set { m_Enabled = value; } }          
    public double       RetractDistance  { get { return m_RetractDistance; } set { m_RetractDistance = value; } }  
    public int          HWRestartDelay   { get { return m_HWRestartDelay; }  set { m_HWRestartDelay = value; } }   

    /// <summary>
    /// These accessors read and write the fields with no range checks, so negative counts or limits
    /// are stored as given.
    /// </summary>
    public int         CommandRetryCount { get { return m_CommandRetryCount; } set { m_CommandRetryCount = value; } }  
    public int         HWRestartCount    { get { return m_HWRestartCount; } set { m_HWRestartCount = value; } }     
    public int         SWRestartCount    { get { return m_SWRestartCount; } set { m_SWRestartCount = value; } }     
    public int         OSRebootCount     { get { return m_OSRebootCount; } set { m_OSRebootCount = value; } }      
    public int         StartupRetryCount { get { return m_StartupRetryCount; } set { m_StartupRetryCount = value; } }
    public bool        StartupRetryAllErrors { get { return m_StartupRetryAllErrors; } set { m_StartupRetryAllErrors = value; } }

    public int         CommandRetryLimit { get { return m_CommandRetryLimit; } set { m_CommandRetryLimit = value; } }
    public int         HWRestartLimit    { get { return m_HWRestartLimit; } set { m_HWRestartLimit = value; } }   
    public int         SWRestartLimit    { get { return m_SWRestartLimit; } set { m_SWRestartLimit = value; } }   
    public int         OSRebootLimit     { get { return m_OSRebootLimit; } set { m_OSRebootLimit = value; } }    
  }
}
