/*
 * Reads one workflow's section of the workflow configuration file into a flat NanoWorkflowKey and
 * writes edited values back. Reading walks the config object tree under the configured root path
 * and the workflow type, recursively. Each property becomes a NanoConfigKeyItem keyed by its full
 * path and tagged with its nesting depth, and value properties pass through NanoConfigKeyCaster.
 * Writing pushes each Dirty item's ValueNew into its property, validates channel lists, saves the
 * file and then clears the dirty flags. The instance keeps the workflow key and config file of its
 * latest call in fields, so calls on one instance share that state.
 */
using System;
using System.IO;
using System.Linq;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoIO;
using TalviTo.DigitalAnalyzer;
using TalviTo.DigitalAnalyzer.ServiceTool;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowFile
    {
        string m_Error;
        /// <summary>
        /// Root configuration path from NanoAssemblyST; every section path built here starts with
        /// it.
        /// </summary>
        string m_ConfigKey;
        /// <summary>
        /// Current nesting level while ProcessSubKey recurses; each item stores it as Level.
        /// </summary>
        Int32 m_Depth;
        NanoWorkflowKey m_WorkflowKeyObj;
        /// <summary>
        /// Config file loaded by the latest Open, or borrowed from the first item in Update. Write
        /// saves this instance.
        /// </summary>
        NanoWorkflowConfigFile m_WorkflowConfigFile;

        public NanoWorkflowFile()
        {
            var assembly = new NanoAssemblyST();
            m_ConfigKey = assembly.ConfigPathST.ToString();
            m_WorkflowKeyObj = null;
        }

        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Section path for the current key, e.g. root\LaneCenters for type LaneCenters. It needs
        /// m_WorkflowKeyObj to be set first, which Read does before reading.
        /// </summary>
        string GetSubKeyPath()
        {
            return string.Format("{0}\\{1}", m_ConfigKey, m_WorkflowKeyObj.Type);
        }

        ConfigPropertyInfo Open(bool bWrite)
        {
            return Open(bWrite, GetSubKeyPath());
        }

        /// <summary>
        /// Loads a fresh NanoWorkflowConfigFile on each call and resolves SubKeyPath in its root
        /// config. A load error is copied to m_Error, but the lookup still runs, so callers check
        /// Error as well as the result.
        /// </summary>
        ConfigPropertyInfo Open(bool bWrite,string SubKeyPath)
        { 
            m_WorkflowConfigFile = NanoWorkflowConfigFile.NewInstance;

            if (!string.IsNullOrEmpty(m_WorkflowConfigFile.Error))
                { m_Error = m_WorkflowConfigFile.Error; }

            return  NanoConfigNavigator.GetPropertyByPath(m_WorkflowConfigFile.RootConfig, SubKeyPath);
        }

        public NanoWorkflowKey Read(NanoWorkflowType wType)
        {
            // Assigned before the read so that GetSubKeyPath and ProcessSubKey build into this
            // key.
            m_WorkflowKeyObj = new NanoWorkflowKey(wType);
            try
            {
                NanoConfigKeyCaster caster = new NanoConfigKeyCaster();
                if (!ReadSubKey(caster))
                    {return null;}
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to read {0}: {1}", wType, ex.Message);
                return null;
            }
            return m_WorkflowKeyObj;
        }

        /// <summary>
        /// Reads the workflow, then lets the key fill or replace options for that type. options is
        /// passed by ref because some types get replaced with the section object itself.
        /// </summary>
        public bool Read(NanoWorkflowType wType, ref object options)
        {
            NanoWorkflowKey keyObj = Read(wType);
            if (keyObj == null) { return false; }
            if (!keyObj.Update(ref options,wType))
                { m_Error = keyObj.Error; return false; }
            return true;
        }

        public bool Read(NanoGeneralOptions options)
        {
            NanoGeneralOptions config = null;
            try
            {
                // Cleared first, so the Error check below only sees a failure from this Open.
                m_Error = null;
                string SubKeyPath = string.Format("{0}\\{1}", m_ConfigKey,"General");
                // The General section is cast straight to NanoGeneralOptions. Only the five fields
                // below are copied into the caller's object.
                config = (NanoGeneralOptions)Open(false,SubKeyPath).Value;
                if (config == null)
                {
                    m_Error = "Failed to open config key";
                    return false;
                }
                if (!string.IsNullOrEmpty(Error))
                {
                    m_Error = Error;
                    return false;
                }
                options.IgnoreSafeZ = config.IgnoreSafeZ;
                options.ImageClipPctHigh = config.ImageClipPctHigh;
                options.ImageClipPctLow = config.ImageClipPctLow;
                options.LogStartupProgress = config.LogStartupProgress;
                options.SaveImages = config.SaveImages;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to read {0}: {1}", "General", ex.Message);
                return false;
            }
            return true;
        }

        bool ReadSubKey(NanoConfigKeyCaster caster)
        {
            // Depth restarts at zero, so top-level properties get Level 0.
            m_Depth = 0;
            ConfigPropertyInfo mainKeyobj = Open(false);
            // The raw section object is kept on the key so that NanoWorkflowKey's Update overloads
            // can cast it to the workflow's config type.
            m_WorkflowKeyObj.ConfigObject = mainKeyobj.Value;
            return ProcessSubKey(caster, mainKeyobj);
        }

        bool ProcessSubKey(NanoConfigKeyCaster caster, ConfigPropertyInfo configKey, string parentPath = "")
        {
            // On the top-level call, paths start at the workflow's section path.
            if (string.IsNullOrEmpty(parentPath))
            { parentPath = GetSubKeyPath(); }
            ConfigProperties properties = NanoConfigNavigator.GetProperties(configKey.Value, configKey.IsUserHidden, parentPath);
            
            foreach (ConfigPropertyInfo item in properties.Values)
                try
                {
                    NanoConfigKeyItem wKeyItem = new NanoConfigKeyItem(item.SerializeAsName);
                    wKeyItem.PropInfo = item;
                    wKeyItem.ConfigFile = m_WorkflowConfigFile;
                    wKeyItem.Hidden = item.IsUserHidden;
                    wKeyItem.Level = m_Depth;
                    // A leaf property stores its value as text, or leaves it unset when null, then
                    // goes through the caster before being added under its full path.
                    if (item.IsValue)
                    {
                        if (item.Value != null)
                        { wKeyItem.Value = item.Value.ToString(); }
                        caster.Cast(wKeyItem);
                        m_WorkflowKeyObj.Members.Add(Path.Combine(parentPath, item.SerializeAsName), wKeyItem);
                    }
                    else
                    {
                        // A nested object gets a placeholder item with no value. Its own
                        // properties are then added one level deeper under its path, e.g.
                        // section\SlotPosition1 and then section\SlotPosition1\<axis>.
                        wKeyItem.Value = null;
                        m_WorkflowKeyObj.Members.Add(Path.Combine(parentPath, item.SerializeAsName), wKeyItem);
                        m_Depth++;
                        ProcessSubKey(caster, item, Path.Combine(parentPath, item.SerializeAsName));
                        m_Depth--;
                    }
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException, for example from Members.Add on a duplicate path,
                    // stops the walk with false and names the property.
                    m_Error = string.Format("Failed to import {0}: {1}", item.SerializeAsName, ex.Message);
                    return false;
                }
            return true;
        }

        public bool Write(NanoWorkflowKey wKeyObj)
        {
            try
            {
                if (Update(wKeyObj))  // first write validates and doesn't clear Dirty/ValueNew
                {
                    
                    if (m_WorkflowConfigFile != null)
                    {
                        // The file is saved before the flags are cleared, so a failed save leaves
                        // items Dirty with their ValueNew kept for another attempt.
                        if (!m_WorkflowConfigFile.WriteConfigFile(true, true))
                        {
                            m_Error = m_WorkflowConfigFile.Error;
                            return false;
                        }
                        Update(wKeyObj, true); // second write clears Dirty/ValueNew
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to write items: {0}", ex.Message);
            }
            return false;
        }

        public bool Update(NanoWorkflowKey wKeyObj, bool ClearIsDirty = false)
        {
            try
            {
                // The given key becomes this instance's current key.
                m_WorkflowKeyObj = wKeyObj;
            
                foreach (NanoConfigKeyItem item in wKeyObj.Members.Values)
                {
                    // Takes the config file from an item when none is loaded yet, e.g. when the
                    // key was read by another NanoWorkflowFile instance.
                    if (m_WorkflowConfigFile == null)
                        { m_WorkflowConfigFile = item.ConfigFile; }
                    if (item.Dirty)
                    {
                        // Writes the new text into the config object through its property info and
                        // mirrors it in Value. With ClearIsDirty the item then reads as unchanged,
                        // with an empty ValueNew.
                        item.PropInfo.UpdatePropertyValue(item.ValueNew);
                        item.Value = item.ValueNew;
                        if (ClearIsDirty)
                        {
                            item.Dirty = false;
                            item.ValueNew = "";
                        }                
                    }
                }
                // Validation covers the whole root config on every pass, not only the changed
                // items. With no items and no file loaded, this call throws and the catch returns
                // false.
                if(!m_WorkflowConfigFile.ValidateChannelLists(m_WorkflowConfigFile.RootConfig.nCounter))
                {   
                    m_Error = m_WorkflowConfigFile.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to write items: {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Reads the LaneCenters section fresh, puts the result's first lane center into
        /// SlotPosition1 and saves it with the two-pass Write.
        /// </summary>
        public bool Write(NanoLaneCentersResult result)
        {
            NanoWorkflowKey mappedConfigObj = Read(NanoWorkflowType.LaneCenters);
            if (mappedConfigObj == null)
                { return false; }

            if (!mappedConfigObj.Apply(result))
                { m_Error = mappedConfigObj.Error; return false; }
            
            if (!Write(mappedConfigObj))
                { return false;}

            return true;
        }
    }
}
