/*
 * Mutable data holder for one scan action event, used for status and alert posts. A new instance
 * starts with fixed defaults, and Clear restores the same defaults. Clone goes through a private
 * copy constructor that copies each of the thirteen fields. Set fills the cartridge date and ID
 * from a cartridge tag.
 */
using System;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Container class for all data associated with a ScanAction event.
    /// </summary>
    public class NanoScanActionInfo : ICloneable
    {
        /// <summary>
        /// Cleared by the defaults; the properties let callers mark the event as handled.
        /// </summary>
        private bool m_Processed;
        private NanoScanPriorityType m_PriorityType;
        private NanoScanActionType m_ActionType;
        private NanoScanReasonType m_ReasonType;
        private NanoScanEventLevel m_EventLevel;
        private NanoScanEventState m_EventState;
        private string m_Message;
        private string m_Details;
        private string m_CartridgeDate;
        private string m_CartridgeID;
        /// <summary>
        /// Stage and lane positions default to -1.
        /// </summary>
        private int m_StagePosition;
        private string m_SampleID;
        private int m_LanePosition;

        #region CONSTRUCTORS

        public NanoScanActionInfo()
        {
            InitializeDefaults();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="info"></param>
        private NanoScanActionInfo(NanoScanActionInfo info)
        {
            // Copies field by field, so reference fields such as the strings are shared with the
            // source.
            m_Processed = info.m_Processed;
            m_Message = info.m_Message;
            m_Details = info.m_Details;

            m_PriorityType = info.m_PriorityType;
            m_ActionType = info.m_ActionType;
            m_ReasonType = info.m_ReasonType;
            m_EventLevel = info.m_EventLevel;
            m_EventState = info.m_EventState;

            m_CartridgeDate = info.m_CartridgeDate;
            m_CartridgeID = info.m_CartridgeID;

            m_StagePosition = info.m_StagePosition;
            m_SampleID = info.m_SampleID;
            m_LanePosition = info.m_LanePosition;
        }

        /// <summary>
        /// Provides a copy of the current ScanActionInfo instance.
        /// </summary>
        /// <returns></returns>
        public Object Clone()
        {
            // Returns object as ICloneable requires; callers cast the result back to
            // NanoScanActionInfo.
            return (new NanoScanActionInfo(this));
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Indicates if the corresponding event has been processed.
        /// </summary>
        public bool Processed { get { return m_Processed; } set { m_Processed = value; } }

        public NanoScanPriorityType PriorityType { get { return m_PriorityType; } set { m_PriorityType = value; } }
        public NanoScanActionType ActionType { get { return m_ActionType; } set { m_ActionType = value; } }
        public NanoScanReasonType ReasonType { get { return m_ReasonType; } set { m_ReasonType = value; } }
        public NanoScanEventLevel EventLevel { get { return m_EventLevel; } set { m_EventLevel = value; } }
        public NanoScanEventState EventState { get { return m_EventState; } set { m_EventState = value; } }

        public string Message { get { return m_Message; } set { m_Message = value; } }
        public string Details { get { return m_Details; } set { m_Details = value; } }

        public int StagePosition { get { return m_StagePosition; } set { m_StagePosition = value; } }
        public int LanePosition { get { return m_LanePosition; } set { m_LanePosition = value; } }
        public string CartridgeID { get { return m_CartridgeID; } set { m_CartridgeID = value; } }
        public string SampleID { get { return m_SampleID; } set { m_SampleID = value; } }
        public string CartridgeDate { get { return m_CartridgeDate; } set { m_CartridgeDate = value; } }

        #endregion

        #region METHODS

        /// <summary>
        /// Defaults are Normal priority, None action and reason, Cartridge level, Complete state,
        /// null strings and -1 positions.
        /// </summary>
        private void InitializeDefaults()
        {
            m_Processed = false;
            m_PriorityType = NanoScanPriorityType.Normal;
            m_ActionType = NanoScanActionType.None;
            m_ReasonType = NanoScanReasonType.None;
            m_EventLevel = NanoScanEventLevel.Cartridge;
            m_EventState = NanoScanEventState.Complete;
            m_Message = null;
            m_Details = null;

            m_CartridgeDate = null;
            m_CartridgeID = null;

            m_StagePosition = -1;
            m_SampleID = null;
            m_LanePosition = -1;
        }

        public void Clear()
        {
            // Resets every field to the defaults that the public constructor sets.
            InitializeDefaults();
        }

        public void Set(ICartridgeTag tag)
        {
            // The date is stored as the text produced by ToString(), and the tag must not be null.
            m_CartridgeDate = tag.Date.ToString();
            m_CartridgeID = tag.CartridgeID;
        }

        #endregion
    }
}
