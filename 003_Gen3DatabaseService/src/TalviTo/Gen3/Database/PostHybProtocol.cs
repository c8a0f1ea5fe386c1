using System.Runtime.Serialization;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Brief summary of file contents/intent:
    /// Contains the Post Hyb Protocol class. The Post Hyb Protocol has a script group,
    /// as well as timing information from previous runs of that protocol.
    /// </summary>
    [DataContract, System.Serializable]
    public class PostHybProtocol
    {
        // TotalTime property
        [DataMember]
        public int TotalTime { get; set; }

        // PostHybScriptFilePath property
        [DataMember]
        public string PostHybScriptFilePath { get; set; }

        // ProtocolScript property
        [DataMember]
        public ScriptGroup ProtocolScript { get; set; }
    }
}
