/*
 * Compares settings files with each other or against registry values, and can write golden values
 * back into the registry. SettingsHelper.ConvertFile parses each file into group → name → value
 * dictionaries. Every difference is added as a comma-separated row to one static log list shared
 * by all calls. Each public Compare method clears that list first and logs a header row once its
 * input files are found. A method returns true only when it logged no difference, and callers read
 * the rows afterwards through GetLogs. CompareItemList checks one group name by name, and
 * CheckGroups applies it across all groups of one side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace TalviTo.Utility
{
    public class GoldCheck
    {
        /// <summary>
        /// Static, so all comparisons in the process write to and read from the same list; it is
        /// created lazily on first use.
        /// </summary>
        private static List<string> theLogs;
        /// <summary>
        /// CheckValuesEqual reports differing values as well as missing names; CheckExistOnly
        /// reports only missing names.
        /// </summary>
        public enum FileTestTypes { CheckValuesEqual, CheckExistOnly };

        public static void log(string logString)
        {
            if (theLogs == null) theLogs = new List<String>();
            theLogs.Add(logString);
        }

        /// <summary>
        /// Returns the live list, not a copy. 'All Ok' is added only when the list is empty. After
        /// any Compare call the list is never empty, because each call logs either a missing-file
        /// row or the header row.
        /// </summary>
        public static List<string> GetLogs()
        {
            if (theLogs == null) theLogs = new List<String>();
            if ( theLogs.Count == 0 ) theLogs.Add("All Ok");
            return theLogs;
        }

        public static void ClearLogs()
        {
            theLogs = new List<string>();
        }

        /// <summary>
        /// Checks each name in golden against system; names present only in system are not
        /// reported. Values are compared with case-sensitive string equality. The fixed
        /// HKEY_LOCAL_MACHINE software prefix in a group name is shortened to '[..\' in log rows.
        /// </summary>
        private static bool CompareItemList(String groupName, String missingElementText, Dictionary<string, string> golden, Dictionary<string, string> system, FileTestTypes testType)
        {
            bool result = true;
            String key;
            foreach( KeyValuePair<string, string> pair in golden)
            {
                key = pair.Key;
                if (system.ContainsKey(key))
                {
                    if ( testType == FileTestTypes.CheckValuesEqual && ! pair.Value.Equals(system[key])) 
                    {
                        log(String.Format("{0}, {1}, values do not match, {2},{3}", groupName.Replace("[HKEY_LOCAL_MACHINE\\Software\\TalviTo\\", "[..\\"), pair.Key, pair.Value,system[key]));
                        result = false;
                    }
                }
                else
                {
                    log(String.Format("{0}, {1}, {2}", groupName.Replace("[HKEY_LOCAL_MACHINE\\Software\\TalviTo\\", "[..\\"), key, missingElementText));
                    result &= false;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks that every group and name in goldenFile appears in systemFile and, with
        /// CheckValuesEqual, has the same value. Extra entries in systemFile are not reported. When
        /// both files are missing, both are logged before false is returned.
        /// </summary>
        public static bool CompareGold(string goldenFile, string systemFile, FileTestTypes testType)
        {
            bool result = true;

            GoldCheck.ClearLogs();
            if (!File.Exists(goldenFile))
            {
                GoldCheck.log(String.Format("Golden File {0} does not exist", Path.GetFullPath(goldenFile)) );
                result = false;
            }
            if (!File.Exists(systemFile))
            {
                GoldCheck.log(String.Format("System File {0} does not exist", Path.GetFullPath(systemFile)));
                result = false;
            }
            if (!result)
            {
                return false;
            }
            Dictionary<String, Dictionary<String, String>> goldenSettings = SettingsHelper.ConvertFile(goldenFile);
            Dictionary<String, Dictionary<String, String>> systemSettings = SettingsHelper.ConvertFile(systemFile);

            GoldCheck.log("Group, Name, Error, Expected, Observed");
            result = CheckGroups(testType, "missing from system file", goldenSettings, systemSettings);
            return result;
        }
         

        public static bool CompareFileAgainstRegistry(string goldenFile, FileTestTypes testType)
        {
            bool result = true;
            String key;

            GoldCheck.ClearLogs();
            if (!File.Exists(goldenFile))
            {
                GoldCheck.log(String.Format("Golden File {0} does not exist", Path.GetFullPath(goldenFile)));
                result = false;
            }
            if (!result)
            {
                return false;
            }
            Dictionary<String, Dictionary<String, String>> goldenSettings = SettingsHelper.ConvertFile(goldenFile);

            GoldCheck.log("Group, Name, Error, Expected, Observed");
            Dictionary<string, string> registrySettings;

            // Each group name from goldenFile is used as-is as the registry key path. A null
            // result from ReadRegistryValues is treated as the key being absent, and that whole
            // group is reported in one row.
            foreach (KeyValuePair<string,Dictionary<string,string>> pair in goldenSettings)
            {
                key = pair.Key;
                registrySettings = SettingsHelper.ReadRegistryValues(key);
                if (registrySettings != null)
                {
                    if (!CompareItemList(key, "missing from Registry", pair.Value, registrySettings, testType ))
                    {
                        result = false;
                    }
                }
                else
                {
                    GoldCheck.log(String.Format("{0},, not in Registry", key));
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// filterFile chooses what to check: its group and value names are used and its values are
        /// ignored. goldenValueFile supplies the expected values and the registry supplies the
        /// observed ones. With update, missing or differing registry values are written from the
        /// gold file, but result is still set false. A false return therefore means differences
        /// were found, whether or not they were fixed.
        /// </summary>
        public static bool CompareRegistry(string goldenValueFile, string filterFile, bool update)
        {
            bool result = true;
            GoldCheck.ClearLogs();
            if (!File.Exists(goldenValueFile))
            {
                GoldCheck.log(String.Format("Golden Values File {0} does not exist", Path.GetFullPath(goldenValueFile)));
                return false;
            }
            if (!File.Exists(filterFile))
            {
                 GoldCheck.log(String.Format("Filter File {0} does not exist", Path.GetFullPath(filterFile)));
                return false;
            }
            Dictionary<String, Dictionary<String, String>> goldenValuesSettings = SettingsHelper.ConvertFile(goldenValueFile);
            Dictionary<String, Dictionary<String, String>> filterSettings = SettingsHelper.ConvertFile(filterFile);

            GoldCheck.log("Group, Name, Error, Expected, Observed");
            String group;
            Dictionary<string, string> registrySettings;
            String key;
            foreach (KeyValuePair<string, Dictionary<string, string>> pair in filterSettings)
            {
                group = pair.Key.Replace("[HKEY_LOCAL_MACHINE\\Software\\TalviTo\\", "[..\\");
                registrySettings = SettingsHelper.ReadRegistryValues(pair.Key);
                if (registrySettings == null)
                {
                    // In update mode a missing registry group is treated as empty, so every
                    // filtered name that has a gold value is written below.
                    if (update)
                    {
                        registrySettings = new Dictionary<string, string>();
                    }
                    else
                    {
                        if (goldenValuesSettings.ContainsKey(pair.Key))
                        {
                            log(String.Format("{0},, Group not in Registry", group));
                        }
                        else
                        {
                            log(String.Format("{0},, Group not in Registry nor Gold Value File", group));
                        }
                        result = false;
                        continue;
                    }
                }
                if (!goldenValuesSettings.ContainsKey(pair.Key))
                {
                    GoldCheck.log(String.Format("{0},, Group missing from Gold File", group));
                    result = false;
                }
                else
                {
                    Dictionary<string,string> goldValues = goldenValuesSettings[pair.Key];
                    foreach(KeyValuePair<string,string> item in pair.Value)
                    {
                        key = item.Key;
                        // A filtered name with no gold value is only reported; it is never
                        // written, even in update mode.
                        if ( !goldValues.ContainsKey(key))
                        {
                            if (registrySettings.ContainsKey(key))
                            {
                                GoldCheck.log(String.Format("{0},{1}, Missing from Gold File,,{2}", group, key, registrySettings[key]));
                            }
                            else
                            {
                                GoldCheck.log(String.Format("{0},{1}, In Filter but missing from Registry and Gold File", group, key));
                            }
                            result = false;
                        }
                        else
                        {
                            String goldValue = goldValues[key];
                            if ( registrySettings.ContainsKey(key))
                            {
                                // Case-sensitive comparison, so values that differ only in letter
                                // case count as different.
                                if ( !goldValue.Equals(registrySettings[key]) )
                                {
                                    result = false;
                                    if (update)
                                    {
                                        SettingsHelper.WriteRegistryValue(pair.Key, key, goldValue);
                                        GoldCheck.log(String.Format("{0},{1}, Updated Value to, {2}", group, key, goldValue));
                                    }
                                    else
                                    {
                                        GoldCheck.log(String.Format("{0},{1}, Expected Value not found, {2}, {3}", group, key, goldValue, registrySettings[key]));
                                    }
                                }

                            }
                            else
                            {
                                result = false;
                                if (update)
                                {
                                    SettingsHelper.WriteRegistryValue(pair.Key,key,goldValue);
                                    GoldCheck.log(String.Format("{0},{1}, Added Entry with Value,{2}", group, key, goldValue));
                                }
                                else
                                {
                                    GoldCheck.log(String.Format("{0},{1}, Missing from Registry,{2}", group, key, goldValue));
                                }
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Compares two settings files in both directions after removing excluded names from both.
        /// An empty or whitespace exclusionListName means no exclusions. Otherwise the exclusion
        /// file's groups and names select what to drop, and its values are ignored.
        /// </summary>
        public static bool CompareFilesWithExclusions(string fileAName, string fileBName, string exclusionListName, FileTestTypes testType)
        {
           
            bool result = true;
            GoldCheck.ClearLogs();
            if (!File.Exists(fileAName))
           {
                GoldCheck.log(String.Format("File {0} does not exist", Path.GetFullPath(fileAName)));
                result = false;
            }
            if (!File.Exists(fileBName))
            {
                 GoldCheck.log(String.Format("File {0} does not exist", Path.GetFullPath(fileBName)));
                result = false;
            }
            exclusionListName = exclusionListName.Trim();
            if (!String.IsNullOrEmpty(exclusionListName) && !File.Exists(exclusionListName))
            {
                GoldCheck.log(String.Format("Exclusionary File {0} does not exist", Path.GetFullPath(exclusionListName)));
                result = false;
            }
            if (!result)
            {
                return false;
            }
            Dictionary<String, Dictionary<String, String>> fileASettings = SettingsHelper.ConvertFile(fileAName);
            Dictionary<String, Dictionary<String, String>> fileBSettings = SettingsHelper.ConvertFile(fileBName);

            // Exclusions prune the parsed dictionaries in place. A group emptied on one side is
            // removed only when the other side's group is also empty or absent. Example: excluding
            // G/x with A[G]={x:1} and B[G]={x:2,y:3} leaves A[G] empty and B[G]={y:3}. Both groups
            // remain, and y is logged as missing from file A.
            if (!String.IsNullOrEmpty(exclusionListName))
            {
                Dictionary<String, Dictionary<String, String>> exclusions = SettingsHelper.ConvertFile(exclusionListName);
                Dictionary<string, string> aValues;
                Dictionary<string, string> bValues;
                foreach (KeyValuePair<string, Dictionary<string, string>> pair in exclusions)
                {
                    aValues = null;
                    bValues = null;
                    if (fileASettings.ContainsKey(pair.Key))
                    {
                        aValues = fileASettings[pair.Key];
                        foreach (string valueKey in pair.Value.Keys)
                        {
                            if (aValues.ContainsKey(valueKey))
                            {
                                aValues.Remove(valueKey);
                            }
                        }
                    }
                    if (fileBSettings.ContainsKey(pair.Key))
                    {
                        bValues = fileBSettings[pair.Key];
                        foreach (string valueKey in pair.Value.Keys)
                        {
                            if (bValues.ContainsKey(valueKey))
                            {
                                bValues.Remove(valueKey);
                            }
                        }
                        if (bValues.Keys.Count == 0)
                        {
                            if (aValues == null)
                            {
                                fileBSettings.Remove(pair.Key);
                            } else if ( aValues.Keys.Count == 0)
                            {
                                fileBSettings.Remove(pair.Key);
                                fileASettings.Remove(pair.Key);
                            }
                        }
                    }
                    else
                    {
                        if (aValues != null)
                        {
                            if (aValues.Keys.Count == 0)
                            {
                                fileASettings.Remove(pair.Key);
                            }
                        }
                    }
                }
            }
            GoldCheck.log("Group, Name, Error, File A, File B");
            // Two passes make the check symmetric: a name missing on either side is reported once.
            // With CheckValuesEqual, a differing value is logged in both passes, and in the second
            // row the File A and File B columns are swapped relative to the header.
            result &= CheckGroups(testType, "missing from file B", fileASettings, fileBSettings);
            result &= CheckGroups(testType, "missing from file A", fileBSettings, fileASettings);
            return result;
        }

        /// <summary>
        /// Runs CompareItemList for every group of fileA that fileB also has, and logs each group
        /// missing from fileB; groups only in fileB are ignored. The group-missing row uses the
        /// full group name, without the prefix shortening that CompareItemList applies.
        /// </summary>
        private static bool CheckGroups(FileTestTypes testType, String elementMissingText, Dictionary<String, Dictionary<String, String>> fileA, Dictionary<String, Dictionary<String, String>>fileB)
        {
            bool result = true;
            Dictionary<string, string> aValueDict;
            foreach (KeyValuePair<String, Dictionary<String, String>> pair in fileA)
            {
                if (fileB.ContainsKey(pair.Key))
                {
                    aValueDict = fileB[pair.Key];
                    if (!CompareItemList(pair.Key, elementMissingText, pair.Value, aValueDict, testType))
                    {
                        result = false;
                    }
                }
                else
                {
                    GoldCheck.log(String.Format("{0},, {1}", pair.Key, elementMissingText));
                    result = false;
                }
            }
            return result;
        }
    }
}
