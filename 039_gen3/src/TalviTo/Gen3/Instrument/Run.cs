/*
 * Describes a run as a serializable record of ID, name, process, user, barcode and script. Card
 * info and sample-tracking status sit in plain fields without DataMember, so they are left out of
 * the serialized form and exist only on the local object. The richest constructor also ties the
 * card info to the run by giving it the run's name.
 */
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public class Run
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ProcessType Process { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Barcode { get; set; }

        [DataMember]
        public Script ScriptInfo { get; set; }

        public Run()
        {
            m_CardInfo = null;
            m_StatusType = Services.SampleTrackingMgr.StatusClassType.None;
        }

        public Run(string name)
        {
            Name = name;
            m_CardInfo = null;
        }

        public Run(string name, Services.SampleTrackingMgr.StatusClassType sct)
        {
            Name = name;
            m_StatusType = sct;
            m_CardInfo = null;
        }

        public Run(string runName, Services.SampleTrackingMgr.StatusClassType sct, int runID, WC.CardInfo ci)
        {
            Name = runName;
            ID = runID;
            m_StatusType = sct;
            // The card info is rebuilt from ci and its Run is then set to runName, so the stored
            // card info names the same run as Name.
            m_CardInfo = new WC.CardInfo(ci);
            m_CardInfo.Run = runName;
        }

        WC.CardInfo m_CardInfo;
        public WC.CardInfo CardInfo
        {
            get { return m_CardInfo; }
            set { m_CardInfo = value; }
        }

        Services.SampleTrackingMgr.StatusClassType m_StatusType;
        public Services.SampleTrackingMgr.StatusClassType StatusType
        {
            get { return m_StatusType; }
            set { m_StatusType = value; }
        }
    }
}
