// Stands in for TalviTo.Gen3.Services.DatabaseProvider of 001_TalviToGen3, which is left out of the build
// (cannot compile: written against another revision of the SampleTrackingMgr contracts). Only the members the
// analysis pipeline calls (NanoAnalysisController.GetRLFDocument). It holds no client of the database service,
// so it finds no code set or document and says so in Error; the pipeline then reports the RLF as missing.
using System.IO;

namespace TalviTo.Gen3.Services
{
    public class DatabaseProvider
    {
        private string m_Error = "No connection to the database service.";

        public string Error
        {
            get { return m_Error; }
        }

        public SampleTrackingMgr.CodeSet GetCodeSet(string name)
        {
            m_Error = string.Format("Code set {0}: no connection to the database service.", name);
            return null;
        }

        public Stream OpenDocument(int docID)
        {
            m_Error = string.Format("Document {0}: no connection to the database service.", docID);
            return null;
        }
    }
}

namespace TalviTo.Gen3.Services.SampleTrackingMgr
{
    // The code set record the database service returns (as 003's TalviTo.Gen3.Database.CodeSet): DocumentID links the RLF document.
    public class CodeSet
    {
        public int DocumentID { get; set; }
    }
}
