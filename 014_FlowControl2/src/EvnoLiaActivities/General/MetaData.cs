/*
 * Holds descriptive data about a workflow script for the designer: name, description, type,
 * version, active flag and bottle volumes. Executing it does nothing. Its static helpers read
 * lists from the WorkflowConfiguration section: script types for ScriptTypeConverter's dropdown,
 * protocols, privileges, bottle types and imaging channels. The constructor uses the configured
 * bottle type names both as stored names and, through reflection, as the property-grid labels of
 * the four volume properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Activities;
using System.Linq;
using TalviTo.DigitalAnalyzer.SC2;

namespace EvnoLiaActivities.General
{
    [Designer(typeof(PelriNo.MetaDesigner))]
    public sealed class MetaData : NativeActivity
    {
        [RequiredArgument]
        public string Name { get; set; }
        [RequiredArgument]
        public string Description { get; set; }
        public string WorkflowComments { get; set; }

        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
        }

        /// <summary>
        /// Stays 1.0 until a parseable version is assigned through ScriptVersion.
        /// </summary>
        private Version m_ScriptVersion = new Version(1,0);

        [RequiredArgument]
        [TypeConverter(typeof(ScriptTypeConverter))]
        public string ScriptType
        {
            get { return m_ScriptType; }
            set { m_ScriptType = value; }
        }
        private string m_ScriptType = string.Empty;

        [RequiredArgument]
        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }
        private bool m_Active = true;

        [RequiredArgument]
        public string ScriptVersion
        {
            get { return m_ScriptVersion.ToString(); }
            set
            {
                // Unparseable text is ignored and the previous version kept: "2.1" is stored, but
                // "abc" leaves "1.0".
                Version val;
                if (Version.TryParse(value, out val))
                    m_ScriptVersion = val;
            }
        }

        /// <summary>
        /// The empty DisplayName attribute is a placeholder that the constructor rewrites with the
        /// configured bottle name.
        /// </summary>
        [DisplayName()]
        [Category("Consumable Volumes")]
        public float Bottle0VolUsed { get; set; }
        [Category("Consumable Volumes")]
        [DisplayName()]
        public float Bottle1VolUsed { get; set; }
        [Category("Consumable Volumes")]
        [DisplayName()]
        public float Bottle2VolUsed { get; set; }
        [DisplayName()]
        [Category("Consumable Volumes")]
        public float Bottle3VolUsed { get; set; }

        [Browsable(false)]
        public string Bottle0Name { get; set; }
        [Browsable(false)]
        public string Bottle1Name { get; set; }
        [Browsable(false)]
        public string Bottle2Name { get; set; }
        [Browsable(false)]
        public string Bottle3Name { get; set; }


        public MetaData()
        {
            // At least four bottle types must be configured; with fewer, indexing the array throws
            // and the activity cannot be constructed.
            string[] names = GetBottleTypes().ToArray();
            SetPropertyDisplayName("Bottle0VolUsed", names[0]);
            Bottle0Name = names[0];
            SetPropertyDisplayName("Bottle1VolUsed", names[1]);
            Bottle1Name = names[1];
            SetPropertyDisplayName("Bottle2VolUsed", names[2]);
            Bottle2Name = names[2];
            SetPropertyDisplayName("Bottle3VolUsed", names[3]);
            Bottle3Name = names[3];
        }

        protected override void Execute(NativeActivityContext context)
        {
        }

        /// <summary>
        /// Each of these list helpers returns the Value of every element in one configuration
        /// collection, in configuration order.
        /// </summary>
        public static List<string> GetScriptTypes()
        {
            List<string> names = new List<string>();
            WorkflowConfiguration config = WorkflowConfiguration.GetSection("WorkflowConfiguration");
            foreach (GeneralElement ge in config.ScriptTypes)
            {
                names.Add(ge.Value);
            }
            return names;
        }

        public static List<string> GetProtocolNames()
        {
            List<string> names = new List<string>();
            WorkflowConfiguration config = WorkflowConfiguration.GetSection("WorkflowConfiguration");
            foreach (GeneralElement ge in config.Protocols)
            {
                names.Add(ge.Value);
            }
            return names;
        }

        public static List<string> GetPrivileges()
        {
            List<string> names = new List<string>();
            WorkflowConfiguration config = WorkflowConfiguration.GetSection("WorkflowConfiguration");
            foreach (GeneralElement ge in config.Privileges)
            {
                names.Add(ge.Value);
            }
            return names;
        }

        public static List<string> GetBottleTypes()
        {
            List<string> names = new List<string>();
            WorkflowConfiguration config = WorkflowConfiguration.GetSection("WorkflowConfiguration");
            foreach (GeneralElement ge in config.BottleTypes)
            {
                names.Add(ge.Value);
            }
            return names;
        }

        /// <summary>
        /// Channels are keyed by Order, so the result comes back in ascending Order whatever the
        /// configuration order, and a repeated Order makes SortedList.Add throw. Filter and LED
        /// names parse case-insensitively, and an unknown name throws. Excitation filter and LED
        /// intensity are the same for every channel.
        /// </summary>
        public static IList<NanoChannelParams> GetImagingChannelParams()
        {
            WorkflowConfiguration config = WorkflowConfiguration.GetSection("WorkflowConfiguration");
            SortedList<int, NanoChannelParams> inSteps = new SortedList<int, NanoChannelParams>();
            foreach (ChannelElement element in config.ImagingChannels)
            {
                NanoChannelParams ncp = new NanoChannelParams();
                ncp.EmissionFilter = (NANO_EMISSION_FILTER)Enum.Parse(typeof(NANO_EMISSION_FILTER), element.EmissionFilter, true);
                ncp.ExcitationFilter = NANO_EXCITATION_FILTER.Green;
                ncp.ExposureTimeMS = Convert.ToInt32(element.ExposureTimeMS);
                ncp.LEDColor = (NANO_LED_COLOR)Enum.Parse(typeof(NANO_LED_COLOR), element.LEDColor, true);
                ncp.LEDIntensity = 255;
                ncp.ZOffset = Convert.ToDouble(element.ZOffsetUM);
                int order = Convert.ToInt32(element.Order);
                inSteps.Add(order, ncp);
            }

            return inSteps.Values;
        }

        private void SetPropertyDisplayName(string PropertyName, string DisplayName)
        {
            // Changes the attribute object that TypeDescriptor returns for the type's property,
            // not a value on this instance; if the private field is not found, the attribute is
            // left unchanged.
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.GetType())[PropertyName]; ;
            DisplayNameAttribute attribute = (DisplayNameAttribute)descriptor.Attributes[typeof(DisplayNameAttribute)];
            FieldInfo fieldName = attribute.GetType().GetField("_displayName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (fieldName != null)
            {
                // The label is the bottle name followed directly by "Bottle Volume (ml)", with no
                // separator.
                fieldName.SetValue(attribute, DisplayName + "Bottle Volume (ml)");
            }
        }
    }
}
