/*
 * Stores tilt measurements: four corner Z positions, the X and Y tilt, and pitch and roll. It can
 * format these as one text line or average a list of them into a new result.
 */
using System;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  public class NanoTiltResults
  {
    private NanoCornerValues m_ZPos;
    private NanoCoordinate m_Tilt;
    private double m_Pitch;
    private double m_Roll;

    public NanoTiltResults()
    {
      m_ZPos = new NanoCornerValues();
      m_Tilt = new NanoCoordinate();
      m_Pitch = 0;
      m_Roll = 0;
    }

    public NanoCornerValues ZPos { get { return m_ZPos; } set { m_ZPos = value; } }
    public NanoCoordinate Tilt { get { return m_Tilt; } set { m_Tilt = value; } }
    public double TanPitch { get { return m_Pitch; } set { m_Pitch = value; } }
    /// <summary>
    /// Treats the stored pitch value as radians and converts it to degrees; AngleYDegrees does the
    /// same for roll.
    /// </summary>
    public double AngleXDegrees { get { return m_Pitch * 180.0 / Math.PI; } }
    public double TanRoll { get { return m_Roll; } set { m_Roll = value; } }
    public double AngleYDegrees { get { return m_Roll * 180.0 / Math.PI; } }

    /// <summary>
    /// Resets the existing objects in place, so references already handed out stay valid.
    /// </summary>
    public void Clear()
    {
      m_ZPos.Clear();
      m_Tilt.X = 0;
      m_Tilt.Y = 0;
      m_Pitch = 0;
      m_Roll = 0;
    }

    /// <summary>
    /// Pitch and roll are printed in degrees with four decimals, while the other values use two
    /// decimals.
    /// </summary>
    public string GetTiltResult()
    {
      string sResult = string.Format("ZPosNW={0:0.00}, ", m_ZPos.NW);
      sResult += string.Format("ZPosNE={0:0.00}, ", m_ZPos.NE);
      sResult += string.Format("ZPosSW={0:0.00}, ", m_ZPos.SW);
      sResult += string.Format("ZPosSE={0:0.00}, ", m_ZPos.SE);
      sResult += string.Format("TiltX={0:0.00}, ", m_Tilt.X);
      sResult += string.Format("TiltY={0:0.00}, ", m_Tilt.Y);
      sResult += string.Format("Pitch={0:0.0000}, ", AngleXDegrees);
      sResult += string.Format("Roll={0:0.0000}", AngleYDegrees);
      return sResult;
    }

    /// <summary>
    /// Adds up every field and then divides by the count. For example, Tilt.X values of 1.0 and 3.0
    /// average to 2.0. An empty list returns a result with every value at zero, so there is never a
    /// division by zero.
    /// </summary>
    public static NanoTiltResults ComputeAverage(System.Collections.Generic.List<NanoTiltResults> tiltResults)
    {
      NanoTiltResults Result = new NanoTiltResults();
      int i = tiltResults.Count;
      if (i > 0)
      {
        foreach (var x in tiltResults)
        {
          Result.ZPos.Add(x.ZPos);
          Result.Tilt.X += x.Tilt.X;
          Result.Tilt.Y += x.Tilt.Y;
          Result.TanPitch += x.TanPitch;
          Result.TanRoll += x.TanRoll;
        }
        Result.ZPos.Divide(i);
        Result.Tilt.X /= i;
        Result.Tilt.Y /= i;
        Result.TanPitch /= i;
        Result.TanRoll /= i;
      }
      return Result;
    }
  }
}
