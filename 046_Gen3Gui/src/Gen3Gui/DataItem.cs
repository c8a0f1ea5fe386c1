/*
 * Holds one name/value pair for display together with the colour it should be drawn in. Each
 * setter raises a property-change notification only when the new value actually differs. Instances
 * come only from the static factory methods, which start the colour at the application's
 * foreground colour resource. The static MapRunStatusToColor helper gives callers the colour to
 * assign for a run status. The quick-start code-set list is built from these items.
 */
using System;
using System.Windows.Media;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;

namespace Gen3Gui {
    public class DataItem : ObservableObject {
        #region Members
        private Color m_ForegroundColor;
        private String m_Name;
        private String m_Value;
        #endregion

        #region Constructors
        /// <summary>
        /// The colour is read from application resources, so construction needs a running App whose
        /// resources define the foreground colour key; WPF's FindResource throws when the key is
        /// missing.
        /// </summary>
        private DataItem() {
            m_ForegroundColor = (Color)App.Current.FindResource("TalviToForegroundColor");
        }

        private DataItem(String name, String value) {
            m_Name = name; m_Value = value;
            m_ForegroundColor = (Color)App.Current.FindResource("TalviToForegroundColor");
        }

        public static DataItem CreateNewDataItem() {
            return new DataItem();
        }
        
        public static DataItem CreateNewDataItem(String name, String value) {
            return new DataItem(name, value);
        }
        #endregion

        #region Properties
        public String Name { 
            get { return m_Name; }
            set { 
                if(m_Name != value) {
                    m_Name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public String Value { 
            get { return m_Value; }
            set {
                if(m_Value != value) {
                    m_Value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public Color ForegroundColor {
            get { return m_ForegroundColor; }
            set {
                if(m_ForegroundColor != value) {
                    m_ForegroundColor = value;
                    NotifyPropertyChanged("ForegroundColor");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Any of the four error-bearing statuses, whether the run completed or not, yields the
        /// error colour resource; every other status yields the normal foreground colour.
        /// </summary>
        public static Color MapRunStatusToColor(StatusClassType sct) {
            if ((sct == StatusClassType.NotCompletedWithErrorCode) ||
                (sct == StatusClassType.NotCompletedWithError) ||
                (sct == StatusClassType.CompletedWithErrorCode) ||
                (sct == StatusClassType.CompletedWithError)) {
                return (Color)App.Current.FindResource("TalviToErrorColor");
            }
            return (Color)App.Current.FindResource("TalviToForegroundColor");
        }
        #endregion
    }
}
