/*
 * Describes configuration elements read through System.Configuration: name/value pairs and
 * per-channel imaging settings, each held in a keyed collection whose entries are written as add
 * elements. The collection classes supply the element factory and key selector that
 * ConfigurationElementCollection requires. Every property is read back as a string, and any
 * parsing is left to callers.
 */
using System;
using System.Configuration;

namespace EvnoLiaActivities
{
    public class GeneralElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public String Name
        {
            get
            {
                // The as cast yields null rather than throwing if the stored value is not a
                // string.
                return (base["name"] as string);
            }
        }

        [ConfigurationProperty("value", IsKey = false, IsRequired = true)]
        public String Value
        {
            get
            {
                return (base["value"] as string);
            }
        }
    }

    // This class is needed since the built-in ConfigurationElementCollection is missing delegate overrides.
    [ConfigurationCollection(typeof(GeneralElement), CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "add")]
    public class GeneralList : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new GeneralElement();
        }

        /// <summary>
        /// Entries are keyed by Name, so duplicate names resolve to a single element in the
        /// collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((GeneralElement)element).Name;
        }
    }

    public class ChannelElement : ConfigurationElement
    {
        [ConfigurationProperty("Order", IsKey = false, IsRequired = true)]
        public String Order
        {
            get
            {
                return (base["Order"] as string);
            }
        }

        [ConfigurationProperty("LEDColor", IsKey = true, IsRequired = true)]
        public String LEDColor
        {
            get
            {
                return (base["LEDColor"] as string);
            }
        }

        [ConfigurationProperty("EmissionFilter", IsKey = false, IsRequired = true)]
        public String EmissionFilter
        {
            get
            {
                return (base["EmissionFilter"] as string);
            }
        }

        /// <summary>
        /// ExposureTimeMS and ZOffsetUM are stored and returned as raw strings, and callers convert
        /// them to numbers.
        /// </summary>
        [ConfigurationProperty("ExposureTimeMS", IsKey = false, IsRequired = true)]
        public String ExposureTimeMS
        {
            get
            {
                return (base["ExposureTimeMS"] as string);
            }
        }

        [ConfigurationProperty("ZOffsetUM", IsKey = false, IsRequired = true)]
        public String ZOffsetUM
        {
            get
            {
                return (base["ZOffsetUM"] as string);
            }
        }
    }

    [ConfigurationCollection(typeof(ChannelElement), CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "add")]
    public class ChannelList : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ChannelElement();
        }

        /// <summary>
        /// ChannelList keys entries by Order, not by LEDColor, so two channels with the same Order
        /// are treated as the same element.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ChannelElement)element).Order;
        }
    }
}
