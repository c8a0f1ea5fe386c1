/*
 * Loads a pair of bitmap images for a button from application resources, keyed by an icon kind,
 * and exposes them as bindable properties. Resource keys are built from the enum member's name;
 * for example, Help looks up "HelpIconUp" and "HelpIconDown". Instances come only from
 * CreateNewItem, because the constructor is private.
 */
namespace Gen3Gui
{
    using System;
    using System.Windows;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Stores button images for enabled state 
    /// and down state of the icon
    /// </summary>
    public class ButtonImageItem : ObservableObject
    {
        /// <summary>
        /// Each member name forms part of two resource keys, so renaming a member changes which
        /// resources it needs.
        /// </summary>
        public enum IconType
        {
            InitiateRun,
            DownloadData,
            Administration,
            DownloadResults,
            DownloadLogs,
            ReagentsWaste,
            UploadCodeSet,
            Configuration,
            SystemInfo,
            ServiceTool,
            SoftwareUpdate,
            EmptyWaste,
            ChangeReagents,
            Explorer,
            Imaging,
            Parameters,
            ChangeReagentElution,
            ChangeReagentCleaning,
            ChangeReagentImmobilization,
            ChangeReagentWaste,
            Help,
            HelpDoc,
            RemoteSetup,
            PowerOff,
            CriticalSystemError,
            DeleteRuns
        };

        private BitmapImage m_ButtonUpImage { get; set; }

        private BitmapImage m_ButtonDownImage { get; set; }

        // Stores the enabled state icon
        private BitmapImage m_ButtonUpIcon { get; set; }

        // Stores the down state icon.
        private BitmapImage m_ButtonDownIcon { get; set; }

        private ButtonImageItem(IconType it)
        {
            try
            {
                string upIcon = string.Format("{0}IconUp", it);
                string downIcon = string.Format("{0}IconDown", it);
                
                // FindResource throws if a key is missing. Both lookups share one try, so a
                // missing up icon also skips the down lookup, and a missing key leaves its
                // property null instead of failing construction.
                m_ButtonUpIcon = (BitmapImage)System.Windows.Application.Current.FindResource(upIcon);
                m_ButtonDownIcon = (BitmapImage)System.Windows.Application.Current.FindResource(downIcon);
            }
            catch (Exception) { }
        }

        public static ButtonImageItem CreateNewItem(IconType it)
        {
            return new ButtonImageItem(it);
        }

        // Used when the cursor is over the button or out of the boundaries.
        public BitmapImage ButtonUpIcon
        {
            get
            {
                return m_ButtonUpIcon;
            }

            set
            {
                // This compares references, so assigning the same image again raises no change
                // notification.
                if (m_ButtonUpIcon != value)
                {
                    m_ButtonUpIcon = value;
                    NotifyPropertyChanged("ButtonUpIcon");
                }
            }
        }

        // Used when the button is down.
        public BitmapImage ButtonDownIcon
        {
            get
            {
                return m_ButtonDownIcon;
            }

            set
            {
                if (m_ButtonDownIcon != value)
                {
                    m_ButtonDownIcon = value;
                    NotifyPropertyChanged("ButtonDownIcon");
                }
            }
        }
    }
}
