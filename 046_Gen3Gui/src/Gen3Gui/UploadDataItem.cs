/*
 * Holds an upload's file names and drive path, with its result flag and error text.
 */
using System.Collections.ObjectModel;

namespace Gen3Gui
{
    public class UploadDataItem
    {
        public ObservableCollection<string> Files { get; set; }
        public string DrivePath { get; set; }
        public bool Result { get; set; }
        public string Error { get; set; }
    }

}
