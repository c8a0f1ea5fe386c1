/*
 * Groups four Bottle records (waste, cleaning, elution, immobilization) under one pressure-check
 * flag for XML serialization. The flag is written as an attribute and each Bottle as a child
 * element. The bottles stay null until Initialize runs or the serializer fills them from XML.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public  class BottleLevels
    {
        bool m_IncludePressureCheck;

        Bottle m_WasteInfo;
        Bottle m_CleaningInfo;
        Bottle m_ElutionInfo;
        Bottle m_ImmobilizationInfo;

        public BottleLevels()
        {
        }
        /// <summary>
        /// Replaces all four bottles with fresh default Bottle objects and discards any loaded
        /// values. Without this call, a newly constructed instance writes no bottle elements,
        /// because null properties marked IsNullable = false are left out of the output.
        /// </summary>
        public void  Initialize()
        {
           m_WasteInfo = new Bottle();
           m_CleaningInfo = new Bottle();
           m_ElutionInfo = new Bottle();
           m_ImmobilizationInfo = new Bottle();
        }

        #region Xml Elements

        [XmlAttribute(AttributeName = "IncludePressureCheck", DataType = "boolean")]
        public bool IncludePressureCheck 
        { 
            get { return m_IncludePressureCheck; } 
            set { m_IncludePressureCheck = value; } 
        }

        /// <summary>
        /// The element name differs from the property name: the XML uses Waste, not WasteInfo, and
        /// the other three bottles follow the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Waste", IsNullable = false)]
        public Bottle WasteInfo 
        { 
            get { return m_WasteInfo;  } 
            set { m_WasteInfo = value;  } 
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Cleaning", IsNullable = false)]
        public Bottle CleaningInfo 
        { 
            get { return m_CleaningInfo; } 
            set { m_CleaningInfo = value; } 
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Elution", IsNullable = false)]
        public Bottle ElutionInfo 
        { 
            get { return m_ElutionInfo; } 
            set { m_ElutionInfo = value; } 
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Immobilization", IsNullable = false)]
        public Bottle ImmobilizationInfo 
        { 
            get { return m_ImmobilizationInfo; } 
            set { m_ImmobilizationInfo = value; } 
        }
        #endregion Xml Elements
    }
}
