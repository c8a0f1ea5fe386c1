using TalviTo.Gen3.Database;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;

namespace WebAppModern
{
    // The download pages' files: a run's files of one type, zipped in the web app's temp folder by ServiceLocator.
    public static class FileHandler
    {
        // the zip's path, or null when the files could not be gathered
        public static string DownloadFiles(FileType fileType, Run run, bool rlfSelected)
        {
            return ServiceLocator.Instance.GetArchiveForRunResults(run.Name, fileType, null);
        }
    }
}
