/*
 * Runs a light engine check. For each configured channel, and then for a bias setting, the image
 * controller is set up, one frame is captured and the frame's mean pixel value is stored. A
 * channel passes when its mean minus the bias mean is above its cutoff, and the test fails at the
 * first channel that does not. LETData is built from the same settings channel list, so its
 * entries line up by index with the captures. When logging is enabled, CreateLog must run first:
 * it writes an INI-style header once per file. Each Start then appends one timestamped row of
 * averages, whether the test passed or failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TalviTo.IO;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.SC2;
using System.Windows;


namespace TalviTo.DigitalAnalyzer.SC2
{
  public class LETChannel
  {
    /// <summary>
    /// Filled in by Start from the captured frame; the cutoff comes from the settings.
    /// </summary>
    private float m_Average;
    private float m_Cutoff;

    public LETChannel(float cutoff)
    {
      m_Average = 0.0f;
      m_Cutoff = cutoff; 
    }

    public float Average
    {
      get {return m_Average;}
      set { m_Average = value; }
    }
    public float Cutoff
    {
      get {return m_Cutoff;}
      set {m_Cutoff = value;}
    }
  }

  public class LETData
  {
    private List<LETChannel> m_ChnList;
    private float m_BiasAverage;

    public LETData( LightEngineTestKey metadata )
    {
      m_ChnList = new List<LETChannel>();
      m_BiasAverage = 0.0f;

      // One entry per settings channel, in the same order, so index i here matches settings
      // channel i.
      foreach (AcquireSetLET metaChannel in metadata.Channels)
      {
        LETChannel channel = new LETChannel(metaChannel.Cutoff);
        m_ChnList.Add(channel);
      }
      
    }

    public List<LETChannel> ChnList
    {
      get { return m_ChnList; }
      set { m_ChnList = value; }
    }
    public float BiasAverage
    {
      get { return m_BiasAverage; }
      set { m_BiasAverage = value; }
    }
  }

  public class LETMath
  {
    private string m_Error;

    public LETMath()
    {

    }

    public string Error
    {
      get { return m_Error; } 
    }

    /// <summary>
    /// Reads channel 0 as height*width 16-bit pixels, sums them in a float and divides by the pixel
    /// count. For example, a 2x2 image of 100, 200, 300 and 400 gives 1000/4 = 250. The height and
    /// width must not exceed the buffer. A zero size gives 0/0, which is NaN, and Start treats NaN
    /// as a failure.
    /// </summary>
    unsafe public float Average(NanoAcquireResults results, int height, int width)
    {
      float value = 0.0f;
      try
      {
       
        ushort* pPixel = (ushort*)results.Channels[0].Data.ToPointer();
        int counter = height * width;
        while (counter-- > 0)
        {
          value += *(pPixel++);
        }
        value = value / (height * width);

      }
      catch (Exception ex)
      {
        m_Error = string.Format("Failed to compute image pixel average - {0}", ex.Message);
        return Single.NaN;

      }
      return value;
    }

    public bool Compute(LETData data)
    {
      for (int i = 0; i < data.ChnList.Count; i++)
      {
        LETChannel chn = data.ChnList[i];
        // Equality fails the check: an average of 500, a bias of 100 and a cutoff of 400 give 400
        // <= 400, so the test stops at that channel.
        if ((chn.Average - data.BiasAverage) <= chn.Cutoff)
        {
          // The index in this message counts from zero, while Start's capture messages number
          // channels from one.
          m_Error = string.Format("Channel {0} failed cutoff", i);
          return false;
        }
      }
      return true;
    }
  }
  public class LightEngineTestLogger
  {
    private string m_Error;
    private LightEngineTestKey m_MetaData;
    private NanoLogFile m_Log;

    public LightEngineTestLogger(LightEngineTestKey metadata)
    {
      m_MetaData = metadata;
      m_Log = null;
    }

    public string Error
    {
      get { return m_Error; }
    }
    public string LogFilePath
    {
      get
      {
        if (m_Log != null)
        {
          return m_Log.FilePath;
        }
        return null;
      }
    }

    /// <summary>
    /// Opens the file in append mode and writes a [Header] section of settings, one [ChannelN]
    /// section per channel, a [Bias] section and then the column row, and closes it. CreateLog
    /// calls this only when the file does not exist yet.
    /// </summary>
    private bool WriteHeader(string scannerID)
    {
      if (m_Log == null)
      {
        m_Error = string.Format("Log file not created.");
        return false;
      }
      try
      {
        m_Log.Open(FileMode.Append);

        m_Log.Append("[Header]");
        string property = string.Format("Timestamp={0}", SystemHelper.GetDateTimeCS());
        m_Log.Append(property);

        property = string.Format("InstrumentID={0}", scannerID);
        m_Log.Append(property);

        property = string.Format("Enabled={0}", m_MetaData.Enabled);
        m_Log.Append(property);
        property = string.Format("Logging={0}", m_MetaData.Logging);
        m_Log.Append(property);
        property = string.Format("RetryCount={0}", m_MetaData.RetryCount);
        m_Log.Append(property);
        property = string.Format("HWRetryCount={0}", m_MetaData.HWRetryCount);
        m_Log.Append(property);

        AcquireSetLET metaChannel = null;
        for (int i = 0; i < m_MetaData.Channels.Count; i++)
        {

          m_Log.Append("");
          metaChannel = m_MetaData.Channels[i];
          property = string.Format("[Channel{0}]", i);
          m_Log.Append(property);
          property = string.Format("BinSize={0}", metaChannel.BinSize);
          m_Log.Append(property);
          property = string.Format("LED={0}", metaChannel.LEDColor.ToString());
          m_Log.Append(property);
          property = string.Format("EM={0}", metaChannel.EmissionFilter.ToString());
          m_Log.Append(property);
          property = string.Format("ExpIntensity={0}",metaChannel.LEDIntensity);
          m_Log.Append(property);
          property = string.Format("ExpTime={0}", metaChannel.ExposureTimeMS);
          m_Log.Append(property);
          property = string.Format("Cutoff={0}", metaChannel.Cutoff);
          m_Log.Append(property);
        }

        m_Log.Append("");
        metaChannel = m_MetaData.Bias;
        property = string.Format("[Bias]");
        m_Log.Append(property);
        property = string.Format("BinSize={0}", metaChannel.BinSize);
        m_Log.Append(property);
        property = string.Format("LED={0}", metaChannel.LEDColor.ToString());
        m_Log.Append(property);
        property = string.Format("EM={0}", metaChannel.EmissionFilter.ToString());
        m_Log.Append(property);
        property = string.Format("ExpIntensity={0}", metaChannel.LEDIntensity);
        m_Log.Append(property);
        property = string.Format("ExpTime={0}", metaChannel.ExposureTimeMS);
        m_Log.Append(property);
        property = string.Format("Cutoff={0}", metaChannel.Cutoff);
        m_Log.Append(property);

        m_Log.Append("");
        m_Log.Append("Timestamp, HWRetry, Attempt, Ch1Ave, Ch2Ave, Ch3Ave, BiasAve");
        m_Log.Close();
      }
      catch (Exception ex)
      {
        m_Error = string.Format("Failed to write log header - {0}", ex.Message);
        return false;
      }
      
      return true;
    }

    private void CloseLog()
    {
      NanoFileHelper.CloseLogFile(m_Log);
    }
    private bool LogMessage(string message)
    {
      if (m_Log == null)
      {
        m_Error = string.Format("Failed to log error recovery message, file handle null.");
        return false;
      }
      try
      {
        // Each entry reopens the file in append mode and closes it after flushing, so no handle is
        // held between entries.
        m_Log.Open(FileMode.Append);
        m_Log.Append(string.Format("{0}, {1}", SystemHelper.GetDateTimeCS(), message));
        m_Log.Flush();
        m_Log.Close();
      }
      catch (Exception ex)
      {
        m_Error = "Could not write to error recovery log: " + ex.Message;
        return false;
      }
      return true;
    }

    public bool CreateLog(string logFolder, string scannerID)
    {
      string filePath = string.Format("{0}\\{1}", logFolder, "LightEngineTest.csv");
      NanoFileHelper.AssertFolderExists(filePath);

      try
      {

        m_Log = new NanoLogFile(filePath);
        // The header is written only when the file is absent, so later runs append rows under the
        // existing header.
        if (!File.Exists(m_Log.FilePath))
        {
          if (!WriteHeader(scannerID))
          {
            return false;
          }
        }
      }
      catch (Exception ex)
      {
        m_Error = string.Format("Failed to open error recovery log - {0}", ex.Message);
        return false;
      }

      return true;
    }
    public bool AddEntry(int iHWAttempt, int iAttempt, LETData data)
    {
      try
      {
        // For example, HW attempt 1, attempt 2, averages of 512.34 and 498 and a bias of 101.26
        // give "1,2,512.3,498.0,101.3". LogMessage then adds the timestamp in front.
        string message = string.Format("{0},{1},", iHWAttempt, iAttempt);
        foreach (LETChannel chn in data.ChnList)
        {
          message += string.Format("{0:0.0},", chn.Average);
        }
        message += string.Format("{0:0.0}", data.BiasAverage);
        return LogMessage(message);

      }
      catch (Exception ex)
      {
        m_Error = string.Format("Failed to log error recovery entry - {0}", ex.Message);
        return false;
      }
    }


  }

  public class LightEngineTestHelper
  {
    private string m_Error;

    private LETData m_Data;
    private LETMath m_Math;
    private LightEngineTestLogger m_Logger;

    private MainController m_Controller;
    private ImageController m_ImageController;

    public LightEngineTestHelper(MainController controller, ImageController imageController)
    {
      m_Controller = controller;
      m_ImageController = imageController;
      m_Logger = new LightEngineTestLogger(controller.Settings.LightEngineTest);
      m_Data = new LETData(controller.Settings.LightEngineTest);
      m_Math = new LETMath();
    }

    public string Error
    {
      get { return m_Error; }
    }
    private Settings Settings
    {
      get { return m_Controller.Settings; }
    }
    private LightEngineTestKey LETSettings
    {
      get { return m_Controller.Settings.LightEngineTest; }
    }
    private NanoScanner Scanner
    {
      get { return m_Controller.Scanner; }
    }

    public bool CreateLog(string logPath, string scannerID)
    {
      // With logging off, nothing is created, and Start skips AddEntry for the same setting.
      if (!LETSettings.Logging)
      {
        return true;
      }
      if (!m_Logger.CreateLog(logPath, scannerID))
      {
        m_Error = m_Logger.Error;
        return false;
      }
      return true;
    }
    public bool Start(int iHWAttempt, int iLETAttempt, Constants.HWTestContextType context)
    {
      // Clears the error from any previous attempt.
      m_Error = "";
      bool Result = true;

      string step = "";
      try
      {
        NanoAcquireResults results = null;
        AcquireSetLET acqSet = new AcquireSetLET();
        float average = 0.0f;

        for (int i = 0; i < LETSettings.Channels.Count; i++)
        {
          acqSet = LETSettings.Channels[i];
          m_ImageController.SetState(acqSet);
          results = m_ImageController.CaptureChannel();
          if (results == null)
          {
            step = string.Format("Channel {0} capture failed", i + 1);
            m_Error = string.Format("Exception light engine test: HWAttempt={0}, Attempt={1}, Context={2}, Error={3}",
               iHWAttempt, iLETAttempt, context.ToString(), step);
            return false;
          }
          // Uses the FOV image size from the settings rather than the capture's own dimensions, so
          // each capture must cover at least that many pixels.
          average = m_Math.Average(results, Settings.Fov.Image.Height, Settings.Fov.Image.Width);
          if (Single.IsNaN(average))
          {
            m_Error = m_Math.Error;
            return false;
          }
          m_Data.ChnList[i].Average = average;
        }

        // The bias frame is captured after all the channels, and Compute subtracts its mean from
        // each channel mean.
        acqSet = LETSettings.Bias;
        m_ImageController.SetState(acqSet);
        results = m_ImageController.CaptureChannel();
        if (results == null)
        {
          step = string.Format("Bias capture failed");
          m_Error = string.Format("Exception light engine test: HWAttempt={0}, Attempt={1}, Context={2}, Error={3}",
             iHWAttempt, iLETAttempt, context.ToString(), step);
          return false;
        }
        average = m_Math.Average(results, Settings.Fov.Image.Height, Settings.Fov.Image.Width);
        if (Single.IsNaN(average))
        {
          m_Error = m_Math.Error;
          return false;
        }
        m_Data.BiasAverage = average;

        Result = m_Math.Compute(m_Data);
        if (!Result)
        {
          m_Error = string.Format("Failed light engine test: HWAttempt={0}, Attempt={1}, Context={2}, Error={3}",
                        iHWAttempt, iLETAttempt, context.ToString(), m_Math.Error);
        }
        return Result;

      }
      catch (Exception ex)
      {
        m_Error = string.Format("Exception light engine test: HWAttempt={0}, Attempt={1}, Context={2}, Error={3}",
           iHWAttempt, iLETAttempt, context.ToString(), ex.Message);
        return false;
      }
      finally
      {
        // Runs after every return, failure and exception, so each attempt logs a row. Channels not
        // reached in this attempt keep their previous averages, which start at 0.
        if (LETSettings.Logging)
        {
          m_Logger.AddEntry(iHWAttempt, iLETAttempt, m_Data);
        }
      }
    }
  }
}
