/*
 * Serializable description of a script by ID and name, with its settings as an array of name and
 * value string pairs that each carry their own ID.
 */
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public class ScriptParameter
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        public ScriptParameter() { }

        public ScriptParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }


    [DataContract]
    public class Script
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Nothing here creates the array, so it is null until assigned.
        /// </summary>
        [DataMember]
        public ScriptParameter[] Parameters { get; set; }
    }
}
