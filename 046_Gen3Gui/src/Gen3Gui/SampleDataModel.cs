using System.Collections.ObjectModel;

namespace Gen3Gui
{
    /// <summary>
    /// Defines the data model for the Gen3List
    /// </summary>
    public class SampleDataModel
    {
        /// <summary>
        /// Observable list of run items
        /// </summary>
        public ObservableCollection<SampleItem> Samples { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SampleDataModel()
        {
            // Created once here, so Samples starts empty and is never null; the private setter
            // blocks outside replacement.
            Samples = new ObservableCollection<SampleItem>();
        }
    }
}
