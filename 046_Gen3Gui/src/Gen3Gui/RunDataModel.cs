using System.Collections.ObjectModel;
using static Gen3Gui.GuiClientControl;
using TalviTo.Gen3.Core;

namespace Gen3Gui
{
    /// <summary>
    /// Defines the data model for the Gen3List
    /// </summary>
    public class RunDataModel
    {

        /// <summary>
        /// Observable list of run items
        /// </summary>
        public ObservableCollection<RunItem> Runs { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public RunDataModel()
        {
            // Created once and only replaceable from inside this class, so bindings and the
            // collection synchronization registered on this instance stay valid.
            Runs = new ObservableCollection<RunItem>();
        }

    }
}
