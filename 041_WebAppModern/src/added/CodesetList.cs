using System.Collections.Generic;
using System.Linq;
using TalviTo.Gen3.Database;

namespace WebAppModern
{
    // The code sets (RLF files) of the database service: by name, and those the samples of a run use.
    public static class CodesetList
    {
        // the code sets picked on the run profile page, for its selected-RLF download
        public static List<CodeSet> SelectedCodesets = new List<CodeSet>();

        public static CodeSet LoadByName(string name)
        {
            CodeSet cs = ServiceLocator.Instance.Database.GetCodeSet(name);
            RunList.HandleDBError();
            return cs;
        }

        public static List<CodeSet> LoadBySelectedRunStatic(Run SelectedRun)
        {
            if (SelectedRun == null || SelectedRun.SampleList == null)
            {
                return new List<CodeSet>();
            }
            return SelectedRun.SampleList.Where(s => s.CodeSetInfo != null && !string.IsNullOrEmpty(s.CodeSetInfo.Name))
                .GroupBy(s => s.CodeSetInfo.Name).Select(g => g.First().CodeSetInfo).ToList();
        }
    }
}
