namespace EvnoLiaActivities.Imaging
{
    using System;
    using System.Activities;
    using System.Collections.Generic;
    using TalviTo.Imaging;
    using EvnoLiaActivities.General;
    using System.Activities.Tracking;
    using TalviTo.IO;
    using System.IO;

    public sealed class Acquire : EvnoLiaNativeActivity
    {
        public Acquire()
        {
            DeviceIndexRequired = false;
        }

        /// <summary>
        /// Tracking message builder for communicating 
        /// acquired image URI.
        /// </summary>
        /// <param name="File"></param>
        /// <returns></returns>
        internal CustomTrackingRecord ImageMsg(string File)
        {
            return new CustomTrackingRecord("Image")
            {
                Data = { { "Image", File } }
            };
        }

        /// <summary>
        /// Output a tracking record with the image for display by the FormMonitor
        /// </summary>
        /// <param name="File">Image file</param>
        internal void OutputImage(string File)
        {
            // Null or empty file names produce no "Image" tracking record.
            if (!string.IsNullOrEmpty(File))
                _Context.Track(ImageMsg(File));
        }
        /// <summary>
        /// Gets or sets ZPosition to use during product capture.
        /// </summary>
        [RequiredArgument]
        public InArgument<double> ZPosition { get; set; }

        /// <summary>
        /// Gets or sets the workflow iteration number
        /// </summary>
        public InArgument<int> Iteration { get; set; }
        
        /// <summary>
        /// Acquire Workflow Activity Implementation
        /// </summary>
        /// <param name="context"></param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                base.OutputStatus(ActivityInfo());
                NanoCoordinate coordinate = new NanoCoordinate();
                // Only Z is set here from the argument.
                coordinate.Z = ZPosition.Get(_Context);

                // Capture an FOV with the configured channels
                IList<TalviTo.DigitalAnalyzer.SC2.NanoChannelParams> imagingChannels = General.MetaData.GetImagingChannelParams();
                string outputFile = ImagingController.Instance.CaptureFov(coordinate, null, imagingChannels);
                // The ID extension is checked only after the capture. If it is missing, the
                // capture has already happened and the exception below is thrown with the file
                // left under its captured name.
                if (_Context.GetExtension<WorkflowIDExtension>() != null)
                {
                    // Rename the file with the ID so it is not overwritten on the next cycle
                    outputFile = RenameFile(Iteration.Get(_Context), outputFile, _Context.GetExtension<WorkflowIDExtension>().ID);
                    base.OutputStatus("Acquired Image: " + outputFile);
                    OutputImage(outputFile);
                }
                else
                {
                    throw new Exception("Invalid Workflow ID Extension");
                }
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }

        /// <summary>
        /// Add ID and iteration to filename
        /// </summary>
        /// <param name="Iterator"></param>
        /// <param name="fileName"></param>
        /// <param name="RunID"></param>
        /// <returns></returns>
        private string RenameFile(int Iterator, string fileName, string RunID)
        {
            string newName = fileName;
            FileInfo File = new FileInfo(fileName);

            // The captured name must contain '-'. Otherwise IndexOf returns -1 and Substring
            // throws. Everything from the first '-' up to the extension is dropped, for example
            // "C:\img\fov-0001.tif" with RunID "R1", Iterator 3 becomes "C:\img\R1_3_fov.tif".
            newName = File.DirectoryName + "\\" + RunID + "_" + Iterator + "_" + File.Name.Substring(0, File.Name.IndexOf("-")) + File.Extension;
            // File.Move throws if newName already exists, for example when the same ID and
            // iteration repeat.
            System.IO.File.Move(fileName, newName);

            return newName;
        }
    }
}
