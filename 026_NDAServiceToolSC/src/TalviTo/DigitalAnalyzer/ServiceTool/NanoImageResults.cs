/*
 * Holds the focus-scan result for one image: a position, an average intensity, per-channel and
 * per-corner focus scores, and an optional list of log messages. The scorers create a fresh
 * instance for each image. Clone returns an independent copy: its position and score objects come
 * from their own Clone calls, so editing the copy's coordinates or scores leaves the source alone.
 * The message list is created only when something is logged, so callers must allow Messages to be
 * null.
 */
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  using System;
  using System.Collections.Generic;

  using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
  using TalviTo.IO.Constants;

  public class NanoImageResults : ICloneable
  {
    // ImageItem
    private string m_Title;
    private float m_ZoomFactor;

    // Scoring
    private NanoGraphType m_GraphType;

    // results of focusing scanning
    private NanoCoordinate m_Position;
    private double m_AverageIntensity;
    private NanoChannelValues m_FocusScoreChannels;
    private NanoCornerValues m_FocusScoreCorners;

    /// <summary>
    /// Stays null until a LogAvgInt call or the Messages setter supplies a list.
    /// </summary>
    private List<string> m_Messages;

    public NanoImageResults()
    {
      m_Title = "";
      m_ZoomFactor = 1.0f;

      m_GraphType = NanoGraphType.ZScan;

      m_Position = new NanoCoordinate();
      m_AverageIntensity = 0.0f;
      m_FocusScoreChannels = new NanoChannelValues();
      m_FocusScoreCorners = new NanoCornerValues();

      m_Messages = null;
    }

    /// <summary>
    /// Copy constructor behind Clone; title, zoom, graph type and intensity are value copies, and
    /// the nested position and score objects are replaced by their own clones.
    /// </summary>
    private NanoImageResults(NanoImageResults info)
    {
      m_Title = info.m_Title;
      m_ZoomFactor = info.m_ZoomFactor;

      m_GraphType = info.m_GraphType;

      m_Position = (NanoCoordinate)info.m_Position.Clone();
      m_AverageIntensity = info.m_AverageIntensity;
      m_FocusScoreChannels = (NanoChannelValues)info.m_FocusScoreChannels.Clone();
      m_FocusScoreCorners = (NanoCornerValues)info.m_FocusScoreCorners.Clone();

      // A null message list stays null in the copy. Otherwise the copy gets its own list holding
      // the same strings, so later log calls on one object do not appear in the other.
      if (info.m_Messages != null)
      {
        m_Messages = new List<string>();
        m_Messages.AddRange(info.m_Messages);
      }
    }

    #region ICloneable

    public object Clone()
    {
      return new NanoImageResults(this);
    }

    #endregion ICloneable

    #region Exposers

    public string Title
    {
      get { return m_Title; }
      set { m_Title = value; }
    }

    public List<string> Messages
    {
      get { return m_Messages; }
      set { m_Messages = value; }
    }

    public float ZoomFactor
    {
      get { return m_ZoomFactor; }
      set { m_ZoomFactor = value; }
    }

    public NanoGraphType GraphType
    {
      get { return m_GraphType; }
      set { m_GraphType = value; }
    }

    /// <summary>
    /// Reads and writes go straight to the single m_Position object, so ZPosition, YPosition and
    /// XPosition together edit one coordinate.
    /// </summary>
    public double ZPosition
    {
      get { return m_Position.Z; }
      set { m_Position.Z = value; }
    }

    public double YPosition
    {
      get { return m_Position.Y; }
      set { m_Position.Y = value; }
    }

    public double XPosition
    {
      get { return m_Position.X; }
      set { m_Position.X = value; }
    }

    public double AverageIntensity
    {
      get { return m_AverageIntensity; }
      set { m_AverageIntensity = value; }
    }

    /// <summary>
    /// The setter stores the caller's reference without copying and may store null, which Clear
    /// tolerates.
    /// </summary>
    public NanoChannelValues FocusScoreChannels
    {
      get { return m_FocusScoreChannels; }
      set { m_FocusScoreChannels = value; }
    }

    public NanoCornerValues FocusScoreCorners
    {
      get { return m_FocusScoreCorners; }
      set { m_FocusScoreCorners = value; }
    }

    #endregion Exposers

    /// <summary>
    /// Resets only the measured values; title, zoom factor, graph type and messages keep their
    /// values. Position is zeroed in place, which works because m_Position has no setter and both
    /// constructors assign it.
    /// </summary>
    public void Clear()
    {
      m_Position.X = 0.0f;
      m_Position.Y = 0.0f;
      m_Position.Z = 0.0f;

      m_AverageIntensity = 0.0f;
      if (m_FocusScoreChannels != null)
      {
        m_FocusScoreChannels.Clear();
      }
      if (m_FocusScoreCorners != null)
      {
        m_FocusScoreCorners.Clear();
      }
    }

    #region Logging

    /// <summary>
    /// Formats with two decimals, e.g. 123.456 is logged as "Average Intensity: 123.46".
    /// </summary>
    public void LogAvgInt(double avgInt)
    {
      AssertMessages();
      m_Messages.Add(String.Format("Average Intensity: {0:0.00}", avgInt));
    }

    /// <summary>
    /// Logs an average intensity for a particular channel
    /// </summary>
    public void LogAvgInt(double avgInt, ChannelCode channel)
    {
      AssertMessages();
      m_Messages.Add(String.Format("Avg Int {0}: {1:0.00}", channel, avgInt));
    }

    #endregion Logging



    #region helpers

    /// <summary>
    /// Creates the list on first use, so logging works on a fresh instance whose Messages is still
    /// null.
    /// </summary>
    private void AssertMessages()
    {
      if (m_Messages == null)
      {
        m_Messages = new List<string>();
      }
    }

    #endregion helpers
  }
}
