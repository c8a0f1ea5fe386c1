using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviTo.Gen3.Database;
using WebAppModern;

namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    // The code sets (RLF files) of the database service: by name, and those the samples of a run use.
    public static class CodesetList
    {
        // the code sets picked on the run profile and code set pages, for their selected-RLF download
        public static List<CodeSet> SelectedCodesets = new List<CodeSet>();

        // why the last AddCodeSet failed
        public static string Error { get; private set; }

        public static CodeSet LoadByName(string name)
        {
            CodeSet cs = ServiceLocator.Instance.Database.GetCodeSet(name);
            RunList.HandleDBError();
            return cs;
        }

        public static CodeSet LoadByID(int id)
        {
            CodeSet cs = ServiceLocator.Instance.Database.GetCodeSetByID(id);
            RunList.HandleDBError();
            return cs;
        }

        public static List<CodeSet> LoadAllStatic()
        {
            CodeSet[] codesets = ServiceLocator.Instance.Database.GetCodeSets(AssayFilterType.All, ActiveFilterType.All);
            // an empty table is no error: the page lists none and takes an upload
            if (codesets == null && ServiceLocator.Instance.Database.Error == "No codesets.")
                ServiceLocator.Instance.Database.ResetError();
            RunList.HandleDBError(true);
            // A null result with any other database error still yields an empty list.
            return codesets == null ? new List<CodeSet>() : codesets.ToList();
        }

        // the RLF checked by ServiceLocator (a valid library not yet held), then stored under the code set's name and assay
        public static bool AddCodeSet(Stream file, CodeSet cs)
        {
            // The stream returned by validation, not the uploaded one, is what gets stored.
            Stream valid = ServiceLocator.Instance.ValidateLibraryFile(file, cs);
            if (valid == null)
            {
                Error = ServiceLocator.Instance.Error;
                return false;
            }
            if (!ServiceLocator.Instance.Database.AddCodeSet(valid, cs.AssayInfo.Name, cs.Name))
            {
                Error = ServiceLocator.Instance.Database.Error;
                return false;
            }
            // Error is cleared on success, so it describes only the latest call.
            Error = null;
            return true;
        }

        public static bool UpdateCodeSetAssay(CodeSet cs, string assayName)
        {
            bool b = ServiceLocator.Instance.Database.UpdateCodeSetAssay(cs.Name, assayName);
            RunList.HandleDBError();
            return b;
        }

        public static List<CodeSet> LoadBySelectedRunStatic(Run SelectedRun)
        {
            if (SelectedRun == null || SelectedRun.SampleList == null)
            {
                return new List<CodeSet>();
            }
            // Gives one code set per distinct name, taken from the first sample that uses it, in
            // order of first appearance. Samples without a named code set are skipped.
            return SelectedRun.SampleList.Where(s => s.CodeSetInfo != null && !string.IsNullOrEmpty(s.CodeSetInfo.Name))
                .GroupBy(s => s.CodeSetInfo.Name).Select(g => g.First().CodeSetInfo).ToList();
        }
    }
}
