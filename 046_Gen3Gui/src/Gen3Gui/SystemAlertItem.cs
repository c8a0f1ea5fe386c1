namespace Gen3Gui
{
  using System.Windows.Controls;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Threading;
  using TalviTo.Gen3.Services.WorkflowMgr;
  using System.Windows.Media.Imaging;
  


  ///------------------------------------------------------------------------------------------------
  /// <summary>
  ///   A GUI item that represents realtime system alert.</summary>
  ///------------------------------------------------------------------------------------------------
  public class SystemAlertItem : ObservableObject
  {
    /// <summary>
    ///   Constructor for the SystemAlertItem class.</summary>
    private SystemAlertItem()
    {
      // Reset runs before the icon is loaded. Reset never touches Icon or BackgroundBrush, so the
      // loaded icon survives later Reset calls.
      Reset();
      // FindResource throws if "AlertImage" is missing, and the cast throws if it is not a
      // BitmapImage. Application.Current must exist with its resources loaded before any item is
      // created.
      m_Icon = (BitmapImage)Application.Current.FindResource("AlertImage");
    }

    /// <summary>
    ///   Creates a new system alert item.</summary>
    public static SystemAlertItem CreateNewSystemAlertItem()
    {
      return new SystemAlertItem();
    }

    /// <summary>
    ///   Gets the foreground brush.</summary>
    /// <param name="isAlert"> true if this was an alert.</param>
    public static SolidColorBrush GetForegroundBrush(bool isAlert)
    {
      if (isAlert)
      {
        return (SolidColorBrush)Application.Current.FindResource("TalviToErrorBrush");
      }

      return (SolidColorBrush)Application.Current.FindResource("TalviToForegroundBrush");
    }

    /// <summary>
    ///   Resets this system alert item.</summary>
    public void Reset()
    {
      Title = string.Empty;
      Content = string.Empty;
      Alert = false;
      m_SysAlertData = null;
      // Alert = false raises nothing when m_Alert is already false, for example on a fresh item.
      // ShowIcon and ForegroundBrush are therefore set directly so they always match a non-alert
      // state after Reset.
      ShowIcon = Visibility.Hidden;
      ForegroundBrush = GetForegroundBrush(false);

    }
    public EventDataType SysAlertData { get { return m_SysAlertData; } set { m_SysAlertData = value; } }
    /// <summary>
    ///  Property Alert determines whether or not this is an alert.</summary>
    public bool Alert
    {
      get
      {
        return m_Alert;
      }
      set
      {
        // Changing Alert also drives ShowIcon and ForegroundBrush. The Alert notification is
        // raised before those two are updated, so a handler reacting to "Alert" still sees the old
        // icon visibility and brush.
        if (m_Alert != value)
        {
          m_Alert = value;
          NotifyPropertyChanged("Alert");
          ShowIcon = value ? Visibility.Visible : Visibility.Hidden;
          ForegroundBrush = GetForegroundBrush(value);

        }
      }
    }

    /// <summary>
    ///   Property ShowIcon determines whether or not to show the alert icon.</summary>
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

    /// <summary>
    ///   Property Title represents the System Alert Title</summary>
    public string Title
    {
      get
      {
        return m_Title;
      }
      set
      {
        // String != compares values, so setting the same text raises no notification. Null and
        // empty count as different values.
        if (m_Title != value)
        {
          m_Title = value;
          NotifyPropertyChanged("Title");
        }
      }
    }

    /// <summary>
    ///   Property Content represents the System Alert Content</summary>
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
    ///   Property ForegroundBrush represents the ForeGroundBrush of the System Alert Item</summary>
    public SolidColorBrush ForegroundBrush
    {
      get
      {
        return m_ForegroundBrush;
      }
      set
      {
        // Brushes compare by reference, so a new brush instance with the same colour still raises
        // a notification.
        if (m_ForegroundBrush != value)
        {
          m_ForegroundBrush = value;
          NotifyPropertyChanged("ForegroundBrush");
        }
      }
    }

    /// <summary>
    ///   Property BackgroundBrush represents the BackgroundBrush of the System Alert Item</summary>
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
    ///   Property Icon represents the Icon of the system alert item</summary>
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

    ///ShowIcon
    private Visibility m_ShowIcon;

    /// ForegroundBrush
    private SolidColorBrush m_ForegroundBrush;

    private SolidColorBrush m_BackgroundColor;

    /// Icon
    private BitmapImage m_Icon;

    /// Alert
    private bool m_Alert;

    /// Title
    private string m_Title;

    /// Content
    private string m_Content;

    /// SystemAlertItem data
    private EventDataType m_SysAlertData;


  }
}
