/*
 * Defines an attribute for fields and properties that may be applied several times to one member.
 * It carries an optional name in OnlyWhenChildOf, and the parameterless constructor leaves that
 * name unset.
 */
using System;


namespace TalviTo.IO
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=true)]
    public class XmlNanoUserHidden : Attribute
    {
        private string	m_OnlyWhenChildOf;


        public XmlNanoUserHidden()
        {
            m_OnlyWhenChildOf = String.Empty;
        }


        public XmlNanoUserHidden(string OnlyWhenChildOf)
        {
            m_OnlyWhenChildOf = OnlyWhenChildOf;
        }


        public string OnlyWhenChildOf
        {
            get { return m_OnlyWhenChildOf; }
            set { m_OnlyWhenChildOf = value; }	
        }
    }
}
