/*
 * Holds the light-engine test settings behind accessors: flags, retry counts, one bias acquisition
 * and a list of channel acquisitions.
 */
using System.Collections.Generic;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: LightEngineTestKey
  //=========================================================================================================
  public class LightEngineTestKey {
    private bool m_Enabled;
    private bool m_Logging;
    private int m_RetryCount;
    private int m_HWRetryCount;
    private List<AcquireSetLET> m_Channels;
    private AcquireSetLET m_Bias;

    /// <summary>
    /// The retry counts start at 0. The bias starts as a new AcquireSetLET and the channel list
    /// starts empty, so neither is null after construction.
    /// </summary>
    public LightEngineTestKey() {
      m_Enabled = true;
      m_Logging = true;
      m_Channels = null;
      m_Bias = new AcquireSetLET();
      m_Channels = new List<AcquireSetLET>();
    }
    /// <summary>
    /// Copies the flags and counts. The copy shares the same bias object as the source, so a change
    /// to it shows in both. The channel list is a new list, but it holds the same AcquireSetLET
    /// objects, so adding or removing entries is independent while editing an entry is not. A null
    /// source list stays null.
    /// </summary>
    public LightEngineTestKey(LightEngineTestKey src) {
      m_Enabled = src.m_Enabled;
      m_Logging = src.m_Logging;
      m_RetryCount = src.m_RetryCount;
      m_HWRetryCount = src.m_HWRetryCount;
      m_Bias = src.m_Bias;
      m_Channels = src.m_Channels == null ? null : new List<AcquireSetLET>(src.m_Channels);
    }

    //--------------------------------------------------------
    // Accessors
    //--------------------------------------------------------
    public bool               Enabled    { get { return m_Enabled; } set { m_Enabled = value; } }
    public bool               Logging    { get { return m_Logging; } set { m_Logging = value; } }
    public int                RetryCount { get { return m_RetryCount; } set { m_RetryCount = value; } }
    public int                HWRetryCount { get { return m_HWRetryCount; } set { m_HWRetryCount = value; } }
    public AcquireSetLET      Bias { get { return m_Bias; } set { m_Bias = value; } }
    /// <summary>
    /// The setter accepts null, and the copy constructor passes null along.
    /// </summary>
    public List<AcquireSetLET>  Channels { get { return m_Channels; } set { m_Channels = value; } }
  }
}
