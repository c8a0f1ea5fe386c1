/*
 * Defines event argument types used to pass data to event handlers. One carries a user prompt with
 * its buttons, message and details. One describes a processed scan image by iteration, title and
 * results file details. One pairs an image reference with its scoring results. Each is a plain
 * holder with no logic beyond its constructors.
 */
using System;
using TalviTo.IO;
using TalviTo.DigitalAnalyzer.SC2;
using System.Windows.Forms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  //===========================================================================
  //=  Public Types                                                           =
  //===========================================================================
  public class InputRequestedEventArgs : EventArgs
  {
    //-------------------------------------------------------------------------
    //-  Construction                                                         -
    //-------------------------------------------------------------------------
    public InputRequestedEventArgs()
    {
      // Defaults to a Yes/No prompt with empty message and details, so handlers never get null
      // strings from a default instance.
      m_Buttons = MessageBoxButtons.YesNo;
      m_Message = "";
      m_Details = "";
    }
    /// <summary>
    /// Details start empty and can be set afterwards through the property.
    /// </summary>
    public InputRequestedEventArgs(MessageBoxButtons buttons, string message)
    {
      m_Buttons = buttons;
      m_Message = message;
      m_Details = "";
    }

    public MessageBoxButtons Buttons
    {
      get { return m_Buttons; }
      set { m_Buttons = value; }
    }

    public string Message
    {
      get { return m_Message; }
      set { m_Message = value; }
    }

    public string Details
    {
      get { return m_Details; }
      set { m_Details = value; }
    }

    //-------------------------------------------------------------------------
    //-  Instance Data                                                        -
    //-------------------------------------------------------------------------
    MessageBoxButtons m_Buttons;
    string m_Message;
    string m_Details;
  }

  public class ScanImageProcessedEventArgs : EventArgs
  {
    //-------------------------------------------------------------------------
    //-  Construction                                                         -
    //-------------------------------------------------------------------------
    public ScanImageProcessedEventArgs()
    {
      // Only the iteration and title are set here. The three results file strings remain null
      // until assigned.
      m_Iteration = 0;
      m_Title = "";
    }
    /// <summary>
    /// Copies all five fields from another instance. Because strings are immutable, the copy is
    /// independent of the source. A null argument throws.
    /// </summary>
    public ScanImageProcessedEventArgs(ScanImageProcessedEventArgs args)
    {
      m_Iteration       = args.m_Iteration;
      m_Title           = args.m_Title;
      m_ResultsFileTag  = args.m_ResultsFileTag;
      m_ResultsFileName = args.m_ResultsFileName;
      m_ResultsPath     = args.m_ResultsPath;
    }

    //-------------------------------------------------------------------------
    //-  Public Properties                                                    -
    //-------------------------------------------------------------------------
    public int Iteration
    {
      get { return m_Iteration; }
      set { m_Iteration = value; }
    }

    public string Title
    {
      get { return m_Title; }
      set { m_Title = value; }
    }

    public string ResultsFileTag
    {
      get { return m_ResultsFileTag; }
      set { m_ResultsFileTag = value; }
    }

    public string ResultsFileName
    {
      get { return m_ResultsFileName; }
      set { m_ResultsFileName = value; }
    }

    public string ResultsPath
    {
      get { return m_ResultsPath; }
      set { m_ResultsPath = value; }
    }

    //-------------------------------------------------------------------------
    //-  Instance Data                                                        -
    //-------------------------------------------------------------------------
    int m_Iteration;
    string m_Title;
    string m_ResultsFileTag;
    string m_ResultsFileName;
    string m_ResultsPath;
  }

  /// <summary>
  /// Adds the scoring results to the image reference held by the ScanImageChangedEventArgs base.
  /// </summary>
  public class ScanImageScoredEventArgs : ScanImageChangedEventArgs
  {
    //-------------------------------------------------------------------------
    //-  Construction                                                         -
    //-------------------------------------------------------------------------
    public ScanImageScoredEventArgs(NanoImageRef imageRef, NanoImageResults imageInfo) : base(imageRef)
    {
      // The image reference goes to the base constructor and only the results are kept here.
      m_ImageInfo = imageInfo;
    }

    //-------------------------------------------------------------------------
    //-  Public Properties                                                    -
    //-------------------------------------------------------------------------
    public NanoImageResults ImageInfo
    {
      // Read-only, so the results are fixed once the event args are built.
      get { return m_ImageInfo; }
    }

    //-------------------------------------------------------------------------
    //-  Instance Data                                                        -
    //-------------------------------------------------------------------------
    NanoImageResults m_ImageInfo;
  }
}
