/*
 * Saves, restores and audits instrument configuration held in the Windows registry and in settings
 * files that use the regedit export layout: bracketed key paths as group headers, each followed by
 * name=value lines. ConvertFile parses such a file into a case-insensitive dictionary of groups,
 * each mapping names to values that keep their quotes and type prefixes such as dword: or hex:,
 * and WriteFile writes that shape back. The registry readers build the same shape and double
 * backslashes, so a saved file reads back unchanged through ConvertFile. Saving goes from registry
 * to dictionary to WriteFile, restoring goes from file through ConvertFile and a filter into
 * WriteRegistryValue, and the two check methods compare settings against a gold copy limited by a
 * pass filter, returning a comma-separated report. The nested Instrument type classifies the
 * machine from the registry or an archived registry file, which decides which registry trees
 * saveRegistry includes.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using TalviTo.Utility.Extensions;

namespace TalviTo.Utility
{
    /// <summary>
    /// Stateless helper: every method is static, and the only shared data are the three bracketed
    /// key paths, which Instrument uses to tell OEM and RUO machines apart.
    /// </summary>
    public class SettingsHelper
    {
        // registry keys
        private const string oemPSKey = @"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\nCounter Prep Station\Configuration\InternalFlags]";
        /// <summary>
        /// Key paths are kept in the bracketed header form used in settings files, so one constant
        /// can be passed to ReadRegistryValues and also looked up in a dictionary returned by
        /// ConvertFile.
        /// </summary>
        private const string oemDAKey = @"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\nCounter\DigitalAnalyzer\Configuration2\Settings]";
        /// <summary>
        /// Instrument treats a machine as RUO when this key holds more than two values.
        /// </summary>
        private const string ruoKey = @"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\InstallShell]";

        /// <summary>
        /// Read registry values from the key specified
        /// </summary>
        /// <param name="registryKey">the key to open</param>
        /// <returns>a dictionary for the registry values</returns>
        public static Dictionary<string, string> ReadRegistryValues(string registryKey)
        {
            string key = string.Empty;
            RegistryKey subKey = null;
            // create the subkey
            if (registryKey.StartsWith(@"[HKEY_LOCAL_MACHINE\"))
            {
                // The prefix [HKEY_LOCAL_MACHINE\ is 20 characters, so this drops it and the
                // closing bracket: [HKEY_LOCAL_MACHINE\SOFTWARE] (29 characters) gives
                // Substring(20, 8), which is SOFTWARE.
                key = registryKey.Substring(20, registryKey.Length - 21);
                subKey = Registry.LocalMachine.OpenSubKey(key);
            }
            else if (registryKey.StartsWith(@"[HKEY_CURRENT_USER\"))
            {
                // Same trimming for the 19-character [HKEY_CURRENT_USER\ prefix; any other root
                // leaves subKey null.
                key = registryKey.Substring(19, registryKey.Length - 20);
                subKey = Registry.CurrentUser.OpenSubKey(key);
            }
            // Null is returned both for an unsupported root and for a key that does not exist;
            // backupSettings and GetInstrument test for it.
            if (subKey == null)
            {
                return null;
            } // key doesn't exist

            // grab list of value names to read from the registry
            string[] subKeyList = subKey.GetValueNames();
            Dictionary<string, string> regValues = new Dictionary<string, string>();
            foreach (string regValueName in subKeyList)
            {
                // Only REG_SZ values are kept and other kinds are dropped, so backupSettings
                // reports a DWORD or binary entry named in its template as not found.
                if (subKey.GetValueKind(regValueName) != RegistryValueKind.String) { continue; }
                // Name and value are wrapped in double quotes so they match what ConvertFile makes
                // of a line such as "Name"="Value", where both halves keep their quotes.
                // Backslashes are not doubled here; callers that write the result to a file do
                // that themselves.
                regValues.Add("\"" + regValueName + "\"", "\"" + subKey.GetValue(regValueName).ToString() + "\"");
            }
            subKey.Close();

            return regValues;
        }

        /// <summary>
        /// Writes one value given in the textual form ConvertFile produces. A dword: prefix becomes
        /// REG_DWORD, a hex: prefix becomes REG_BINARY, and anything else is stored as a string. An
        /// unsupported root returns without writing anything.
        /// </summary>
        public static void WriteRegistryValue(string registryKey, string valueName, string value)
        {
            const NumberStyles hexStyle = NumberStyles.HexNumber;
            string key = string.Empty;
            RegistryKey subKey = null;
            // create the subkey
            if (registryKey.StartsWith(@"[HKEY_LOCAL_MACHINE\"))
            {
                key = registryKey.Substring(20, registryKey.Length - 21);
                // CreateSubKey rather than OpenSubKey, so restoring onto a machine that lacks the
                // key creates the whole path and returns a writable handle.
                subKey = Registry.LocalMachine.CreateSubKey(key);
            }
            else if (registryKey.StartsWith(@"[HKEY_CURRENT_USER\"))
            {
                key = registryKey.Substring(19, registryKey.Length - 20);
                subKey = Registry.CurrentUser.CreateSubKey(key);
            }
            else
            {
                return;
            }
            // Stripping quotes undoes the quoting added by ReadRegistryValues and getRegistryNode.
            // It also removes any leading or trailing spaces, tabs or quote characters that belong
            // to the string data itself.
            char[] charsToRemove = { ' ', '\r', '\n', '\t', '"', '\'' };
            valueName = valueName.Trim(charsToRemove);
            value = value.Trim(charsToRemove);
            if (value.StartsWith("dword:"))
            {
                value = value.Substring("dword:".Length);
                uint convertedValue;
                // The digits after dword: are read as hexadecimal with no 0x prefix, e.g.
                // dword:0000001a gives 26.
                bool succeeded = uint.TryParse(value, hexStyle, null, out convertedValue);
                if (succeeded)
                {
                    // The unchecked cast keeps the bit pattern of values above int.MaxValue:
                    // dword:ffffffff parses to 4294967295 and is passed as -1, which the registry
                    // holds as 0xFFFFFFFF.
                    subKey.SetValue(valueName, unchecked((int)convertedValue), RegistryValueKind.DWord);
                }
                else
                {
                    // A malformed dword throws with the key and value name. restoreRegistry does
                    // not catch it, so later values in that restore are not written.
                    throw new Exception("Invalid dword registry value (" + subKey.ToString() + @"\" + valueName + ")");
                }
            }
            else if (value.StartsWith("hex:"))
            {
                value = value.Substring("hex:".Length);
                byte[] bytearray;
                // Bytes are comma-separated two-digit hex, e.g. hex:0a,ff gives {0x0A, 0xFF}.
                // Wrapped lines were already joined by ConvertFile, and each keeps its trailing
                // comma, so the join gives one list. An empty element, such as one left by a
                // trailing comma, fails TryParse and throws.
                string[] toCheck = value.Split(',');
                bytearray = new byte[toCheck.Length];
                for (int i = 0; i < toCheck.Length; i++)
                {
                    var succeeded = byte.TryParse(toCheck[i], hexStyle, null, out bytearray[i]);
                    if (!succeeded)
                    {
                        throw new Exception("Invalid binary registry value (" + subKey.ToString() + @"\" + valueName + ")");
                    }
                }
                subKey.SetValue(valueName, bytearray, RegistryValueKind.Binary);
            }
            else
            {
                // With no kind given, SetValue stores a string as REG_SZ.
                subKey.SetValue(valueName, value);
            }
            subKey.Close();
        }

        //Convert regedt32 or regedit file to Dictionary group to array of name value
        public static Dictionary<string, Dictionary<string, string>> ConvertFile(string path)
        {

            // Each group is keyed by its full header line. The outer dictionary ignores case, so
            // headers spelled SOFTWARE and Software name the same group, but the inner name
            // dictionaries compare names exactly, quotes included. A missing file throws from
            // File.OpenRead; the reader is closed in the finally block either way.
            TextReader reader = null;
            Dictionary<string, Dictionary<string, string>> convertedSettings
                = new Dictionary<string, Dictionary<string, string>>(StringComparer.CurrentCultureIgnoreCase);
            try
            {
                reader = new StreamReader(File.OpenRead(path));
                Dictionary<string, string> currentGroup = null;
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    // Trimming the start lets indented continuation lines and names begin at their
                    // first visible character.
                    line = line.Trim();
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (!line.StartsWith(";")) // if not a comment line
                        {
                            // is the line continued to the next
                            if (line.EndsWith(@"\")) // if so read all the continued lines and convert to one line
                            {
                                // Each pass removes the trailing backslash and appends the next
                                // line without its indentation. A binary value wrapped as
                                // hex:0A,0B,\ followed by an indented 0C becomes hex:0A,0B,0C.
                                do
                                {
                                    line = line.TrimEnd('\\');
                                    line += reader.ReadLine().TrimStart();
                                } while (line.EndsWith(@"\"));
                            }
                            // The whole trimmed line, brackets included, is the group key; this is
                            // the same form as the key constants and the strings given to
                            // ReadRegistryValues.
                            if (line.StartsWith("[")) // a group line
                            {
                                // A header seen twice reopens the existing group, so the entries
                                // of both sections merge rather than replace each other.
                                if (convertedSettings.ContainsKey(line))
                                {
                                    currentGroup = convertedSettings[line];
                                }
                                else
                                {
                                    currentGroup = new Dictionary<string, string>();
                                    convertedSettings.Add(line, currentGroup); // normal dictionary logic will propagate to the convertedSettings
                                }
                            }
                            else if (currentGroup != null)
                            {
                                // Lines before the first header have no group and are dropped, as
                                // are lines without '='. The split is at the first '=', so any
                                // later '=' stays in the value.
                                int indexOfEquals = line.IndexOf('=');
                                if (indexOfEquals != -1) // if found add to the currentGroup
                                {
                                    if (indexOfEquals == (line.Length - 1)) // special case, empty value
                                    {
                                        string keyString = line.Substring(0, indexOfEquals);
                                        // The empty value is recorded only if the name is not
                                        // already in the group.
                                        if (!currentGroup.ContainsKey(keyString))
                                        {
                                            currentGroup.Add(keyString, string.Empty);
                                        }
                                    }

                                    if (indexOfEquals != (line.Length - 1))
                                    {
                                        string key = line.Substring(0, indexOfEquals);
                                        // The line "Path"="C:\\Data" gives the name "Path" and the
                                        // value "C:\Data". The quotes stay and only the doubled
                                        // backslash collapses; dword: and hex: prefixes are kept
                                        // for WriteRegistryValue.
                                        string value = line.Substring(indexOfEquals + 1).Trim();
                                        // Double backslash replacement
                                        value = value.Replace(@"\\", @"\");
                                        // The first occurrence wins: a repeated name in the same
                                        // group keeps its earlier value.
                                        if (!currentGroup.ContainsKey(key))
                                        {
                                            currentGroup.Add(key, value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // A file with no header lines gives an empty dictionary.
            return convertedSettings;
        }

        /// <summary>
        /// Writes the groups in the dictionary's enumeration order, each as a header, its
        /// name=value lines and a blank separator, and replaces any existing file. Values are
        /// written exactly as given, so callers must already have doubled backslashes and added
        /// quotes or type prefixes for ConvertFile to read the file back unchanged.
        /// </summary>
        public static void WriteFile(Dictionary<string, Dictionary<string, string>> settingsInfo, string comment, string fileName)
        {
            StreamWriter sw = new StreamWriter(File.Create(fileName));

            // comment line
            if (!string.IsNullOrEmpty(comment))
            {
                // The ';' prefix marks this as a line that ConvertFile skips.
                sw.WriteLine("; {0}", comment);
            }

            // each of the lines is a dictionary
            foreach (KeyValuePair<string, Dictionary<string, string>> group in settingsInfo)
            {
                sw.WriteLine("{0}", group.Key);
                foreach (KeyValuePair<string, string> name in group.Value)
                {
                    // A value with embedded line breaks, as built by BinaryKeyToRegString, spans
                    // several lines that ConvertFile rejoins through their trailing backslashes.
                    sw.WriteLine("{0}={1}", name.Key, name.Value);
                }
                sw.WriteLine("");
            }
            sw.Flush();
            sw.Close();
        }

        // this script saves settings the registry from the ICD file which is a regedt32 format file but we will reuse the convert method
        // to get a Dictionary<<string,Dictionary<string,string>> and extract the relevant information from the registry.
        public static void backupSettings(string templateFileName, string destinationPath)
        {
            // The template file supplies only group headers and value names; its values are
            // ignored, and the live registry supplies the data that is written.
            List<string> logInfo = new List<string>();
            Dictionary<string, Dictionary<string, string>> templateSettings = ConvertFile(templateFileName);
            Dictionary<string, Dictionary<string, string>> machineSettings =
                new Dictionary<string, Dictionary<string, string>>();

            foreach (KeyValuePair<string, Dictionary<string, string>> templateGroup in templateSettings)
            {
                // ReadRegistryValues returns only string values, so DWORD or binary entries named
                // in the template never match and are left out of the backup.
                Dictionary<string, string> machineRegistry = ReadRegistryValues(templateGroup.Key);
                if (machineRegistry == null)
                {
                    logInfo.Add(string.Format("{0} not found", templateGroup.Key));
                    continue;
                }
                Dictionary<string, string> machineRegistryItems = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> templateValue in templateGroup.Value)
                {
                    // The names match because both sides keep their surrounding quotes.
                    if (machineRegistry.ContainsKey(templateValue.Key))
                    {
                        // Backslashes are doubled so that ConvertFile, which turns each doubled
                        // backslash back into one, reads the original string on restore.
                        machineRegistryItems.Add(templateValue.Key, machineRegistry[templateValue.Key].Replace(@"\", @"\\"));
                    }
                    else
                        logInfo.Add(string.Format("{0} not found in {1}", templateValue.Key, templateGroup.Key));
                }
                // The group is kept whenever the live key has any string values, even if none of
                // the template's names matched; in that case only its header is written.
                if (machineRegistry.Count > 0)
                {
                    machineSettings.Add(templateGroup.Key, machineRegistryItems);
                }
            }

            // write the contents to the destinationPath
            string comment = string.Format("{0} Registry Storage, {1}", System.Net.Dns.GetHostName(), DateTime.Now);
            // WriteFile replaces any existing file at destinationPath.
            WriteFile(machineSettings, comment, destinationPath);
        }

        /// <summary>
        /// Create the dictionary for registry node keyed on the nodes name and values being a dictionary of name values pairs
        /// Recursively calls itself and builds the dictionary from all subkeys
        /// </summary>
        /// <param name="registryKey"></param>
        /// <returns>A dictionary of nodes with values under each</returns>
        private static Dictionary<string, Dictionary<string, string>> getRegistryNode(string registryKey)
        {
            // Walks a key and all of its subkeys depth-first into one flat dictionary keyed by
            // bracketed path, with each key added before its children. This is the shape
            // ConvertFile returns, so saveRegistry can pass the result straight to WriteFile.
            Dictionary<string, Dictionary<string, string>> registryValues = new Dictionary<string, Dictionary<string, string>>();

            string key = string.Empty;
            RegistryKey subKey = null;
            // create the subkey
            if (registryKey.StartsWith(@"[HKEY_LOCAL_MACHINE\"))
            {
                // Same 20- and 19-character prefix trimming as ReadRegistryValues.
                key = registryKey.Substring(20, registryKey.Length - 21);
                subKey = Registry.LocalMachine.OpenSubKey(key);
            }
            else if (registryKey.StartsWith(@"[HKEY_CURRENT_USER\"))
            {
                key = registryKey.Substring(19, registryKey.Length - 20);
                subKey = Registry.CurrentUser.OpenSubKey(key);
            }
            if (subKey == null)
            {
                return null; // key doesn't exist
            }

            // grab list of value names to read from the registry
            string[] subKeyList = subKey.GetValueNames();
            Dictionary<string, string> regValues = new Dictionary<string, string>();
            foreach (string regValueName in subKeyList)
            {
                // Handle different value types
                switch (subKey.GetValueKind(regValueName))
                {
                    case RegistryValueKind.String:
                        // String values are quoted and have their backslashes doubled, ready for
                        // WriteFile.
                        regValues.Add("\"" + regValueName + "\"", "\"" + subKey.GetValue(regValueName).ToString().Replace(@"\", @"\\") + "\"");
                        break;
                    case RegistryValueKind.DWord:
                        // Lower-casing the kind name gives the dword prefix that
                        // WriteRegistryValue recognises. The value is written as eight hex digits:
                        // a stored -1 becomes dword:FFFFFFFF and 26 becomes dword:0000001A.
                        regValues.Add("\"" + regValueName + "\"", subKey.GetValueKind(regValueName).ToString().ToLower()
                                        + ":" + unchecked((uint)Convert.ToInt32(subKey.GetValue(regValueName))).ToString("X8"));
                        break;
                    case RegistryValueKind.Binary:
                        // Binary data becomes a hex: list, which may wrap over several lines.
                        regValues.Add("\"" + regValueName + "\"", BinaryKeyToRegString(regValueName, (Byte[])subKey.GetValue(regValueName)));
                        break;
                    default:
                        // Other kinds, such as expandable strings, multi-strings and QWORDs, are
                        // not saved; continue moves on to the next value name.
                        continue;
                }
            }

            // The subkey names are read before Close because the handle cannot be used afterwards.
            string[] subKeys = subKey.GetSubKeyNames(); // loop to get the registry nodes that branch from this one
            subKey.Close();

            registryValues.Add(registryKey, regValues);
            // iterate through subkeys and get the values for them as well and add them to the currect key
            foreach (string subKeyEntry in subKeys)
            {
                // Builds the child path by putting the subkey name before the closing bracket:
                // [HKEY_LOCAL_MACHINE\SOFTWARE\A] with child B becomes
                // [HKEY_LOCAL_MACHINE\SOFTWARE\A\B].
                string modifiedKey = registryKey.Replace("]", @"\" + subKeyEntry + "]");
                Dictionary<string, Dictionary<string, string>> subKeyResult = getRegistryNode(modifiedKey);
                // Child results are merged with Add. Each path appears once in a walk, so no key
                // is added twice.
                foreach(KeyValuePair<string, Dictionary<string, string>> resultEntry in subKeyResult)
                    registryValues.Add(resultEntry.Key, resultEntry.Value);
            }
            return registryValues;
        }

        /// <summary>
        /// Formats the bytes as a regedit hex: list wrapped below 80 columns, then strips the
        /// leading quoted name and '='. Only the value remains, and WriteFile puts name= back in
        /// front of it.
        /// </summary>
        private static string BinaryKeyToRegString(string keyName, byte[] bytes)
        {
            StringBuilder result = new StringBuilder();
            StringBuilder currentLine = new StringBuilder();

            // Length of the quoted name plus '='. For the name K, the prefix "K"= is 4 characters.
            int typeCount = keyName.Length + 3;
            currentLine.AppendFormat(@"""{0}""=hex:", keyName);
            foreach (Byte b in bytes)
            {
                // Wraps before a byte would bring the line to 80 characters: the line ends with a
                // backslash and the next one starts with two spaces. The name prefix is counted
                // here, so the first line has the right width once WriteFile restores name= in
                // front.
                if (currentLine.Length + 3 >= 80)
                {
                    currentLine.Append(@"\");
                    result.AppendLine(currentLine.ToString());
                    currentLine = new StringBuilder();
                    currentLine.Append("  ");
                }

                currentLine.AppendFormat("{0},", b.ToString("X2"));
            }
            result.Append(currentLine.ToString());
            // Drops the name prefix and the final comma. For the name K and bytes 0A,0B, the
            // buffer is "K"=hex:0A,0B, (14 characters), and Substring(4, 9) returns hex:0A,0B.
            return result.ToString().Substring(typeCount, (result.Length - (typeCount + 1)));
        }

        // the saveRegistry function combines the nCounter and TalviTo nodes for the current machine and writes the manifest file into the
        // directory specified
        public static void saveRegistry(string saveFileName, SettingsHelper.Instrument machine)
        {
            // The whole HKLM tree below is always saved. A second HKLM tree is added for prep
            // stations and the HKCU tree for Gen3 instruments, so machine must describe the
            // computer being saved, as Instrument.GetInstrument does.
            Dictionary<string, Dictionary<string, string>> registryValues
                = getRegistryNode(@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]");

            if (machine.isPrep)
            {
                // Prep stations keep a second HKLM software tree, which is merged only when it
                // exists.
                Dictionary<string, Dictionary<string, string>> sydavanList = getRegistryNode(@"[HKEY_LOCAL_MACHINE\SOFTWARE\SydaVan]");
                if (sydavanList != null)
                {
                    foreach (var sydavanEntry in sydavanList)
                    {
                        // These paths lie under a different software key from the first tree, so
                        // Add does not meet a duplicate.
                        registryValues.Add(sydavanEntry.Key, sydavanEntry.Value);
                    }
                }
            }
            if (machine.isGen3)
            {
                // Gen3 machines also keep settings under the current user. Those paths start with
                // [HKEY_CURRENT_USER\, so they cannot clash with the HKLM entries.
                var NanoHKCU = getRegistryNode(@"[HKEY_CURRENT_USER\SOFTWARE\TalviTo]");
                if (NanoHKCU != null)
                {
                    foreach (var NanoHKCUEntry in NanoHKCU)
                    {
                        registryValues.Add(NanoHKCUEntry.Key, NanoHKCUEntry.Value);
                    }
                }
            }

            // write the contents to the saveFileName
            string comment = string.Format("{0} Registry Storage, {1}", System.Net.Dns.GetHostName(), DateTime.Now);
            // The header comment records the host name and the time; ConvertFile skips it when
            // reading the file back.
            WriteFile(registryValues, comment, saveFileName);
        }

        // this function reads the storedFileName and pass filter values into a dictionary, recursively runs through the values in the
        // filter dictionary and writes the values from the stored dictionary to the registry
        public static void restoreRegistry(string storedFileName, string passFilterFileName)
        {
            // Writes back only the values that the filter file names. Each filter group selects
            // stored groups, and each name in it selects a value; the filter's own values are
            // ignored. A name that the filter lists but the stored file lacks is skipped without
            // notice.
            Dictionary<string, Dictionary<string, string>> storedValues = ConvertFile(storedFileName);
            Dictionary<string, Dictionary<string, string>> filterValues = ConvertFile(passFilterFileName);

            foreach (KeyValuePair<string, Dictionary<string, string>> filterChild in filterValues)
            {
                // A '*' in a filter header makes it a pattern that can select many stored groups.
                if (filterChild.Key.Contains('*'))
                {
                    List<string> results = new List<string>();
                    // Backslash is escaped first, so the escapes added next for '.', '[' and ']'
                    // are not doubled again. For example, [HKEY_LOCAL_MACHINE\SOFTWARE\A\*]
                    // becomes \[HKEY_LOCAL_MACHINE\\SOFTWARE\\A\\.*\].
                    string regEx = filterChild.Key.Replace(@"\", @"\\");
                    regEx = regEx.Replace(".", @"\.");
                    regEx = regEx.Replace("[", @"\[");
                    regEx = regEx.Replace("]", @"\]");
                    regEx = regEx.Replace("*", ".*");
                    // The pattern is case-sensitive, unlike the exact group lookup below. Since .*
                    // also spans backslashes, A\* matches A\B and deeper keys such as A\B\C alike.
                    Regex filterRegEx = new Regex(regEx);
                    foreach (string keyEntry in storedValues.Keys)
                    {
                        if (filterRegEx.IsMatch(keyEntry))
                        {
                            Dictionary<string, string> storedNameValue = storedValues[keyEntry];
                            foreach (KeyValuePair<string, string> filterNameValue in filterChild.Value)
                            {
                                if (storedNameValue.ContainsKey(filterNameValue.Key))
                                {
                                    // The stored value still carries its quotes or its dword: or
                                    // hex: prefix, which WriteRegistryValue interprets.
                                    WriteRegistryValue(keyEntry, filterNameValue.Key, storedNameValue[filterNameValue.Key]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Exact headers are looked up without regard to case through ConvertFile's
                    // comparer; a group that the stored file lacks is ignored.
                    if (storedValues.ContainsKey(filterChild.Key))
                    {
                        Dictionary<string, string> storedNameValue = storedValues[filterChild.Key];
                        foreach (KeyValuePair<string, string> filterNameValue in filterChild.Value)
                        {
                            if (storedNameValue.ContainsKey(filterNameValue.Key))
                            {
                                WriteRegistryValue(filterChild.Key, filterNameValue.Key, storedNameValue[filterNameValue.Key]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Compares a regedit-style settings file with a gold file, limited to the groups and names
        /// listed in a pass filter. It returns a comma-separated report, or an empty string when
        /// there is nothing to report. With update set, it also rewrites the settings file line by
        /// line through a temporary file: differing values are replaced with gold ones, missing
        /// filtered values are added, and every other line is copied unchanged.
        /// </summary>
        public static string checkAllSettings(string goldValuesFileName, string instrumentSettingsFileName, string passFilterFileName, bool update)
        {
            TextReader instrumentSettings = null;
            TextWriter tempFile = null;
            // The header is 38 characters. Every report entry adds a line break and text, which is
            // why the length test at the end uses 40.
            StringBuilder errorStringBuilder = new StringBuilder("Group, Name, Error, Expected, Observed");
            List<string> updateLog = new List<string>();
            // The temporary copy goes in a fixed folder that is created below if absent, even when
            // update is false.
            String tempFileName = @"c:\Temp\TempFile.txt";
            // A missing input file is reported through the return string rather than by throwing.
            if (!File.Exists(goldValuesFileName))
            {
                return (string.Format("Gold Value File {0} does not exist", Path.GetFullPath(goldValuesFileName)));
            }
            if (!File.Exists(passFilterFileName))
            {
                return (string.Format("Pass Filter File {0} does not exist", Path.GetFullPath(passFilterFileName)));
            }
            if (!File.Exists(instrumentSettingsFileName))
            {
                return (string.Format("System File {0} does not exist", Path.GetFullPath(instrumentSettingsFileName)));
            }
            if (!Directory.Exists(@"C:\Temp"))
                Directory.CreateDirectory(@"C:\Temp");

            Dictionary<string, Dictionary<string, string>> goldValues = ConvertFile(goldValuesFileName);
            Dictionary<string, Dictionary<string, string>> passFilterValues = ConvertFile(passFilterFileName);
            try
            {
                if (update)
                { tempFile = new StreamWriter(File.Create(tempFileName)); }
                instrumentSettings = new StreamReader(File.OpenRead(instrumentSettingsFileName));
                Dictionary<string, string> goldGroup = null;
                Dictionary<string, string> passFilterGroup = null;
                string groupName = string.Empty;
                string line;
                // Raw lines are kept so that comments, blank lines and unchecked settings are
                // copied with their original spacing on update.
                while ((line = instrumentSettings.ReadLine()) != null)
                {
                    string tempString = line.Trim();
                    if (string.IsNullOrEmpty(tempString))
                    {
                        if (update)
                        { tempFile.WriteLine(string.Empty); }
                    }
                    // comment line
                    else if (tempString.StartsWith(";"))
                    {
                        if (update)
                        {
                            tempFile.WriteLine(line);
                        }
                    }
                    // group line
                    else if (tempString.StartsWith("["))
                    {
                        // Before the group changes, filtered names of the previous group that
                        // never appeared as lines are reported and, on update, appended, so they
                        // land just before this new header.
                        AddRemaining(update, tempFile, errorStringBuilder, goldGroup, passFilterGroup, groupName);
                        groupName = tempString;
                        // A group is checked only when both the filter and gold have it; otherwise
                        // its lines are copied as they are.
                        if (passFilterValues.ContainsKey(groupName) && goldValues.ContainsKey(groupName))
                        {
                            goldGroup = goldValues[tempString];
                            passFilterGroup = passFilterValues[tempString];

                            passFilterValues.Remove(tempString); // remove so when passing back known groups the difference is just new ones.

                        }
                        else
                        {
                            passFilterGroup = null;
                            goldGroup = null;
                        }
                        if (update)
                        {
                            tempFile.WriteLine(line);
                        }
                    }
                    else if (goldGroup == null) // not a comment or blank line so skip superfluous lines
                    {
                        if (update)
                        {
                            tempFile.WriteLine(line);
                        }
                        continue;
                    }
                    else
                    {
                        // The name is everything before the first '=', quotes included, to match
                        // ConvertFile's names. A line without '=' makes both name and value the
                        // whole line; a line ending in '=' leaves the value empty.
                        int indexOfEquals = tempString.IndexOf('=');
                        string setting = tempString;
                        string value = string.Empty;
                        if (indexOfEquals >= 0)
                            setting = tempString.Substring(0, indexOfEquals);

                        if (indexOfEquals < tempString.Length - 1)
                        {
                            // the double backslash is forced by the parsing but causes false failures in the registry values
                            value = tempString.Substring(indexOfEquals + 1).Trim().Replace(@"\\", @"\");
                        }

                        // Names outside the filter group are not checked. Neither is a repeated
                        // name in the same group, because each checked name is removed from
                        // passFilterGroup below.
                        if (!passFilterGroup.ContainsKey(setting))
                        { // no match for this setting. Just copy the line
                            if (update)
                            { tempFile.WriteLine(line); }
                            continue;
                        }
                        // check for a match between the settings file and goldValues

                        if (goldGroup.ContainsKey(setting))
                        {
                            string goldValue = goldGroup[setting];
                            // The comparison is exact and case-sensitive, with quotes and prefixes
                            // kept, so dword:00000001 and dword:1 count as different.
                            if (!value.Equals(goldValue))     // not equal so check gold Value and replace it
                            {
                                if (update)
                                {
                                    // On update the report gives the gold value and then the
                                    // observed one. The line is rewritten from the gold value with
                                    // its backslashes doubled again, so the file keeps its escaped
                                    // form; the line's original indentation is not kept.
                                    errorStringBuilder.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3}", groupName, setting, goldValue, value);
                                    tempFile.WriteLine("{0}={1}", setting, goldValue.Replace(@"\", @"\\"));
                                }
                                else
                                {
                                    errorStringBuilder.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", groupName, setting, goldValue, value);
                                }
                            }
                            else
                            {
                                if (update)
                                { tempFile.WriteLine(line); }
                            }
                        }
                        else
                        {
                            // A filtered name that gold lacks is reported and left unchanged in
                            // the file. It is removed from the filter group so that AddRemaining
                            // does not report it a second time.
                            errorStringBuilder.AppendFormat("\r\n{0},{1}, Missing from Gold File, , {2}", groupName, setting, value);
                            passFilterGroup.Remove(setting);
                            if (update)
                            { tempFile.WriteLine(line); }
                            continue;
                        }
                        // Removing each handled name leaves passFilterGroup holding only the names
                        // this group has not shown, which AddRemaining then processes.
                        passFilterGroup.Remove(setting);
                    }
                }
                // Flushes the last group, which has no following header to trigger AddRemaining.
                AddRemaining(update, tempFile, errorStringBuilder, goldGroup, passFilterGroup, groupName);
                // Groups still in passFilterValues never appeared as headers in the settings file,
                // because each group was removed when its header was read.
                foreach (KeyValuePair<string, Dictionary<string, string>> passFilterEntry in passFilterValues)
                {
                    if (passFilterEntry.Value.Count == 0) // don't add it if no entries
                        continue;
                    string groupKey = passFilterEntry.Key;
                    if (!goldValues.ContainsKey(groupKey))
                    {
                        errorStringBuilder.AppendFormat("\r\n{0},,Group In Filter but missing from Gold File and Settings", groupKey);
                        continue;
                    }

                    goldGroup = goldValues[groupKey];

                    if (update)
                    {
                        // On update a missing group is appended at the end of the file after a
                        // blank line. It holds only the filtered names that gold defines.
                        tempFile.WriteLine();
                        tempFile.WriteLine(groupKey);
                        errorStringBuilder.AppendFormat("\r\n{0},,Adding missing group", passFilterEntry.Key);
                    }

                    foreach (KeyValuePair<string, string> passEnumerator in passFilterEntry.Value)
                    {
                        string setting = passEnumerator.Key;
                        if (!goldGroup.ContainsKey(setting))
                        {
                            errorStringBuilder.AppendFormat("\r\n{0},{1},Missing from Gold File", passFilterEntry.Key, passEnumerator.Key);
                            continue; // setting wasn't in the gold values so continue target order as is.
                        }
                        string goldValue = goldGroup[setting];
                        if (update)
                        {
                            errorStringBuilder.AppendFormat("\r\n{0},{1}, Added with value, {2}", passFilterEntry.Key, setting, goldValue);
                            tempFile.WriteLine("{0}={1}", setting, goldValue.Replace(@"\", @"\\"));
                        }
                        else
                        {
                            errorStringBuilder.AppendFormat("\r\n{0},{1}, Missing from Settings File, {2}", passFilterEntry.Key, setting, goldValue);
                        }
                    }


                }
                // The temporary file and the reader are closed before the original is deleted and
                // replaced by a copy. Setting them to null stops the finally block from closing
                // them again.
                if (update)
                {
                    tempFile.Flush();
                    tempFile.Close();
                    tempFile = null;
                    instrumentSettings.Close();
                    instrumentSettings = null;
                    File.Delete(instrumentSettingsFileName);
                    File.Copy(tempFileName, instrumentSettingsFileName);
                    File.Delete(tempFileName);

                }
            }
            finally
            {
                if (instrumentSettings != null)
                {
                    instrumentSettings.Close();
                }

                if (tempFile != null)
                {
                    tempFile.Close();
                }
            }

            string errorString = errorStringBuilder.ToString();
            if (errorString.Length < 40) // header length;
                return (string.Empty);
            return errorString;
        }
        /// <summary>
        /// Returns a message for the first missing file, checking gold, pass filter, instrument
        /// filter and settings in that order, or null when all exist. A null or empty instrument
        /// filter name means no instrument filter and is not checked.
        /// </summary>
        static string CheckFilesExist(string goldFileName, string passFilterFileName, string instrumentFilterFileName, string settingsFileName)
        {

            if (!File.Exists(goldFileName))
            {
                return (string.Format("Gold Value File {0} does not exist", Path.GetFullPath(goldFileName)));
            }
            if (!File.Exists(passFilterFileName))
            {
                return (string.Format("Pass Filter File {0} does not exist", Path.GetFullPath(passFilterFileName)));
            }

            if (!string.IsNullOrEmpty(instrumentFilterFileName))
            {
                if (!File.Exists(instrumentFilterFileName))
                {
                    return (string.Format("Instrument Filter File {0} does not exist", Path.GetFullPath(instrumentFilterFileName)));
                }
            }
            if (!File.Exists(settingsFileName))
            {
                return (string.Format("System File {0} does not exist", Path.GetFullPath(settingsFileName)));
            }
            return null;
        }

        /// <summary>
        /// XML counterpart of checkAllSettings: each attribute and text node is addressed by the
        /// XPath that GetXPath builds, and the same path is looked up in every document. In normal
        /// mode it reports differences at pass-filter paths. On update it copies the settings'
        /// values at instrument-filter paths into the gold document and saves that over the
        /// settings file. With restore set, comparison is skipped and the instrument-filter values
        /// are copied from goldValuesFileName into the settings file.
        /// </summary>
        public static string checkXmlSettings(string goldValuesFileName, string instrumentSettingsFileName, string passFilterFileName, string instrumentFilterFileName, bool update, bool restore = false)
        {
            // Same 38-character header as checkAllSettings, so the same length test at the end
            // works.
            StringBuilder sb = new StringBuilder("Group, Name, Error, Expected, Observed");
            List<string> updateLog = new List<string>();

            // XML paths have no group header, so every report line uses this placeholder to keep
            // the column layout of the registry report.
            string group = "[-]";

            string XMLResult = CheckFilesExist(goldValuesFileName, passFilterFileName, instrumentFilterFileName, instrumentSettingsFileName);
            if (!string.IsNullOrEmpty(XMLResult))
            {
                return XMLResult;
            }
            XDocument gold, system;
            // In restore mode the variable gold holds the settings file being restored into and
            // system holds the saved copy, so the update pass below copies saved values into the
            // settings.
            if (!restore) {
                gold = XDocument.Load(goldValuesFileName);
                system = XDocument.Load(instrumentSettingsFileName);
            } else {
                gold = XDocument.Load(instrumentSettingsFileName);
                system = XDocument.Load(goldValuesFileName);                
            }
            XDocument filter = XDocument.Load(passFilterFileName);

            XDocument updateFilter = null;
            if (!string.IsNullOrEmpty(instrumentFilterFileName))
            {
                // Paths in the instrument filter are machine-specific. They are left out of the
                // value comparison and are the only values copied during update.
                updateFilter = XDocument.Load(instrumentFilterFileName);
            }


            string currentPath = string.Empty;
            string currentElement = string.Empty;
            string currentValue = string.Empty;
            string oldValue = string.Empty;


            if(!restore) {
            // The first pass walks the settings document in document order: each element sets
            // currentPath, and each text node that follows is checked under the last element path
            // seen.
            foreach (var element in system.DescendantNodes())
            {
                var XMLElement = element as XElement;
                if (XMLElement != null)
                {
                    currentPath = XMLElement.GetXPath();
                    if (XMLElement.HasAttributes)
                    {
                        foreach (var aElement in XMLElement.Attributes())
                        {
                            if (aElement.Name == "name") // skip the enum "name" attribute
                                continue;
                            if (aElement.IsNamespaceDeclaration)
                                continue;
                            // An attribute path is the element path plus /@ and the attribute
                            // name; for example, an attribute mode on the element at P gives
                            // P/@mode.
                            currentElement = string.Format(@"{0}/@{1}", currentPath, aElement.Name);
                            currentValue = aElement.Value;
                            var goldValue = gold.XPathSelectAttribute(currentElement);
                            if (goldValue == null)
                            {
                                // Any settings attribute that gold lacks is reported, whether or
                                // not the filter lists it.
                                sb.AppendFormat("\r\n{0},{1},Missing from Gold File", group, currentElement);
                            }
                            else
                            {
                                XAttribute updateValue = null;
                                if (updateFilter != null)
                                {
                                    updateValue = updateFilter.XPathSelectAttribute(currentElement);
                                }
                                XAttribute filterValue = filter.XPathSelectAttribute(currentElement);
                                // Values are compared only at paths in the pass filter and not in
                                // the instrument filter. The check is an exact, case-sensitive
                                // string comparison.
                                if (filterValue != null && updateValue == null)
                                {
                                    oldValue = goldValue.Value;
                                    if (currentValue != oldValue)
                                        sb.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", group, currentElement, oldValue, currentValue);
                                }
                            } // end else
                        }
                    }
                }
                else
                {
                    var XMLValue = element as XText;
                    if (XMLValue != null)
                    {
                        currentValue = XMLValue.Value;
                        // Text is compared through its element: the gold element's Value joins all
                        // of its descendant text.
                        var goldValue = gold.XPathSelectElement(currentPath);
                        if (goldValue == null)
                        {
                            sb.AppendFormat("\r\n{0},{1},Missing from Gold File", group, currentPath);
                        }
                        else
                        {
                            XElement updateValue = null;
                            if (updateFilter != null)
                            {
                                updateValue = updateFilter.XPathSelectElement(currentPath);
                            }
                            XElement filterValue = filter.XPathSelectElement(currentPath);
                            if (filterValue != null && updateValue == null)
                            {
                                oldValue = goldValue.Value;
                                if (currentValue != oldValue)
                                    sb.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", group, currentPath, oldValue, currentValue);
                            }
                        }
                    }
                }
            } // end foreach

            // The second pass walks the filter. It reports filter paths that gold lacks, or that
            // gold has but the settings document lacks; values are not compared here.
            foreach (var element in filter.DescendantNodes())
            {
                var XMLElement = element as XElement;
                if (XMLElement != null)
                {
                    currentPath = XMLElement.GetXPath();
                    if (XMLElement.HasAttributes)
                    {
                        foreach (var aElement in XMLElement.Attributes())
                        {
                            if (aElement.Name == "name") // skip the enum "name" attribute
                                continue;
                            if (aElement.IsNamespaceDeclaration)
                                continue;
                            currentElement = string.Format(@"{0}/@{1}", currentPath, aElement.Name);
                            currentValue = aElement.Value;
                            var goldValue = gold.XPathSelectAttribute(currentElement);
                            if (goldValue == null)
                            {
                                sb.AppendFormat("\r\n{0},{1},Missing from Gold File", group, currentElement);
                            }
                            else
                            {
                                var systemValue = system.XPathSelectAttribute(currentElement);
                                if (systemValue == null)
                                {
                                    oldValue = goldValue.Value;
                                    sb.AppendFormat("\r\n{0},{1}, Missing from Settings File, {2}", group, currentElement, oldValue);
                                }
                            } // end else
                        }
                    }
                }
                else
                {
                    var XMLValue = element as XText;
                    if (XMLValue != null)
                    {
                        currentValue = XMLValue.Value;
                        var goldValue = gold.XPathSelectElement(currentPath);
                        if (goldValue == null)
                        {
                            sb.AppendFormat("\r\n{0},{1},Missing from Gold File", group, currentPath);
                        }
                        else
                        {
                            var systemValue = system.XPathSelectElement(currentPath);
                            if (systemValue == null)
                            {
                                oldValue = goldValue.Value;
                                sb.AppendFormat("\r\n{0},{1}, Missing from Settings File, {2}", group, currentPath, oldValue);
                            }
                        }
                    }
                }
            } // end foreach
            }

            // Update pass: for each instrument-filter path that the source (system) has, the
            // target (gold) takes the source's value; paths the source lacks are skipped.
            if (update)
            {
                // Without an instrument filter nothing is copied, but the save below still runs,
                // so in normal mode the settings file becomes a copy of the gold file.
                if (updateFilter != null)
                {
                    foreach (var uElement in updateFilter.DescendantNodes())
                    {
                        var xmlElement = uElement as XElement;
                        if (xmlElement != null)
                        {
                            currentPath = xmlElement.GetXPath();
                            if (xmlElement.HasAttributes)
                            {
                                foreach (var attributeElement in xmlElement.Attributes())
                                {
                                    if (attributeElement.Name == "name") // skip the enum "name" attribute
                                        continue;
                                    if (attributeElement.IsNamespaceDeclaration)
                                        continue;
                                    currentElement = string.Format(@"{0}/@{1}", currentPath, attributeElement.Name);
                                    var systemValue = system.XPathSelectAttribute(currentElement);
                                    if (systemValue == null)
                                    {
                                        continue;
                                    }
                                    var goldValue = gold.XPathSelectAttribute(currentElement);
                                    if (goldValue == null)
                                    {
                                        // In restore mode gold is the settings file, so the
                                        // message names the target file.
                                        if (restore)
                                            sb.AppendFormat("\r\n{0},{1},Missing from Target File", group, currentElement);
                                        else
                                            sb.AppendFormat("\r\n{0},{1},Missing from Gold File", group, currentElement);
                                    }
                                    else
                                    {
                                        // Only restore mode reports changed values, giving the new
                                        // value first and the old one second.
                                        if (restore && goldValue.Value != systemValue.Value)
                                            sb.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3},", group, currentElement, systemValue.Value.ToString(), goldValue.Value.ToString());
                                        // This changes only the in-memory gold document, which is
                                        // written out by the save after the loop.
                                        goldValue.Value = systemValue.Value;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var xmlValue = uElement as XText;
                            if (xmlValue != null)
                            {
                                var systemValue = system.XPathSelectElement(currentPath);
                                if (systemValue == null)
                                {
                                    continue;
                                }
                                var goldValue = gold.XPathSelectElement(currentPath);
                                if (goldValue == null)
                                {
                                    if (restore)
                                        sb.AppendFormat("\r\n{0},{1},Missing from Target File", group, currentPath);
                                    else
                                        sb.AppendFormat("\r\n{0},{1},Missing from Gold File", group, currentPath);
                                }
                                else
                                {
                                    if (restore && goldValue.Value != systemValue.Value)
                                        sb.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3},", group, currentPath, systemValue.Value.ToString(), goldValue.Value.ToString());
                                    // Setting an element's Value replaces all of its content with
                                    // a single text node.
                                    goldValue.Value = systemValue.Value;
                                }

                            }
                        }
                    } // end foreach
                }
                // end updateFilter
                gold.Save(instrumentSettingsFileName);
            }

            string errorString = sb.ToString();
            if (errorString.Length < 40) // header length;
                errorString = string.Empty;
            return errorString;
        }

        /// <summary>
        /// Handles the filtered names of one group that never appeared in the settings file. With
        /// update set, each one gold defines is reported as added and written to outputFile as
        /// name=gold value with backslashes doubled; without update it is reported as missing.
        /// Names that gold also lacks are only reported. A null filterGroup, as for an unchecked
        /// group or before the first header, does nothing, and the caller always sets archiveGroup
        /// together with filterGroup.
        /// </summary>
        static void AddRemaining(bool update, TextWriter outputFile, StringBuilder sb, Dictionary<string, string> archiveGroup, Dictionary<string, string> filterGroup, string groupName)
        {
            if (filterGroup != null)
            {
                if (filterGroup.Count > 0)
                {
                    foreach (var regValue in filterGroup)
                    {
                        if (archiveGroup.ContainsKey(regValue.Key))
                        {
                            if (update)
                            {
                                sb.AppendFormat("\r\n{0}, {1}, Added with value, {2}", groupName, regValue.Key, archiveGroup[regValue.Key]);
                                if (update)
                                {
                                    outputFile.WriteLine("{0}={1}", regValue.Key, archiveGroup[regValue.Key].Replace(@"\", @"\\"));
                                }
                            }
                            else
                            {
                                sb.AppendFormat("\r\n{0},{1},Missing from Settings File,{2}", groupName, regValue.Key, archiveGroup[regValue.Key]);
                            }
                        }
                        else
                        {
                            sb.AppendFormat("\r\n{0},{1},In Filter but missing from Gold File and Settings", groupName, regValue.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records which kind of instrument a machine is, plus its image version. The type codes 0
        /// to 10 double as indexes into machineNames, and instances come only from the static
        /// factory methods because the constructor is private.
        /// </summary>
        public class Instrument
        {
            public const int Unknown = 0;
            public const int DuoDigitalAnalyzer = 1;
            public const int DuoPrepStation = 2;
            public const int DXDigitalAnalyzer = 3;
            public const int DXPrepStation = 4;
            public const int OEMDigitalAnalyzer = 5;
            public const int OEMPrepStation = 6;
            public const int RUODigitalAnalyzer = 7;
            public const int RUOPrepStation = 8;
            public const int RUOGen3 = 9;
            public const int DuoDigitalWithLifeDb = 10;

            /// <summary>
            /// Holds one of the constants above. TypeName uses it as an index into machineNames, so
            /// a value outside 0 to 10, which GetTestInstrument can set, makes TypeName throw.
            /// </summary>
            private int instrumentType;
            /// <summary>
            /// Holds ImageVersion as read, still in quotes, or is empty when the type was found
            /// some other way.
            /// </summary>
            private string version = string.Empty;
            private string[] machineNames = new string[] {
                "Unknown Instrument",
                "DUO Digital Analyzer",
                "DUO Prep Station",
                "DX Digital Analyzer",
                "DX Prep Station",
                "OEM Digital Analyzer",
                "OEM Prep Station",
                "RUO Digital Analyzer",
                "RUO Prep Station",
                "RUO Gen3",
                "DUO Digital Analyzer with LS Database"};

            public string TypeName { get { return machineNames[instrumentType]; } }

            public bool isPrep { 
                get { 
                    return instrumentType == DuoPrepStation 
                    || instrumentType == DXPrepStation 
                    || instrumentType == OEMPrepStation 
                    || instrumentType == RUOPrepStation;
                } 
            }

            /// <summary>
            /// The Duo analyzer with the LS database also counts as a digital analyzer.
            /// </summary>
            public bool isDigitalAnalyzer { get { return instrumentType == DXDigitalAnalyzer || instrumentType == DuoDigitalAnalyzer || instrumentType == OEMDigitalAnalyzer || instrumentType == RUODigitalAnalyzer || instrumentType == DuoDigitalWithLifeDb; } }
            /// <summary>
            /// saveRegistry uses isPrep and isGen3 to decide which extra registry trees to include.
            /// </summary>
            public bool isGen3 { get { return instrumentType == RUOGen3; } }
            public int Type { get { return instrumentType; } }
            public string Version { get { return version; } }

            private Instrument()
            { }

            public static Instrument GetDefault()
            {
                return new Instrument() { instrumentType = Unknown, version = string.Empty };
            }

            public static Instrument GetInstrument()
            {
                string instrumentVersion = string.Empty;
                int instrument = 0;
                // ReadRegistryValues quotes names and values, hence the quoted lookup key here and
                // the quoted prefixes tested in instrumentFromImage.
                Dictionary<string, string> regValues = ReadRegistryValues(@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]");
                if (regValues != null && regValues.ContainsKey("\"ImageVersion\""))
                {
                    instrumentVersion = regValues["\"ImageVersion\""];
                    // An ImageVersion with an unrecognised prefix gives Unknown, and the OEM/RUO
                    // probing in the else branch is not tried.
                    instrument = instrumentFromImage(instrumentVersion);
                    if (instrument == DuoDigitalAnalyzer)
                    {
                        var nCounterScanner = @"c:\Talvito\n4 Digital Analyzer\Bin\nCounterScanner.exe";
                        if (File.Exists(nCounterScanner))
                        {
                            var fileInFo = FileVersionInfo.GetVersionInfo(nCounterScanner);
                            Version thatVersion = new Version(fileInFo.FileVersion);
                            if (thatVersion > new Version("3.2.0.4"))
                                instrument = DuoDigitalWithLifeDb;
                        }

                    }
                }
                else // need to discover OEM/RUO here.
                {
                    regValues = ReadRegistryValues(ruoKey);
                    // A machine counts as RUO when the install key exists and holds more than two
                    // string values.
                    bool isRUO = regValues != null && regValues.Count > 2;
                    regValues = ReadRegistryValues(oemDAKey);
                    // A ScannerID value marks a digital analyzer. Failing that, a RobotID value
                    // under the prep-station flags marks a prep station; with neither, the type
                    // stays Unknown and the version stays empty.
                    if (regValues != null && regValues.ContainsKey("\"ScannerID\""))
                    {
                        instrument = isRUO ? RUODigitalAnalyzer : OEMDigitalAnalyzer;
                        instrumentVersion = string.Empty;
                    }
                    else
                    {
                        regValues = ReadRegistryValues(oemPSKey);
                        if (regValues != null && regValues.ContainsKey("\"RobotID\""))
                        {
                            instrument = isRUO ? RUOPrepStation : OEMPrepStation;
                            instrumentVersion = string.Empty;
                        }
                    }
                }
                return new Instrument() { version = instrumentVersion, instrumentType = instrument };
            }

            /// <summary>
            /// Same classification as GetInstrument, but read through ConvertFile from
            /// savedRegistry.reg in archiveLocation. The LS database variant is detected by a
            /// backup file under DBStore rather than by an executable version. A missing
            /// savedRegistry.reg makes ConvertFile throw.
            /// </summary>
            public static Instrument GetArchivedInstrument(string archiveLocation)
            {
                string instrumentVersion = string.Empty;
                int instrument = 0;
                string destinationFile = archiveLocation + @"\savedRegistry.reg";
                Dictionary<string, Dictionary<string, string>> fileValues = ConvertFile(destinationFile);
                Dictionary<string, string> regValues;
                if (fileValues.ContainsKey(@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]"))
                {
                    regValues = fileValues[@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]"];
                    if (regValues.ContainsKey("\"ImageVersion\""))
                    {
                        instrumentVersion = regValues["\"ImageVersion\""];
                        // Values from ConvertFile keep their quotes too, so instrumentFromImage
                        // sees the same form as with the live registry. When ImageVersion is
                        // present the result is returned here even if it is Unknown; only a
                        // missing group or value falls through to the OEM/RUO checks.
                        instrument = instrumentFromImage(instrumentVersion);
                        if (instrument == DuoDigitalAnalyzer)
                        {
                            // test for lifedb folder
                            var bakFile = archiveLocation + "\\DBStore\\LifeScience.bak";
                            // The presence of the database backup file alone decides the LS
                            // database variant.
                            if (File.Exists(bakFile))
                                instrument = DuoDigitalWithLifeDb;
                        }
                        return new Instrument() { version = instrumentVersion, instrumentType = instrument };
                    }
                }
                bool isRUO = false;
                if (fileValues.ContainsKey(ruoKey))
                {
                    regValues = fileValues[ruoKey];
                    // Counts every entry in the archived group, whatever its type, whereas
                    // GetInstrument counts only string values.
                    isRUO = regValues.Count > 2;
                }
                if (fileValues.ContainsKey(oemDAKey))
                {
                    regValues = fileValues[oemDAKey];
                    if (regValues.ContainsKey("\"ScannerID\""))
                    {
                        instrument = isRUO ? RUODigitalAnalyzer : OEMDigitalAnalyzer;
                        instrumentVersion = string.Empty;
                        // A ScannerID match returns at once, so the prep-station check below runs
                        // only when no analyzer was found.
                        return new Instrument() { version = instrumentVersion, instrumentType = instrument };
                    }
                }
                if (fileValues.ContainsKey(oemPSKey))
                {
                    regValues = fileValues[oemPSKey];
                    if (regValues.ContainsKey("\"RobotID\""))
                    {
                        instrument = isRUO ? RUOPrepStation : OEMPrepStation;
                        instrumentVersion = string.Empty;
                    }
                }
                return new Instrument() { version = instrumentVersion, instrumentType = instrument };
            }

            public static Instrument GetTestInstrument(int instrumentType)
            {
                // Builds an instance with any type code and a fixed version string, without
                // reading the registry or any file.
                return new Instrument() { version = "Test Instrument", instrumentType = instrumentType };
            }

            /// <summary>
            /// Maps the quoted ImageVersion by prefix. The leading quote is part of each prefix
            /// because the value keeps its quotes, so a value beginning "DU-G2 DA gives
            /// DuoDigitalAnalyzer. Anything unmatched, an unquoted string included, gives Unknown,
            /// and the test is case-sensitive.
            /// </summary>
            static int instrumentFromImage(string imageVersion)
            {

                if (imageVersion.StartsWith("\"DX-G2 DA"))
                    return DXDigitalAnalyzer;
                if (imageVersion.StartsWith("\"DX-G2 PS"))
                    return DXPrepStation;

                if (imageVersion.StartsWith("\"DU-G2 DA"))
                    return DuoDigitalAnalyzer;
                if (imageVersion.StartsWith("\"DU-G2 PS"))
                    return DuoPrepStation;

                if (imageVersion.StartsWith("\"RUO-G3"))
                    return RUOGen3;
                return Unknown;
            }
        }




    }
}
