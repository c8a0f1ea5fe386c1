/*
 * Plain carrier for one worker task's inputs and results: the runs to process, a drive path, the
 * worker and download kinds, and a success flag with error text and code. It has no behaviour, and
 * every property can be set freely.
 */
using System;
using System.Collections.Generic;
using TalviTo.Gen3.Core;
using Gen3Gui.Windows;

namespace Gen3Gui {
    public class WorkerItem {
        #region Constructors
#pragma warning disable 1591
        public WorkerItem() {
        }
#pragma warning restore 1591
        #endregion

        #region Properties
        public List<RunItem> Data { get; set; }
        public String DrivePath { get; set; }
        public bool Result { get; set; }
        public String Error { get; set; }
        public String ErrorCode { get; set; }
        public DownloadDataWindow.DownloadLoadType DownloadLoadType { get; set; }
        public WorkerWindow.WorkerType WorkerType { get; set; }
        #endregion
    }
}
