/*
 * Typed view of the Workflow.config file, plus a random run id. GetSection loads each named
 * section once and caches it in a static dictionary. ReadGeneral looks up a name in the general
 * list of the WorkflowConfiguration section, and Read turns that text into a Boolean.
 * WorkflowIDExtension gives each instance a six-digit id when it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Activities;
using System.Configuration;
using System.IO;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;
using TalviTo.Gen3.Core;

namespace EvnoLiaActivities
{
    public class WorkflowConfiguration : ConfigurationSection
    {

        /// <summary>
        /// Shared by the whole process and keyed by section name. Entries are never removed, so
        /// edits to the file after the first load are not seen.
        /// </summary>
        private static Dictionary<string, WorkflowConfiguration> m_Sections = new Dictionary<string, WorkflowConfiguration>();

        [ConfigurationProperty("general", IsDefaultCollection = true)]
        public GeneralList General
        {
            get
            {
                return ((GeneralList)(base["general"]));
            }
            set
            {
                base["general"] = value;
            }
        }

        [ConfigurationProperty("protocolNames", IsDefaultCollection = false)]
        public GeneralList Protocols
        {
            get
            {
                return ((GeneralList)(base["protocolNames"]));
            }
            set
            {
                base["protocolNames"] = value;
            }
        }

        [ConfigurationProperty("scriptTypes", IsDefaultCollection = false)]
        public GeneralList ScriptTypes
        {
            get
            {
                return ((GeneralList)(base["scriptTypes"]));
            }
            set
            {
                base["scriptTypes"] = value;
            }
        }

        [ConfigurationProperty("privileges", IsDefaultCollection = false)]
        public GeneralList Privileges
        {
            get
            {
                return ((GeneralList)(base["privileges"]));
            }
            set
            {
                base["privileges"] = value;
            }
        }

        [ConfigurationProperty("bottleTypes", IsDefaultCollection = false)]
        public GeneralList BottleTypes
        {
            get
            {
                return ((GeneralList)(base["bottleTypes"]));
            }
            set
            {
                base["bottleTypes"] = value;
            }
        }


        [ConfigurationProperty("imagingChannels", IsDefaultCollection = false)]
        public ChannelList ImagingChannels
        {
            get
            {
                return ((ChannelList)(base["imagingChannels"]));
            }
            set
            {
                base["imagingChannels"] = value;
            }
        }

        /// <summary>
        /// Returns the value of the first general entry whose name matches exactly, case included.
        /// A null or empty name, or no match, gives null.
        /// </summary>
        public static string ReadGeneral(string Name)
        {
            string val = null;
            if (!string.IsNullOrEmpty(Name))
            {
                foreach (GeneralElement ge in GetSection("WorkflowConfiguration").General)
                {
                    if (ge.Name == Name)
                    {
                        val = ge.Value;
                        break;
                    }
                }
            }

            return val;
        }

        public static bool Read(GeneralSectionBoolean generalBoolean)
        {
            string name = generalBoolean.ToString();
            string val = ReadGeneral(name); 
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any case and turns null, a
                // missing setting, into false. Any other text, such as "1" or "yes", is rethrown
                // as a FormatException that names the entry.
                return Convert.ToBoolean(val);
            }
            catch
            {
                throw new FormatException(string.Format("The value of ({0}) for name ({1}) is not a valid Boolean.", val, name));
            }
        }

        public static WorkflowConfiguration GetSection(string Section)
        {
            WorkflowConfiguration Config;
            // Only a cache miss touches the file system. The file is ConfigurationPath joined with
            // Workflow.config, opened as the machine configuration.
            if (!m_Sections.TryGetValue(Section, out Config))
            {
                string ConfigPath = System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"];
                if (string.IsNullOrEmpty(ConfigPath))
                {
                    throw new Exception("ConfigurationPath is missing from the exe app.config.");
                }

                var FileMap = new ConfigurationFileMap();
                FileMap.MachineConfigFilename = System.IO.Path.Combine(ConfigPath, "Workflow.config");
                System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenMappedMachineConfiguration(FileMap);

                // A missing section gives null, and that null is cached as well, so later calls
                // return null without reloading.
                Config = (WorkflowConfiguration)cfg.GetSection(Section);
                // I just want the set to bail when it's added twice.
                try
                {
                    // If the key is already present, Add throws, the earlier entry stays cached,
                    // and this call still returns the object it just loaded.
                    m_Sections.Add(Section, Config);
                } catch (ArgumentException) {}
            }
            return Config;
        }
    }

    public class WorkflowIDExtension
    {
        public WorkflowIDExtension()
        {
            ID = GetRandomID();
        }

        public string ID { get; set; }

        private string GetRandomID()
        {
            Random rand = new Random();
            // Next excludes its upper bound, so ids run from 100000 to 999998 and always have six
            // digits. Each instance creates its own Random.
            return rand.Next(100000, 999999).ToString();
        }
    }
}
