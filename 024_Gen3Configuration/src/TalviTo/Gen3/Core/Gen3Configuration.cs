using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Extensions;

namespace TalviTo.Gen3.Core
{
    /// <summary>
    /// This class encapsulates the configuration information for the wcf web service.
    /// </summary>
    public class WcfService
    {
        #region Private Fields

        private bool m_IsEnabled;
        private bool m_IsSecure;
        private string m_Host;
        private int m_Port;
        private int m_ConnectRetry;

        private Binding m_NetTcpBinding;
        #endregion  // Private Fields

        #region Constructor(s)

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this class. Attributes
        /// missing from the XML keep their defaults (false, null, 0).
        /// </summary>
        public WcfService()
        {
        }

        #endregion  // Constructor(s)

        #region Public Properties
        /// <summary>
        ///  Gets or sets a value indicating whether send progress events using wcf service is enabled
        /// </summary>
        [XmlAttribute(AttributeName = "isEnabled", DataType = "boolean")]
        public bool IsEnabled
        {
            get
            {
                return m_IsEnabled;
            }

            set
            {
                m_IsEnabled = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating whether send progress events using wcf service is secured
        /// </summary>
        [XmlAttribute(AttributeName = "isSecure", DataType = "boolean")]
        public bool IsSecure
        {
            get
            {
                return m_IsSecure;
            }

            set
            {
                m_IsSecure = value;
            }
        }
        /// <summary>
        ///  Gets or sets a value indicating the host url of wcf service
        /// </summary>
        [XmlAttribute(AttributeName = "host", DataType = "string")]
        public string Host
        {
            get
            {
                return m_Host;
            }

            set
            {
                m_Host = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating the port of wcf service
        /// </summary>
        [XmlAttribute(AttributeName = "port", DataType = "int")]
        public int Port
        {
            // Stays 0 when the "port" attribute is absent; nothing here checks the range.
            get
            {
                return m_Port;
            }

            set
            {
                m_Port = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating the number of retry times when connected to wcf service failed
        /// </summary>
        [XmlAttribute(AttributeName = "connectRetry", DataType = "int")]
        public int ConnectRetry
        {
            // Stays 0 when the "connectRetry" attribute is absent.
            get
            {
                return m_ConnectRetry;
            }

            set
            {
                m_ConnectRetry = value;
            }
        }
        #endregion  // Public Properties

        #region Public Method(s)
        /// <summary>
        /// Omitted from the written XML when null, and left null when the element is missing.
        /// </summary>
        [XmlElement(ElementName = "NetTcpBinding", IsNullable = false)]
        public Binding NetTcpBinding
        {
            get
            {
                return m_NetTcpBinding;
            }

            set
            {
                m_NetTcpBinding = value;
            }
        }

        public override string ToString()
        {
            // Produces e.g. "IsEnabled=True,IsSecure=False,Host=localhost,Port=8000". Bools format
            // as "True"/"False" here, while the XML form is "true"/"false". ConnectRetry and
            // NetTcpBinding are not included.
            string info = string.Format("IsEnabled={0},", m_IsEnabled);
            info += string.Format("IsSecure={0},", m_IsSecure);
            info += string.Format("Host={0},", m_Host);
            info += string.Format("Port={0}", m_Port);
            return info;
        }

        #endregion  // Public Method(s)
    }
    /// <summary>
    /// This class encapsulates the configuration info for the startup process. Both attributes
    /// default to false/0 when absent.
    /// </summary>
    public class StartupProcess
    {
        #region Private Fields

        private bool m_InitiateInGUI;
        private int m_OnCompleteWaitTime;
        #endregion  // Private Fields

        #region Constructor(s)

        public StartupProcess()
        {
        }

        #endregion  // Constructor(s)

        #region Public Properties
        /// <summary>
        /// Gets or sets info of whether to start the startup process in GUI
        /// When set to true, application sends startup starting event, GUI executes startup workflow
        /// and is responsible for sending whether the workflow completed or failed when it finished
        /// When set to false, all the process is done in service
        /// </summary>
        [XmlAttribute(AttributeName = "initiateInGUI", DataType = "boolean")]
        public bool InitiateInGUI
        {
            get
            {
                return m_InitiateInGUI;
            }

            set
            {
                m_InitiateInGUI = value;
            }
        }

        /// <summary>
        /// Gets or sets the time in seconds before GUI closes after the startup process successfully completed
        /// If the process failed, GUI does not close
        /// </summary>
        [XmlAttribute(AttributeName = "onCompleteWaitTime", DataType = "int")]
        public int OnCompleteWaitTime
        {
            // Stays 0 when the attribute is absent.
            get
            {
                return m_OnCompleteWaitTime;
            }

            set
            {
                m_OnCompleteWaitTime = value;
            }
        }
        #endregion  // Public Properties

        #region Public Method(s)
      
        #endregion  // Public Method(s)
    }

    /// <summary>
    /// This class encapsulates the configuration info for PostHyb Process
    /// </summary>
    public class PostHybProcess
    {
        #region Private Fields

        private int m_StatusInterval;
        #endregion  // Private Fields

        #region Constructor(s)

        public PostHybProcess()
        {
        }

        #endregion  // Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets the time in seconds in which to query pump status during bead wash
        /// </summary>
        [XmlAttribute(AttributeName = "statusInterval", DataType = "int")]
        public int StatusInterval
        {
            // Stays 0 when the "statusInterval" attribute is absent; nothing here guards against
            // zero or negative values.
            get
            {
                return m_StatusInterval;
            }

            set
            {
                m_StatusInterval = value;
            }
        }
        #endregion  // Public Properties

        #region Public Method(s)
        #endregion  // Public Method(s)
    }

    /// <summary>
    /// This class encapsulates the configuration info for ServiceTool Process
    /// </summary>
    public class ServiceToolProcess
    {
        #region Private Fields

        private int m_StatusInterval;
        private int m_ForwardEventCount;
        #endregion  // Private Fields

        #region Constructor(s)

        public ServiceToolProcess()
        {
        }

        #endregion  // Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets the time in seconds in which to query pump status during bead wash
        /// </summary>
        [XmlAttribute(AttributeName = "statusInterval", DataType = "int")]
        public int StatusInterval
        {
            get
            {
                return m_StatusInterval;
            }

            set
            {
                m_StatusInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the the period in time seconds to wait for the service tool forward to complete
        /// </summary>
        [XmlAttribute(AttributeName = "forwardEventCount", DataType = "int")]
        public int ForwardEventCount
        {
            // Stays 0 when the "forwardEventCount" attribute is absent.
            get
            {
                return m_ForwardEventCount;
            }

            set
            {
                m_ForwardEventCount = value;
            }
        }
        #endregion  // Public Properties

        #region Public Method(s)
        #endregion  // Public Method(s)
    }

    /// <summary>
    /// This class encapsulates the configuration info for Scan Process
    /// </summary>
    public class ScanProcess
    {
        #region Private Fields

        private bool m_AllowRescan;
        #endregion  // Private Fields

        #region Constructor(s)

        public ScanProcess()
        {
        }

        #endregion  // Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether more cartridge scan is supported during scanning phase
        /// When set to true, cartridge reader settings page visible to user when user scan a cartridge
        /// defaulted at false at this time.
        /// </summary>
        [XmlAttribute(AttributeName = "allowRescan", DataType = "boolean")]
        public bool AllowRescan
        {
            // An absent "allowRescan" attribute leaves false, matching the default described
            // above.
            get
            {
                return m_AllowRescan;
            }

            set
            {
                m_AllowRescan = value;
            }
        }
        #endregion  // Public Properties

        #region Public Method(s)
      
        #endregion  // Public Method(s)
    }

    /// <summary>
    /// This class encapsulates the configuration info for SystemReset Process
    /// </summary>
    public class SystemResetProcess
    {
        #region Private Fields

        private bool m_Include;
        private List<SystemResetScript> m_ScriptList;
        #endregion  // Private Fields

        #region Constructor(s)

        public SystemResetProcess()
        {
            // Created up front so that a missing ScriptList element leaves an empty list rather
            // than null. A null can still arrive through the setter.
            m_ScriptList = new List<SystemResetScript>();
        }

        #endregion  // Constructor(s)

        #region Public Properties

        /// <summary>
        /// The XML attribute name is "Include" with a capital letter, unlike the camel-case names
        /// elsewhere. XML names are case-sensitive, so "include" would be ignored and leave false.
        /// </summary>
        [XmlAttribute("Include", DataType = "boolean")]
        public bool Include
        {
            get { return m_Include; }
            set { m_Include = value; }
        }

        /// <summary>
        /// With IsNullable = false, a null list is left out of the written XML instead of being
        /// written as a nil element.
        /// </summary>
        [XmlArray(ElementName = "ScriptList", IsNullable = false)]
        [XmlArrayItem(ElementName = "Script", Type = typeof(SystemResetScript))]
        public List<SystemResetScript> ScriptList
        {
            get { return m_ScriptList; }
            set { m_ScriptList = value; }
        }

        #endregion  // Public Properties
    }

    /// <summary>
    /// One entry of the ScriptList element, read from a Script element with Type and Name
    /// attributes. Either is null when its attribute is absent.
    /// </summary>
    public class SystemResetScript
    {
        #region Enumerations
        /// <summary>
        /// Type below is a plain string, so any value in the file deserializes. To match one of
        /// these names with ByType, pass the member name, e.g. ProcessType.ClearLane.ToString()
        /// gives "ClearLane".
        /// </summary>
        public enum ProcessType
        {
            PostHyb,
            PostImaging,
            ClearLane,
            ClearSampleHeader
        }
        #endregion         // Enumerations

        #region Public Properties

        /// <summary>
        /// Kept as a string rather than ProcessType, so an unknown value does not fail
        /// deserialization.
        /// </summary>
        private string m_Type;
        [XmlAttribute("Type", DataType = "string")]
        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        private string m_Name;
        [XmlAttribute("Name", DataType = "string")]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        #endregion         // Public Properties

        #region Public Method(s)
        /// <summary>
        /// Builds a predicate for List.Find/FindAll/Exists over ScriptList, e.g.
        /// ScriptList.FindAll(SystemResetScript.ByType("PostHyb")).
        /// </summary>
        public static Predicate<SystemResetScript> ByType(string type)
        {
            // Uses ordinal, case-sensitive string equality, so "postHyb" does not match "PostHyb".
            // A null type matches only scripts with no Type attribute.
            return dr => (dr.Type == type);
        }
        #endregion         // Public Method(s)
    }

    /// <summary>
    /// This class encapsulates the configuration info for the workflow service.
    /// </summary>
    public class WorkflowService
    {
        #region Private Fields
        private WcfService m_WcfService;
        private StartupProcess m_StartupProcessInfo;
        private PostHybProcess m_PostHybProcessInfo;
        private ScanProcess m_ScanProcessInfo;
        private ServiceToolProcess m_ServiceToolProcessInfo;
        private SystemResetProcess m_SystemResetProcessInfo;
        #endregion  // Private Fields

        #region Constructor(s)

        /// <summary>
        /// All child sections stay null until the serializer finds their elements. Callers must
        /// null-check StartupProcessInfo, WcfService and the rest when a section is absent from the
        /// file.
        /// </summary>
        public WorkflowService()
        {
        }

        #endregion  // Constructor(s)

        #region Public Properties

        /// <summary>
        /// Auto-property; a missing attribute leaves it null.
        /// </summary>
        [XmlAttribute(AttributeName = "WebLinkRunResults", DataType = "string")]
        public string WebLinkRunResults { get; set; }

        /// <summary>
        /// IsNullable = false here and on the sibling elements means a null section is omitted when
        /// written. When read, a missing element leaves the property null.
        /// </summary>
        [XmlElement(ElementName = "StartupProcess", IsNullable = false)]
        public StartupProcess StartupProcessInfo
        {
            get
            {
                return m_StartupProcessInfo;
            }

            set
            {
                m_StartupProcessInfo = value;
            }
        }

        [XmlElement(ElementName = "PostHybProcess", IsNullable = false)]
        public PostHybProcess PostHybProcessInfo
        {
            get
            {
                return m_PostHybProcessInfo;
            }

            set
            {
                m_PostHybProcessInfo = value;
            }
        }

        [XmlElement(ElementName = "ScanProcess", IsNullable = false)]
        public ScanProcess ScanProcessInfo
        {
            get
            {
                return m_ScanProcessInfo;
            }

            set
            {
                m_ScanProcessInfo = value;
            }
        }

        [XmlElement(ElementName = "ServiceToolProcess", IsNullable = false)]
        public ServiceToolProcess ServiceToolProcessInfo
        {
            get
            {
                return m_ServiceToolProcessInfo;
            }

            set
            {
                m_ServiceToolProcessInfo = value;
            }
        }

        [XmlElement(ElementName = "SystemResetProcess", IsNullable = false)]
        public SystemResetProcess SystemResetProcessInfo
        {
            get
            {
                return m_SystemResetProcessInfo;
            }

            set
            {
                m_SystemResetProcessInfo = value;
            }
        }

        [XmlElement(ElementName = "WcfService", IsNullable = false)]
        public WcfService WcfService
        {
            get
            {
                return m_WcfService;
            }

            set
            {
                m_WcfService = value;
            }
        }
        #endregion  // Public Properties
    }
}
