/*
 * Holds the height change and number of turns for each of the three adjustment screws, with a
 * Clear that resets all of them to zero.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  public class NanoScrewAdjResults
  {
    public enum SCREW_ENUM
    {
      BackLeft,
      BackRight,
      Front
    }

    public class Screw
    {
      public double DeltaHeight;
      public double Turns;
      public SCREW_ENUM ScrewType;

      /// <summary>
      /// Clear resets only the numbers; ScrewType is left as it is.
      /// </summary>
      public Screw() { Clear(); }

      public void Clear()
      {
        Turns = 0;
        DeltaHeight = 0;
      }
    }

    private Screw m_BackLeft;
    private Screw m_BackRight;
    private Screw m_Front;

    public NanoScrewAdjResults()
    {
      m_BackLeft = new Screw();
      m_BackRight = new Screw();
      m_Front = new Screw();
    }

    /// <summary>
    /// Each getter sets ScrewType again on every access, so the returned screw always carries the
    /// type that matches its position.
    /// </summary>
    public Screw BackLeft { get { m_BackLeft.ScrewType = SCREW_ENUM.BackLeft; return m_BackLeft; } }
    public Screw BackRight { get { m_BackRight.ScrewType = SCREW_ENUM.BackRight; return m_BackRight; } }
    public Screw Front { get { m_Front.ScrewType = SCREW_ENUM.Front; return m_Front; } }

    public void Clear()
    {
      m_BackLeft.Clear();
      m_BackRight.Clear();
      m_Front.Clear();
    }
  }
}
