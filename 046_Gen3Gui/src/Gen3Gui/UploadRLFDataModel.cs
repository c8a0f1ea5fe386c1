/*
 * Holds uploadable items and a drive path, with the upload's result, error text and error code.
 */
using System.Collections.Generic;

namespace Gen3Gui
{
    public class UploadRLFDataModel
    {
        public List<UploadableItem> Data { get; set; }
        public string DrivePath { get; set; }
        public bool Result { get; set; }
        public string Error { get; set; }
        public string ErrorCode { get; set; }
    }

}
