using System.Collections.ObjectModel;

namespace Gen3Gui
{
    public class BottleDataModel
    {
        // this will be bound to in the views so we can show the values
        public ObservableCollection<BottleItem> Bottles { get; private set; }

        public BottleDataModel()
        {
            // Created once here; the private setter keeps bindings on this same collection
            // instance.
            Bottles = new ObservableCollection<BottleItem>();           
        }
    }
}
