using TalviTo.Gen3.Services.SampleTrackingMgr;
using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;
using BottleClassType = TalviTo.Gen3.Database.BottleClassType;
using System.Collections.ObjectModel;

namespace Gen3Gui
{
    /// <summary>
    /// Defines the data model for the progress run list view
    /// </summary>
    public class ProgessDataModel
    {
        /// <summary>
        /// Observable list of date items
        /// </summary>
        public ObservableCollection<ProgressItem> Runs { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgessDataModel()
        {
            Runs = new ObservableCollection<ProgressItem>();
        }
    }

    /// <summary>
    /// Defines the data elements for the progress bar
    /// This class updates the binding of the progress bar
    /// </summary>
    public class ProgressItem : ObservableObject
    {
        private int m_Minimum;
        private int m_Maximum;
        private int m_RunsLeft;
        private int m_Progress;
        private string m_ExpirationDate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="progressStart">Initial maximum number of samples plus one for overhead</param>
        private ProgressItem(int progressStart)
        {
            // Progress is not set by Reset, so a new item starts at 0.
            Reset(progressStart);
        }

        public static ProgressItem CreateNewDataItem(int progressStart)
        {
            return new ProgressItem(progressStart);
        }

        public string ExpirationDate
        {
            get { return m_ExpirationDate; }
            set
            {
                if (m_ExpirationDate != value)
                {
                    m_ExpirationDate = value;
                    NotifyPropertyChanged("ExpirationDate");
                }
            }
        }

        /// <summary>
        /// The minimum value of the progress bar
        /// </summary>
        public int Minimum
        {
            get { return m_Minimum; }
            set
            {
                if (m_Minimum != value)
                {
                    m_Minimum = value;
                    NotifyPropertyChanged("Minimum");
                }
            }
        }

        /// <summary>
        /// The maximum value of the progress bar
        /// </summary>
        public int Maximum
        {
            get { return m_Maximum; }
            set
            {
                if (m_Maximum != value)
                {
                    m_Maximum = value;
                    NotifyPropertyChanged("Maximum");
                }
            }
        }

        /// <summary>
        /// The number of usable runs left on the cartridge
        /// </summary>
        public int RunsLeft
        {
            get { return m_RunsLeft; }
            set
            {
                if (m_RunsLeft != value)
                {
                    m_RunsLeft = value;
                    NotifyPropertyChanged("RunsLeft");
                }
            }
        }

        /// <summary>
        /// The progress of the progress bar
        /// </summary>
        public int Progress
        {
            get { return m_Progress; }
            set
            {
                if (m_Progress != value)
                {
                    m_Progress = value;
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Updates the progress to the initial state
        /// </summary>
        /// <param name="progressStart">Initial maximum number of samples plus one for overhead</param>
        public void Reset(int progressStart)
        {
            Minimum = 0;
            // The bar range is always 0 to 100. progressStart only sets RunsLeft.
            Maximum = 100;
            RunsLeft = progressStart;
        }

        /// <summary>
        /// This method override the runs left with one for the valid bottle in Failed Sensor Map state
        /// It is used to handle the valid bottle when the max runs count is less than 
        /// one run away from consumption limit.
        /// </summary>
        /// <param name="bm">bottle monitors</param>
        public void OverrideRunsLeft(BottleMonitor bm)
        {
            // no need for Single scan cartridge
            if (bm.BottleTypeInfo.Type == BottleClassType.SingleScan) return;

            // no need if sensor failure is not override
            if (!bm.OverrideSensorFailure) return;

            // override the remaining count with one if it should remain less than 1 from start scan.
            if (RunsLeft == 0)  
            {
                // Only exactly 0 is raised to 1. Negative values are left unchanged, and Progress
                // is set to 1 along with it.
                RunsLeft = 1;
                Progress = 1;
            }
        }
    }
}
