/*
 * Maps an external configuration file onto typed settings for serial-device communication and
 * syringe sizes, and provides the base classes for code activities. DeviceComElement and
 * SyringeSizeElement each describe one entry. DeviceComList and SyringeSizeList key those entries
 * by Id, and ActivityConfiguration exposes both lists as one section. GetSection finds the file
 * through the ConfigurationPath app setting of the running executable and loads it fresh on every
 * call. EvnoLiaCodeActivity adds status-record building and rethrowing, and EvnoLiaSerialBase adds
 * a guarded communication-configuration id.
 */
using System;
using System.Linq;
using System.Activities;
using System.Configuration;
using System.IO;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using nCounterHW.Shared.Types;

namespace EvnoLiaActivities
{
    #region ActivityConfiguration
    /// <summary>
    /// One communication entry. Each getter reads its attribute from the base property bag and
    /// casts it, so the stored value must already have the declared type. Id is the key that
    /// DeviceComList uses to tell entries apart.
    /// </summary>
    public class DeviceComElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public int Id
        {
            get
            {
                return ((int)(base["id"]));
            }
        }
        [ConfigurationProperty("name", IsKey = false, IsRequired = false)]
        public string Name
        {
            get
            {
                return ((string)(base["name"]));
            }
        }

        [ConfigurationProperty("comPort", IsKey = false, IsRequired = false)]
        public string ComPort
        {
            get
            {
                return ((string)(base["comPort"]));
            }
        }

        /// <summary>
        /// ComSpeed and ComParity come back as raw strings, unlike the integer data and stop bits,
        /// so callers must parse them themselves.
        /// </summary>
        [ConfigurationProperty("comSpeed", IsKey = false, IsRequired = false)]
        public string ComSpeed
        {
            get
            {
                return ((string)(base["comSpeed"]));
            }
        }

        [ConfigurationProperty("comParity", IsKey = false, IsRequired = false)]
        public string ComParity
        {
            get
            {
                return ((string)(base["comParity"]));
            }
        }

        [ConfigurationProperty("comDataBit", IsKey = false, IsRequired = false)]
        public int ComDataBit
        {
            get
            {
                return ((int)(base["comDataBit"]));
            }
        }

        [ConfigurationProperty("comStopBit", IsKey = false, IsRequired = false)]
        public int ComStopBit
        {
            get
            {
                return ((int)(base["comStopBit"]));
            }
        }

        [ConfigurationProperty("outputCom", IsKey = false, IsRequired = false)]
        public bool OutputCom
        {
            get
            {
                return ((bool)(base["outputCom"]));
            }
        }

        [ConfigurationProperty("handleResponse", IsKey = false, IsRequired = false)]
        public bool HandleResponse
        {
            get
            {
                return ((bool)(base["handleResponse"]));
            }
        }

        [ConfigurationProperty("discardBuffers", IsKey = false, IsRequired = false)]
        public bool DiscardBuffers
        {
            get
            {
                return ((bool)(base["discardBuffers"]));
            }
        }

        [ConfigurationProperty("busMode", IsKey = false, IsRequired = false)]
        public bool BusMode
        {
            get
            {
                return (bool)base["busMode"];
            }
        }
    }

    /// <summary>
    /// CreateNewElement supplies the empty element that the configuration system fills from each
    /// entry. GetElementKey returns the boxed integer Id, so two entries with the same id share one
    /// key.
    /// </summary>
    [ConfigurationCollection(typeof(DeviceComElement))]
    public class DeviceComList : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new DeviceComElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((DeviceComElement)(element)).Id;
        }
    }

    /// <summary>
    /// Keyed by a string Id rather than a number, so "5" and "05" are different keys.
    /// </summary>
    public class SyringeSizeElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get
            {
                return ((string)(base["id"]));
            }
        }
     
        [ConfigurationProperty("name", IsKey = false, IsRequired = false)]
        public string Name
        {
            get
            {
                return ((string)(base["name"]));
            }
        }

        [ConfigurationProperty("size", IsKey = false, IsRequired = false)]
        public int Size
        {
            get
            {
                return ((int)(base["size"]));
            }
        }
    }

    [ConfigurationCollection(typeof(SyringeSizeElement))]
    public class SyringeSizeList : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new SyringeSizeElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((SyringeSizeElement)(element)).Id;
        }
    }

    public class ActivityConfiguration : ConfigurationSection
    {

        [ConfigurationProperty("deviceCom", IsDefaultCollection = true)]
        public DeviceComList deviceCom
        {
            get
            {
                return ((DeviceComList)(base["deviceCom"]));
            }

            set
            {
                base["deviceCom"] = value;
            }
        }

        [ConfigurationProperty("syringeSize", IsDefaultCollection = false)]
        public SyringeSizeList syringeSize
        {
            get
            {
                return (SyringeSizeList)(base["syringeSize"]);
            }

            set
            {
                base["syringeSize"] = value;
            }
        }

        /// <summary>
        /// Joins the ConfigurationPath app setting with ActivityConfiguration.config and opens that
        /// file as the machine configuration, making it the root of the lookup. Nothing is cached,
        /// so each call opens and parses the file again. A missing section comes back as null,
        /// because the cast lets a null result through.
        /// </summary>
        public static ActivityConfiguration GetSection(string Section)
        {
            string ConfigPath = System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"];
            // Null and empty both count as missing, and the exception is raised before any file is
            // touched.
            if (string.IsNullOrEmpty(ConfigPath))
            {
                throw new Exception("ConfigurationPath is missing from the exe app.config.");
            }

            var FileMap = new ConfigurationFileMap();
            FileMap.MachineConfigFilename = System.IO.Path.Combine(ConfigPath, "ActivityConfiguration.config");
            System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenMappedMachineConfiguration(FileMap);

            return (ActivityConfiguration)cfg.GetSection(Section);
        }
    }
    #endregion

    #region Code activities
    /// <summary>
    /// Its Execute does nothing, so a derived class that does not override it completes with no
    /// effect.
    /// </summary>
    public class EvnoLiaCodeActivity : CodeActivity
    {
        public String DeviceIndex { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
        }

        internal void UnhandledError(Exception ex)
        {
            throw ex;
        }

        /// <summary>
        /// Builds a record named StatusMsg that carries the message under the Status key, the same
        /// shape EvnoLiaNativeActivity produces. The record is only returned, so the caller must
        /// pass it to the context for tracking.
        /// </summary>
        internal System.Activities.Tracking.CustomTrackingRecord StatusMsg(string msg)
        {
            var record = new System.Activities.Tracking.CustomTrackingRecord("StatusMsg");
            record.Data.Add("Status", msg);
            return record;
        }
    }

    public class EvnoLiaSerialBase : EvnoLiaCodeActivity
    {
        /// <summary>
        /// Zero, the field's default, means no configuration has been assigned; any other value,
        /// negative ones included, is returned by ComCfgId.
        /// </summary>
        internal int DefaultComCfg;
        public int ComCfgId 
        { 
            get
            {
                // Reading ComCfgId while DefaultComCfg is still zero throws, so it never returns
                // an id of 0.
                if (DefaultComCfg != 0)
                    return DefaultComCfg;
                throw new Exception("No Communications configuration found for device.");
            } 
        }
    }

    #endregion
}
