using System.Collections;
using System.Linq;
using TalviTo.Gen3.Database;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;

namespace WebAppModern
{
    // The download pages' files: a run's files of one type, zipped in the web app's temp folder by ServiceLocator.
    public static class FileHandler
    {
        // the zip's path, or null when the files could not be gathered; the run's logs as its system log zip, the RLFs
        // picked on the run profile page by name
        public static string DownloadFiles(FileType fileType, Run run, bool rlfSelected)
        {
            // When RLFs are picked, fileType and run are ignored; the archive is built from the
            // names of the selected codesets.
            if (rlfSelected)
            {
                return ServiceLocator.Instance.GetArchiveForRunResults("", FileType.RLF, TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.SelectedCodesets.Select(c => c.Name).ToList());
            }
            if (fileType == FileType.LOG)
            {
                string tmp = ServiceLocator.GetTmpPath();
                ArrayList files = ServiceLocator.Instance.GetRunArchive(run.Name, tmp);
                // GetRunArchive gives null when the logs could not be gathered, and that null is
                // passed back without archiving.
                return files == null ? null : ServiceLocator.Instance.ArchiveFiles(tmp, run.Name, files, null);
            }
            return ServiceLocator.Instance.GetArchiveForRunResults(run.Name, fileType, null);
        }
    }
}
