/*
 * Holds the bindable display state of one bottle slot: runs left, expiration, sensor status, the
 * alert flag and the message text. SetDefaults takes a bottle monitor record and a sensor state
 * and folds them into running minima kept in the tracker fields. It raises the alert flag where
 * needed and finishes in a finally block by calling SetupBottleMessage, which picks the message
 * from the same state. Successive SetDefaults calls keep the smallest runs-left and the earliest
 * expiration until Reset clears them. Most setters notify only on a real change, and setting Alert
 * also switches the icon visibility and the foreground brush.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;
using TalviTo.Gen3.Services.WorkflowMgr;
using Barcode = TalviTo.Gen3.Database.Barcode;
using BottleClassType = TalviTo.Gen3.Database.BottleClassType;
using ValidateBarcodeType = TalviTo.Gen3.Database.ValidateBarcodeType;

namespace Gen3Gui
{
  /// <summary>
  /// A class for presenting bottle info and status.
  /// </summary>
  public class BottleItem : ObservableObject
  {
    /// <summary>
    /// Reset does not touch thickness, font size, background brush or icon, so those keep their
    /// values across Reset.
    /// </summary>
    private int m_Thickness = 0;
    private int m_FontSize;

    private Visibility m_ShowIcon;
    private Visibility m_ReagentsDefined;

    private SolidColorBrush m_ForegroundBrush;
    private SolidColorBrush m_BackgroundColor;
    private BitmapImage m_Icon;

    private int m_RunsLeft;
    private int m_DaysLeft;

    private int m_RunsAlertLimit;

    private string m_ExpirationDate;

    private bool m_Sensor;
    private bool m_Alert;

    private string m_AlertMsg;

    private string m_Content;

    /// <summary>
    /// The tracker fields hold the earliest expiration, the smallest days-left and the smallest
    /// runs-left seen across SetDefaults calls, plus the bottle type whose date last won.
    /// SetupBottleMessage builds its text largely from these fields.
    /// </summary>
    private DateTime m_ExpirationTracker;
    private int m_DaysLeftTracker;
    private int m_RunsLeftTracker;
    private BottleClassType m_bctTracker;


    public enum IconType
    {
      Waste,
      Reagents,
      Alert
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    /// <param name="it"></param>
    private BottleItem(IconType it)
    {
      // Reset initializes the trackers and the display state before the icon is chosen.
      Reset();

      // Each icon is looked up by key on Application.Current, so construction needs a running WPF
      // application whose resources define that key, because FindResource throws when the key is
      // missing.
      if (it == BottleItem.IconType.Waste)
      {
        m_Icon = (BitmapImage)Application.Current.FindResource("AlertImage");
      }
      else if (it == IconType.Reagents)
      {
        m_Icon = (BitmapImage)Application.Current.FindResource("AlertImage");
      }
      else if (it == BottleItem.IconType.Alert)
      {
        m_Icon = (BitmapImage)Application.Current.FindResource("AlertImage");
      }
    }

    public static BottleItem CreateNewBottleItem(IconType it)
    {
      return new BottleItem(it);
    }

    /// <summary>
    /// Returns the error brush for alerts and the black brush otherwise, both taken from
    /// application resources.
    /// </summary>
    public static SolidColorBrush GetForegroundBrush(bool isAlert)
    {
      if (isAlert)
      {
        return (SolidColorBrush)Application.Current.FindResource("TalviToErrorBrush");
      }

      return (SolidColorBrush)Application.Current.FindResource("TalviToBlackBrush");
    }


    /// <summary>
    /// Reset the presentation to a default state.
    /// </summary>
    public void Reset()
    {
      // The runs tracker is zeroed so IsRunsLeftTrackerZero reads true until a barcoded bottle is
      // processed. Clearing ExpirationDate below makes the next SetDefaults reseed the expiration,
      // days and runs trackers.
      m_RunsLeftTracker = 0;
      m_bctTracker = 0;
      // SetDefaults treats 0 as not yet set, so the next bottle's runs and alert limit are taken
      // as they are.
      RunsLeft = 0;
      RunsAlertLimit = 0;
      DaysLeft = 0;
      ExpirationDate = string.Empty;
      Sensor = false;
      AlertMsg = string.Empty;
      Content = string.Empty;
      Alert = false;
      // Set explicitly because assigning Alert = false does nothing when Alert is already false,
      // so its setter would not refresh the icon and brush.
      ShowIcon = Visibility.Hidden;
      ForegroundBrush = GetForegroundBrush(false);
      ReagentsDefined = Visibility.Visible;
    }

    /// <summary>
    /// True when the runs tracker is zero or negative. This includes the state after Reset, until a
    /// SetDefaults call reaches the barcode steps.
    /// </summary>
    public bool IsRunsLeftTrackerZero
    {
      get
      {
        if (m_RunsLeftTracker > 0)
          return false;
        else
          return true;
      }
    }

    public int RunsLeft
    {
      get
      {
        return m_RunsLeft;
      }
      set
      {
        if (m_RunsLeft != value)
        {
          m_RunsLeft = value;
          NotifyPropertyChanged("RunsLeft");
        }
      }
    }

    public int RunsAlertLimit
    {
      get
      {
        return m_RunsAlertLimit;
      }
      set
      {
        if (m_RunsAlertLimit != value)
        {
          m_RunsAlertLimit = value;
          NotifyPropertyChanged("RunsAlertLimit");
        }
      }
    }

    public string ExpirationDate
    {
      get
      {
        return m_ExpirationDate;
      }
      set
      {
        if (m_ExpirationDate != value)
        {
          m_ExpirationDate = value;
          NotifyPropertyChanged("ExpirationDate");
        }
      }
    }

    public int DaysLeft
    {
      get
      {
        return m_DaysLeft;
      }
      set
      {
        if (m_DaysLeft != value)
        {
          m_DaysLeft = value;
          NotifyPropertyChanged("DaysLeft");
          // The DaysLeftDisplay setter ignores the value and only raises its notification, so this
          // assignment tells bound views that the computed text changed.
          DaysLeftDisplay = m_DaysLeft.ToString();
        }
      }

    }

    public string DaysLeftDisplay
    {
      get
      {
        // The text is derived from DaysLeft: -2 gives Expired, 0 gives Expires Today, and 3 gives
        // 3.
        if(DaysLeft < 0)
        {
          return "Expired";
        }
        if(DaysLeft == 0)
        {
          return "Expires Today";
        }
        return DaysLeft.ToString();
      }
     
      set
      {
        NotifyPropertyChanged("DaysLeftDisplay");
      }
    }

    public bool Sensor
    {
      get
      {
        return m_Sensor;
      }
      set
      {
        if (m_Sensor != value)
        {
          m_Sensor = value;
          NotifyPropertyChanged("Sensor");
        }
      }
    }

    public Visibility ReagentsDefined
    {
      get
      {
        return m_ReagentsDefined;
      }
      set
      {
        if (m_ReagentsDefined != value)
        {
          m_ReagentsDefined = value;
          NotifyPropertyChanged("ReagentsDefined");
        }
      }
    }

    public bool Alert
    {
      get
      {
        return m_Alert;
      }
      set
      {
        if (m_Alert != value)
        {
          m_Alert = value;
          NotifyPropertyChanged("Alert");
          // The side effects run only when Alert changes. True shows the icon and uses the error
          // brush; false hides the icon and uses black.
          ShowIcon = value ? Visibility.Visible : Visibility.Hidden;
          ForegroundBrush = GetForegroundBrush(value);
        }
      }
    }

    public Visibility ShowIcon
    {
      get
      {
        return m_ShowIcon;
      }
      set
      {
        if (m_ShowIcon != value)
        {
          m_ShowIcon = value;
          NotifyPropertyChanged("ShowIcon");
        }
      }
    }

    public string AlertMsg
    {
      get
      {
        return m_AlertMsg;
      }
      set
      {
        if (m_AlertMsg != value)
        {
          m_AlertMsg = value;
          NotifyPropertyChanged("AlertMsg");
        }
      }
    }

    public string Content
    {
      get
      {
        return m_Content;
      }
      set
      {
        if (m_Content != value)
        {
          m_Content = value;
          NotifyPropertyChanged("Content");
        }
      }
    }

    /// <summary>
    /// Gets or sets the foreground brush property.
    /// </summary>
    public SolidColorBrush ForegroundBrush
    {
      get
      {
        return m_ForegroundBrush;
      }
      set
      {
        if (m_ForegroundBrush != value)
        {
          m_ForegroundBrush = value;
          NotifyPropertyChanged("ForegroundBrush");
        }
      }
    }

    /// <summary>
    /// Gets or sets the background brush property.
    /// </summary>
    public SolidColorBrush BackgroundBrush
    {
      get
      {
        return m_BackgroundColor;
      }
      set
      {
        if (m_BackgroundColor != value)
        {
          m_BackgroundColor = value;
          NotifyPropertyChanged("BackgroundBrush");
        }
      }
    }

    /// <summary>
    /// Gets or sets the icon property.
    /// </summary>
    public BitmapImage Icon
    {
      get
      {
        return m_Icon;
      }
      set
      {
        if (m_Icon != value)
        {
          m_Icon = value;
          NotifyPropertyChanged("Icon");
        }
      }
    }

    /// <summary>
    /// Gets or sets the font size property.
    /// </summary>
    public int FontSize
    {
      get
      {
        return m_FontSize;
      }
      set
      {
        if (m_FontSize != value)
        {
          m_FontSize = value;
          NotifyPropertyChanged("FontSize");
        }
      }
    }

    public int Thickness
    {
      get
      {
        return m_Thickness;
      }
      set
      {
        if (m_Thickness != value)
        {
          m_Thickness = value;
          NotifyPropertyChanged("Thickness");
        }
      }
    }

    /// <summary>
    /// Sets the data shown in a default manner
    /// </summary>
    public void SetDefaults(BottleMonitor bm, StateType sensorState)
    {
      // Can be called repeatedly to combine several bottle records into one item. Alert is only
      // ever raised here, never cleared, so only Reset lowers it.
      Barcode barcodeInfo = null;
      BottleClassType bctType;
      Bottle bottle = null;
      int daysBeforeExpireAlert = 0;

      try
      {
        bctType = bm.BottleTypeInfo.Type;

        // Fetch the number of days before expiration we want to trigger a message
        bottle = GuiClientControl.SysConfig.InstrumentGuiInfo.GetBottleByType(bctType.ToString());
        daysBeforeExpireAlert = bottle.DaysBeforeExpireAlert;

        // Keeps the smallest runs-left, with 0 counting as unset. A current 5 and a bottle with 3
        // give 3, and a later bottle with 7 leaves 3; a current 0 is replaced by whatever the
        // bottle reports.
        if (this.RunsLeft == 0 || this.RunsLeft > bm.RunsLeft)
          this.RunsLeft = bm.RunsLeft;

        if (this.RunsAlertLimit == 0 || this.RunsAlertLimit > bm.RunsAlertLimit)
          this.RunsAlertLimit = bm.RunsAlertLimit;

        // A state other than RfidBlockStage5 raises the alert unless the bottle overrides sensor
        // failure. Sensor, on the next line, is set from the state alone.
        if( sensorState != StateType.RfidBlockStage5 && bm.OverrideSensorFailure == false )
        {
          this.Alert = true;
        }

        this.Sensor = !(sensorState == StateType.RfidBlockStage5);

        // Alerts at or under the limit, e.g. 3 runs with a limit of 5; 0 runs with a limit of 0
        // also alerts.
        if (this.RunsLeft <= this.RunsAlertLimit)
        {
          Alert = true;
        }

        // Returning inside try still runs the finally block, so the waste, missing-barcode and
        // undefined-reagent cases also get a message.
        if (bm.BottleTypeInfo.Type == TalviTo.Gen3.Database.BottleClassType.Waste)
        {
          //Waste bottle has no barcode so we are done.
          return;
        }

        barcodeInfo = bm.BarcodeInfo;

        if (barcodeInfo == null)
          return;
     
        if (barcodeInfo.IsValid == ValidateBarcodeType.ReagentsNotDefined)
        {
          ReagentsDefined = Visibility.Hidden;
          this.Alert = true;
          return;
        }

        // Days left rounds up. An expiry 36 hours away gives 1.5, which becomes 2. An expiry 2
        // hours past gives about -0.08, which becomes 0, so a bottle that expired earlier today
        // counts as 0 days.
        TimeSpan expiration = barcodeInfo.ExpirationDate - DateTime.Now;
        int thisDays = (int)Math.Ceiling(expiration.TotalDays);

        // An empty ExpirationDate marks the first barcoded bottle since Reset. The expiration
        // tracker starts at this barcode's date, and the days and runs trackers start at 9999 so
        // the minimum checks below take the real values.
        if (string.IsNullOrEmpty(ExpirationDate))
        {
          m_ExpirationTracker = barcodeInfo.ExpirationDate;
          m_DaysLeftTracker = 9999;
          m_RunsLeftTracker = 9999;
        }

        if (m_DaysLeftTracker > thisDays)
          m_DaysLeftTracker = thisDays;

        if (m_RunsLeftTracker > this.RunsLeft)
          m_RunsLeftTracker = this.RunsLeft;

        // A reagent's open-life limit can end before the printed date. With a limit of 30 days and
        // a bottle replaced 28 days ago, the result is 2 days, i.e. now plus 2 days. If that is on
        // or before the tracked date, it becomes the tracked expiration and days-left.
        if (bm.BottleTypeInfo.Type == BottleClassType.Reagents)
        {
          int daysExpireFromFirstUse = bm.LifeTimeDaysLimit - bm.DaysSinceReplaced;
          DateTime expireFromFirstUse = DateTime.Now + TimeSpan.FromDays(daysExpireFromFirstUse);
          if (expireFromFirstUse <= m_ExpirationTracker)
          {
            m_bctTracker = bm.BottleTypeInfo.Type;
            m_ExpirationTracker = expireFromFirstUse;
            m_DaysLeftTracker = daysExpireFromFirstUse;
          }
        }

        // The barcode date wins only if it is no later than the tracked date, so the
        // ReagentsExpired alert here applies only when the barcode date is the governing one.
        if (barcodeInfo.ExpirationDate <= m_ExpirationTracker)
        {
          m_bctTracker = bm.BottleTypeInfo.Type;
          m_ExpirationTracker = barcodeInfo.ExpirationDate;
          m_DaysLeftTracker = (int)Math.Ceiling(expiration.TotalDays);

          if (barcodeInfo.IsValid == ValidateBarcodeType.ReagentsExpired)
          {
            this.Alert = true;
          }
        }

        this.ExpirationDate = m_ExpirationTracker.ToShortDateString();
        this.DaysLeft = m_DaysLeftTracker;

        // Alerts on negative days or inside the warning window: with a window of 7, days 5 alerts
        // and days 9 does not. SetupBottleMessage chooses its branch with the same window test.
        if (m_DaysLeft < 0)
        {
          this.Alert = true;
        }

        if( ( m_DaysLeft >= 0 ) && ( m_DaysLeft <= daysBeforeExpireAlert ) )
        {
          this.Alert = true;
        }
      }
      finally
      {
        // Runs on every exit, including early returns; an exception from the try still propagates
        // after the message is set up.
        SetupBottleMessage(bm, sensorState);
      }
    }

    /// <summary>
    /// Setup the message given bottle state info
    /// </summary>
    /// <param name="bm">The bottle monitoring object</param>
    public void SetupBottleMessage(BottleMonitor bm, StateType sensorState)
    {
      // Picks the message from the state SetDefaults left behind (RunsLeft, m_DaysLeft and the
      // trackers), so its result depends on SetDefaults having run for the same bottle. Content is
      // the only property it changes.
      WorkflowType workflow = WorkflowType.Gen3Run;
      string[] formatList = null;
      MessageID msg;

      if (bm.BottleTypeInfo.Type == BottleClassType.Waste)
      {
        // For waste, 0 runs means full, 1 up to the alert limit means over limit, and anything
        // higher shows the count. With a limit of 5, 3 runs gives WasteRunsOverLimit and 8 runs
        // gives the value message with 8.
        if (m_RunsLeft == 0)
        {
          msg = MessageID.WasteRunsFull;
          formatList = null;
        }
        else if ( (m_RunsLeft > 0) && (m_RunsLeft <= m_RunsAlertLimit ))
        {
          msg = MessageID.WasteRunsOverLimit;
          formatList = null;
        }
        else
        {
          msg = MessageID.WasteRunsLeftValue;
          formatList = new string[] { this.RunsLeft.ToString() };
        }

        // For waste, whenever the state is not RfidBlockStage5, the sensor error replaces every
        // runs message, whatever OverrideSensorFailure says.
        if(sensorState != StateType.RfidBlockStage5)
        {
          msg = MessageID.WasteReagentSensorError;
          formatList = null;
        }

        Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), formatList);
        return;
      }

      BottleClassType bctType = bm.BottleTypeInfo.Type;
      Bottle bottle = GuiClientControl.SysConfig.InstrumentGuiInfo.GetBottleByType(bctType.ToString());
      int daysBeforeExpireAlert = bottle.DaysBeforeExpireAlert;
      int daysLeft = this.m_DaysLeft;
      int formattedDaysLeft;

      if (bm.BarcodeInfo != null && bm.BarcodeInfo.IsValid == ValidateBarcodeType.ReagentsNotDefined)
      {
        msg = MessageID.ReagentNotDefined;
        formatList = null;
        Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), formatList);
      }
      else
      {
        msg = MessageID.RunsLeftAndExpiration;
        // The default arguments are the runs tracker, the tracked expiration date, and days left
        // clamped at 0, so an expired bottle shows 0 rather than a negative count.
        formattedDaysLeft = ((daysLeft < 0) ? 0 : daysLeft);
        formatList = new string[] { this.m_RunsLeftTracker.ToString(), this.m_ExpirationTracker.ToShortDateString(), formattedDaysLeft.ToString() };

        // With no runs tracked, Content is rewritten only when RunsLeft is also 0 or less.
        // Otherwise it keeps its previous text unless the sensor block below replaces it.
        if (m_RunsLeftTracker <= 0)
        {
          if (this.RunsLeft <= 0)
          {
            if (bctType == BottleClassType.StandardSample)
            {
              msg = MessageID.SampleNoRunsLeft;
            }

            if (bctType == BottleClassType.Wash)
            {
              msg = MessageID.WashNoRunsLeft;
            }

            if (bctType == BottleClassType.Reagents)
            {
              msg = MessageID.ReagentNoRunsLeft;
            }
            Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), null);
          }
          //msg stays as RunsLeftAndExpiration
        }
        //Note: this logic should match exactly to the alert flag (<see cref="BottleItem::SetDefaults"/>)
        else if ((m_DaysLeft >= 0) && (m_DaysLeft <= daysBeforeExpireAlert) && (m_RunsLeftTracker >= 1))
        {
          // Inside the warning window, day 1 with run 1 gives LastRunAndLastDay. Days 5 with 10
          // runs matches no case and keeps RunsLeftAndExpiration.
          if (daysLeft == 1 && m_RunsLeftTracker == 1)
          {
            msg = MessageID.LastRunAndLastDay;
          }
          else if (daysLeft == 1 && m_RunsLeftTracker > 1)
          {
            msg = MessageID.LastDay;
          }
          else if (daysLeft > 1 && m_RunsLeftTracker == 1)
          {
            msg = MessageID.LastRun;
          }
          else if (daysLeft == 0 && m_RunsLeftTracker == 1)
          {
            msg = MessageID.ExpiresTodayLastRun;
          }
          else if (daysLeft == 0 && m_RunsLeftTracker > 1)
          {
            msg = MessageID.ExpiresTodayNotLastRun;
          }
          Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), formatList);
        }
        else if (m_DaysLeft > daysBeforeExpireAlert && m_RunsLeftTracker > 1)
        {
          msg = MessageID.RunsLeftAndExpiration;
          Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), formatList);
        }
        else if (m_DaysLeft > daysBeforeExpireAlert && m_RunsLeftTracker == 1)
        {
          msg = MessageID.LastRun;
          Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), formatList);
        }
        else
        {
          // Reached only when days left is negative. Stability expiry takes precedence; next, a
          // barcode-expired status picks a message by bottle type; otherwise the default message
          // is kept.
          if (GuiClientControl.IsBottleStabilityExpired(bm))
          {
            msg = MessageID.BottleStabilityExpired;
          }
          else if (bm.BarcodeInfo != null && bm.BarcodeInfo.IsValid == ValidateBarcodeType.ReagentsExpired)
          {
            msg = MessageID.ReagentExpired;
            if (bctType == BottleClassType.StandardSample)
            {
              msg = MessageID.SampleExpired;
            }
            if (bctType == BottleClassType.Wash)
            {
              msg = MessageID.WashExpired;
            }
            if (bctType == BottleClassType.Reagents)
            {
              msg = MessageID.ReagentBottleExpired;
            }
          }
          Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), formatList);
        }
      }

      // A sensor failure without override replaces whatever Content was chosen above. For bottle
      // types other than sample, wash and reagents, msg keeps its earlier value but is formatted
      // without arguments.
      if (sensorState != StateType.RfidBlockStage5 && bm.OverrideSensorFailure == false)
      {
        if(bctType == BottleClassType.StandardSample)
        {
          msg = MessageID.BottleSampleSensorWarning;
        }

        if(bctType == BottleClassType.Wash)
        {
          msg = MessageID.BottleWashSensorWarning;
        }
        if(bctType == BottleClassType.Reagents)
        {
          msg = MessageID.BottleReagentSensorWarning;
        }

        Content = GuiClientControl.StringResources.GetText(workflow, msg.ToString(), null);
      }
    }
  }
}
