/*
 * Walks configuration objects by reflection to list their members. GetProperties turns an object
 * or a collection into a ConfigProperties keyed by serialized name. ReadProperties gathers public
 * fields and properties, applies the XML naming attributes, and moves members marked
 * XmlNanoUserHidden into a separate UserHiddenContainer entry. GetPropertyByPath calls
 * GetProperties one level at a time along a backslash path. Each ConfigPropertyInfo keeps the
 * object that owns its member, so UpdatePropertyValue can write a new value back by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace TalviTo.IO
{
    public static class NanoConfigNavigator
    {
        /// <summary>
        /// Splits the path on backslashes, skips the first two segments, descends through each
        /// middle segment and returns the entry named by the last one. With "A\B\C" the loop does
        /// not run and the root's C is returned. With "A\B\C\D", C's Value is expanded first and D
        /// is returned from it.
        /// </summary>
        public static ConfigPropertyInfo GetPropertyByPath(Object ObjectToInspect, string Path)
        {
            string property_path = string.Empty;

            //Attempt to make a little bit more sence out of multiple dimensional arrays
            //Path format: Property/PropertyValue/IndexNumber\ObjectName\ObjectName
            //Array Path format: Array/ArrayEntryObjectName/IndexNumber
            string[] PathArray = Path.Split('\\');
            ConfigProperties Properties = GetProperties(ObjectToInspect);
            for (int i = 2; i < PathArray.Length - 1; i++)
            {
                var PathTemp = PathArray[i];

                // The path grows one segment per level. ReadProperties tests
                // XmlNanoUserHidden.OnlyWhenChildOf against it with Contains.
                property_path = System.IO.Path.Combine(property_path, PathTemp);

                // Passing on IsUserHidden makes every member under a hidden branch inherit the
                // hidden flag.
                Properties = GetProperties(Properties[PathTemp].Value, Properties[PathTemp].IsUserHidden, property_path);
            }
            return Properties[PathArray[PathArray.Length - 1]];
        }

        /// <summary>
        /// A null object yields an empty set. Objects that implement IEnumerable are listed item by
        /// item instead of member by member, and every other object goes to ReadProperties.
        /// </summary>
        public static ConfigProperties GetProperties(Object ObjectToInspect, bool parentIsHidden = false, string propertyPath = "")
        {
            ConfigProperties Properties = new ConfigProperties();

            // Run through the object found in the xml file.
            if (ObjectToInspect == null)
                return Properties;

            Type t = ObjectToInspect.GetType();

            // Looks up System.Collections.IEnumerable by name, so any collection that implements
            // it, generic ones included, takes the item branch.
            Type enumerableType = t.GetInterface("IEnumerable");

            if (enumerableType == null)
            {
                ReadProperties(ObjectToInspect, t, ref Properties, parentIsHidden, propertyPath);
            }
            else
            {
                // Counter numbers only the non-null items and is shared across item types. A list
                // holding two FTPKey objects, a null and a FluidicsKey gives FTPKey1, FTPKey2 and
                // FluidicsKey3.
                int Counter = 1;
                IEnumerable EnumList = (IEnumerable)ObjectToInspect;

                foreach (Object item in EnumList)
                {
                    // The owner recorded here is the collection itself, not the item.
                    ConfigPropertyInfo ConProps = new ConfigPropertyInfo(ObjectToInspect);

                    if (item != null)
                    {
                        ConProps.PropertyType = item.GetType();
                        ConProps.SerializeAsType = item.GetType();
                        ConProps.IsPublic = true;
                        ConProps.IsUserHidden = parentIsHidden;
                        ConProps.Value = item;
                        ConProps.Name = item.GetType().Name;
                        ConProps.SerializeAsName = ConProps.Name + Counter.ToString();
                        Counter++;
                        Properties.Add(ConProps.SerializeAsName, ConProps);
                    }
                }
            }

            return Properties;
        }

        /// <summary>
        /// Fills Properties in place. The object may be a real config object, or a
        /// UserHiddenContainer from an earlier call, in which case only the members it recorded are
        /// listed.
        /// </summary>
        private static void ReadProperties(object ObjectToInspect, Type thisType, ref ConfigProperties Properties, bool parentIsHidden, string propertyPath)
        {
            bool DoesNotContain = false;
            UserHiddenContainer HiddenContainer = null;
            List<String> UserHiddenNames = null;

            // Does this object exist in the UserHiddenContainer, if so recast the object and dump it in.
            bool IsHiddenContainer = ObjectToInspect.GetType() == typeof(UserHiddenContainer);
            // Unwrapping switches this pass to the wrapped object. parentIsHidden is cleared
            // because hidden status now comes from IsHiddenContainer, and UserHiddenNames becomes
            // the filter for which members are listed.
            if (IsHiddenContainer)
            {
                UserHiddenNames = ((UserHiddenContainer)ObjectToInspect).HiddenMemberNames;
                ObjectToInspect = ((UserHiddenContainer)ObjectToInspect).ObjectToInspect;
                thisType = ObjectToInspect.GetType();
                parentIsHidden = false;
            }

            // Get and combine the public fields and properties for use.
            List<MemberInfo> MemInf = new List<MemberInfo>(thisType.GetFields((BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)));
            // Properties are appended after the fields, so fields are visited first.
            MemInf.AddRange(thisType.GetProperties((BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)));

            // Run through the collection of memberinfo objects.
            foreach (MemberInfo manMemberInfo in MemInf)
            {
                // Check whether the XMLIgnoreAttribute is set.
                if (Attribute.GetCustomAttribute(manMemberInfo, typeof(XmlIgnoreAttribute), true) != null)
                    continue;

                // Dont report version.
                if (manMemberInfo.Name == "ConfigVersion")
                    continue;

                // Build the config object class.
                ConfigPropertyInfo manConfigProps = new ConfigPropertyInfo(ObjectToInspect);

                // Create Properties
                DoesNotContain = false;
                // Reading values here means the getter of each listed property runs during the
                // listing.
                if (manMemberInfo is FieldInfo)
                {
                    FieldInfo manFieldInfo = (FieldInfo)manMemberInfo;

                    manConfigProps.PropertyType = manFieldInfo.FieldType;
                    manConfigProps.SerializeAsType = manFieldInfo.FieldType;
                    manConfigProps.IsPublic = manFieldInfo.IsPublic;
                    manConfigProps.Value = manFieldInfo.GetValue(ObjectToInspect);
                }
                else if (manMemberInfo is PropertyInfo)
                {
                    PropertyInfo manPropertyInfo = (PropertyInfo)manMemberInfo;

                    manConfigProps.PropertyType = manPropertyInfo.PropertyType;
                    manConfigProps.SerializeAsType = manPropertyInfo.PropertyType;
                    manConfigProps.IsPublic = true;
                    // Indexers need arguments and have no single value, so they are flagged and
                    // left out.
                    if (manPropertyInfo.GetIndexParameters().Length == 0)
                    {
                        manConfigProps.Value = manPropertyInfo.GetValue(ObjectToInspect, null);
                    }
                    else
                    {
                        DoesNotContain = true;
                    }
                }

                if (!DoesNotContain)
                {
                    manConfigProps.Name = manMemberInfo.Name;
                    manConfigProps.SerializeAsName = manMemberInfo.Name;
                    // Strings count as values alongside value types, so they are treated like
                    // primitives and not as nested objects.
                    manConfigProps.IsValue = manConfigProps.PropertyType.IsValueType || manConfigProps.PropertyType == typeof(String);
                    manConfigProps.IsEnum = manConfigProps.PropertyType.IsEnum;

                    // See if the user hidden tag is present in the member.
                    bool IsUserHiddenVariable = false;
                    // At the root the path is empty, so an attribute with a non-empty
                    // OnlyWhenChildOf cannot hide the member there. Inside a container every
                    // member is marked hidden; elsewhere a member not hidden by its own attribute
                    // takes the parent's flag.
                    if (manMemberInfo.IsDefined(typeof(XmlNanoUserHidden), false))
                    {
                        XmlNanoUserHidden[] xmlNh = (XmlNanoUserHidden[])manMemberInfo.GetCustomAttributes(typeof(XmlNanoUserHidden), false);
                        foreach (XmlNanoUserHidden nh in xmlNh)
                        {
                            //If the name then hide it throughout, if path then check
                            if (String.IsNullOrEmpty(nh.OnlyWhenChildOf))
                            {
                                IsUserHiddenVariable = true;
                                break;
                            }
                            
                            if (!String.IsNullOrEmpty(propertyPath))
                            {
                                if (propertyPath.Contains(nh.OnlyWhenChildOf))
                                {
                                    IsUserHiddenVariable = true;
                                    break;
                                }
                            }
                        }
                    }

                    // If the user hidden variable is set or parent is hidden or isHiddencontainer is set then hide the variable, else dont.
                    manConfigProps.IsUserHidden = (IsUserHiddenVariable || IsHiddenContainer) ? true : parentIsHidden;

                    // Attribute property.
                    if (manMemberInfo.IsDefined(typeof(XmlAttributeAttribute), false))
                    {
                        manConfigProps.SerializeAs = ConfigPropertyInfo.SerializeTarget.Attribute;

                        // XmlAttribute and XmlElement can each rename the entry or override its
                        // serialized type. When both are present, the element settings are applied
                        // last and win.
                        XmlAttributeAttribute xmlAsTag = (XmlAttributeAttribute)manMemberInfo.GetCustomAttributes(typeof(XmlAttributeAttribute), false).First();
                        if (!String.IsNullOrEmpty(xmlAsTag.AttributeName))
                            manConfigProps.SerializeAsName = xmlAsTag.AttributeName;
                        if (xmlAsTag.Type != null)
                            manConfigProps.SerializeAsType = xmlAsTag.Type;
                    }

                    // Element property.
                    if (manMemberInfo.IsDefined(typeof(XmlElementAttribute), false))
                    {
                        manConfigProps.SerializeAs = ConfigPropertyInfo.SerializeTarget.Element;

                        XmlElementAttribute xmlAsTag = (XmlElementAttribute)manMemberInfo.GetCustomAttributes(typeof(XmlElementAttribute), false).First();
                        if (!String.IsNullOrEmpty(xmlAsTag.ElementName))
                            manConfigProps.SerializeAsName = xmlAsTag.ElementName;
                        if (xmlAsTag.Type != null)
                            manConfigProps.SerializeAsType = xmlAsTag.Type;

                    }

                    // Only at a visible level are hidden members moved out. One container per call
                    // is created for the first such member and stored under the key "zHidden", and
                    // each hidden member's serialized name is added to it instead of the member
                    // being listed here.
                    if (manConfigProps.IsUserHidden && !IsHiddenContainer && !parentIsHidden)
                    {
                        if (HiddenContainer == null)
                        {
                            HiddenContainer = new UserHiddenContainer(ObjectToInspect);

                            ConfigPropertyInfo manInfo = new ConfigPropertyInfo(HiddenContainer);
                            manInfo.Name = "Hidden";
                            manInfo.SerializeAsName = "Hidden";
                            manInfo.IsPublic = true;
                            manInfo.IsValue = false;
                            manInfo.IsUserHidden = true;
                            manInfo.PropertyType = HiddenContainer.GetType();
                            manInfo.SerializeAsType = HiddenContainer.GetType();
                            manInfo.Value = HiddenContainer;

                            // prefix Hidden to ensure that it's the last item in the list after
                            // sorting (this is important for NFI file generation for backward
                            // compatibility)
                            Properties.Add("zHidden", manInfo);
                        }

                        // The container is later matched against the same SerializeAsName, so an
                        // attribute rename is applied the same way in both passes.
                        HiddenContainer.HiddenMemberNames.Add(manConfigProps.SerializeAsName);
                    }
                    else
                    {
                        //Display only if public or parent is hidden or is a hiddencontainer containing hidden variable.
                        if (!manConfigProps.IsUserHidden && !IsHiddenContainer || (manConfigProps.IsUserHidden && parentIsHidden == true) || (manConfigProps.IsUserHidden && IsHiddenContainer == true && UserHiddenNames.Contains(manConfigProps.SerializeAsName)))
                        {
                            // Reached for visible members at a normal level, for hidden members
                            // under an already hidden parent and, inside a container, only for the
                            // members it recorded.
                            Properties.Add(manConfigProps.SerializeAsName, manConfigProps);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Describes one listed member: its names, its types, its current value, its flags, and the
    /// object that owns it, which UpdatePropertyValue uses to write the value back.
    /// </summary>
    public class ConfigPropertyInfo
    {
        public enum SerializeTarget
        {
            Element,
            Attribute
        }

        /// <summary>
        /// Defaults to Element, the first member, unless an XmlAttribute sets it to Attribute.
        /// </summary>
        private SerializeTarget m_SerializeAs;
        object m_ConfigObject;
        public ConfigPropertyInfo(object ConfigObject)
        {
            m_ConfigObject = ConfigObject;
        }

        public object GetObject()
        {
            return m_ConfigObject;
        }

        /// <summary>
        /// Finds the member by Name on the owner's runtime type and takes the first match. It then
        /// converts the value and sets it through FieldInfo or PropertyInfo.
        /// </summary>
        public void UpdatePropertyValue(object NewValue)
        {
            MemberInfo manMemberInfo = m_ConfigObject.GetType().GetMember(Name).First();

            object convertedValue = null;
            if (IsEnum)
            {
                // A string must match a defined enum name exactly, including case, to be parsed. A
                // value already of the enum type is used as it is, and anything else leaves the
                // member unchanged.
                if (NewValue is string && Enum.IsDefined(PropertyType, NewValue))
                {
                    convertedValue = Enum.Parse(PropertyType, NewValue.ToString());
                }
                else if (NewValue != null && NewValue.GetType() == PropertyType)
                {
                    convertedValue = NewValue;
                }
                else
                {
                    return;
                }
            }
            else if (IsValue)
            {
                // NewValue must be non-null here. A value of a different type is converted, so the
                // string "5" becomes the int 5 for an int member, and Convert.ChangeType throws
                // when it cannot convert.
                if (NewValue.GetType() != PropertyType)
                {
                    convertedValue = Convert.ChangeType(NewValue, PropertyType);
                }
                else
                {
                    convertedValue = NewValue;
                }
            }

            if (manMemberInfo is FieldInfo)
            {
                FieldInfo manFieldInfo = (FieldInfo)manMemberInfo;
                manFieldInfo.SetValue(m_ConfigObject, convertedValue);
                return;
            }

            if (manMemberInfo is PropertyInfo)
            {
                PropertyInfo manPropertyInfo = (PropertyInfo)manMemberInfo;
                manPropertyInfo.SetValue(m_ConfigObject, convertedValue, null);
            }
        }

        public SerializeTarget SerializeAs
        {
            get { return m_SerializeAs; }
            set { m_SerializeAs = value; }
        }
        public string Name { get; set; }
        public string SerializeAsName { get; set; }
        public object Value { get; set; }
        public Type PropertyType { get; set; }
        public Type SerializeAsType { get; set; }
        public bool IsPublic { get; set; }
        public bool IsValue { get; set; }
        public bool IsEnum { get; set; }
        public bool IsUserHidden { get; set; }

        public override string ToString()
        {
            return "Name: " + Name + ", Value: " + Value.ToString();
        }
    }

    /// <summary>
    /// Wraps a config object together with the names of its hidden members. ReadProperties stores
    /// it under "zHidden", and when it is passed the container back, it lists only those names from
    /// the wrapped object.
    /// </summary>
    public class UserHiddenContainer
    {
        // The hidden container holds the object to inspect and a list of its own variables to be displayed on outer pages.
        private object m_ObjectToInspect;
        /// <summary>
        /// ReadProperties fills this list as it finds hidden members. The list is returned
        /// directly, so callers can change its contents.
        /// </summary>
        private List<string> m_HiddenMemberNames;

        public UserHiddenContainer(object ObjectToInspect)
        {
            m_HiddenMemberNames = new List<string>();
            m_ObjectToInspect = ObjectToInspect;
        }

        public object ObjectToInspect
        {
            get
            {
                return m_ObjectToInspect;
            }
        }

        public List<string> HiddenMemberNames
        {
            get
            {
                return m_HiddenMemberNames;
            }
        }
    }

    /// <summary>
    /// Keeps the most recent error message, which is null until one of the setters records one.
    /// </summary>
    public class NanoConfigFileBase
    {
        protected string m_Error;
        public NanoConfigFileBase()
        {
            m_Error = null;
        }

        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Always returns false, so a failing read can set the message and return in one statement;
        /// the new message replaces any earlier one.
        /// </summary>
        protected bool SetErrorGetValue(string keyName, string valueName, string exMessage)
        {
            m_Error = string.Format("Failed to read ({0}) value from ({1}) key: {2}", valueName, keyName, exMessage);
            return false;
        }

        /// <summary>
        /// The write counterpart, which also returns false and replaces the last message.
        /// </summary>
        protected bool SetErrorSetValue(string keyName, string valueName, string exMessage)
        {
            m_Error = string.Format("Failed to write ({0}) value to ({1}) key: {2}", valueName, keyName, exMessage);
            return false;
        }
    }
}
