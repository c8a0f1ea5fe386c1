/*
 * Saves, restores and audits registry settings under HKEY_LOCAL_MACHINE using a .reg-like text
 * format: bracketed group lines that hold a full key path, followed by "name"="value" lines with
 * doubled backslashes. ConvertFile parses that format into group → (name → value) dictionaries and
 * WriteFile writes them back, so the other methods all work on that shape. ReadRegistryValues and
 * getRegistryNode build the same shape from the live registry, wrapping names and values in double
 * quotes so they match file entries. checkAllSettings compares a settings file with gold values
 * for the names a pass-filter file lists, and can rewrite it in place. The file also holds an
 * Instrument descriptor and an SmtpClientManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Linq;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System.Net;
using System.Net.Mail;
using TalviTo.Gen3.Database;

namespace WebAppModern
{
    public class SettingsHelper
    {

        /// <summary>
        /// Describes a machine by a type code and an image version string. The constructor is
        /// private, so instances come only from the static factory methods.
        /// </summary>
        public class Instrument
        {
            public const int Unknown = 0;
            public const int Gen3Instrument = 1;
            int instrumentType;
            
            string version = String.Empty;
            string[] machineNames = { "Unknown Instrument", "Gen3 Analyzer" };

            /// <summary>
            /// Indexes machineNames by the type code, so only Unknown (0) and Gen3Instrument (1)
            /// have a name. Any other code, such as one passed to GetTestInstrument, throws
            /// IndexOutOfRangeException here.
            /// </summary>
            public string TypeName
            {
                get { return machineNames[instrumentType]; }
            }

            public int Type
            {
                get { return instrumentType; }
            }

            public string Version
            {
                get { return version; }
            }

            Instrument()
            {

            }

            static public Instrument GetDefault()
            {
                Instrument newInstrument = new Instrument();
                newInstrument.instrumentType = Unknown;
                newInstrument.version = String.Empty;
                return newInstrument;
            }

            static public Instrument GetInstrument()
            {

                string version = String.Empty;

                int type = Gen3Instrument;
                Instrument newInstrument = new Instrument();
                newInstrument.version = version;
                newInstrument.instrumentType = type;
                return newInstrument;
            }

            /// <summary>
            /// Reads savedRegistry.reg in the archive folder; ConvertFile throws if that file is
            /// absent. The type is always Unknown here. Because ConvertFile keeps the quotes, an
            /// entry "ImageVersion"="1.2" yields a version of "\"1.2\"" with the quotes. If the
            /// group or the entry is missing, the version stays empty.
            /// </summary>
            static public Instrument GetArchivedInstrument(string archiveLocation)
            {
                string version = String.Empty;
                int type = 0;

                string savedSettings = archiveLocation + @"\savedRegistry.reg";
                var softwareRegistrySettings = ConvertFile(savedSettings);

                if (softwareRegistrySettings.ContainsKey(@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]"))
                {
                    var entries = softwareRegistrySettings[@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]"];
                    if (entries.ContainsKey("\"ImageVersion\""))
                    {
                        version = entries["\"ImageVersion\""];
                        Instrument newInstrument = new Instrument();
                        newInstrument.version = version;
                        newInstrument.instrumentType = type;
                        return newInstrument;
                    }
                }

                Instrument result = new Instrument();
                result.version = version;
                result.instrumentType = type;

                return result;
            }

            static public Instrument GetTestInstrument(int instrumentType)
            {
                Instrument newInstrument = new Instrument();
                newInstrument.version = "Test Instrument";
                newInstrument.instrumentType = instrumentType;
                return newInstrument;
            }
        }

        private const string OEM_PS_KEY = @"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\nCounter Prep Station\Configuration\InternalFlags]";
        private const string OEM_DA_KEY = @"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\nCounter\DigitalAnalyzer\Configuration2\Settings]";
        private const string RUO_KEY = @"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo\InstallShell]";

        /// <summary>
        /// Returns the string-typed values of one key as a dictionary, or null when the path is not
        /// under HKEY_LOCAL_MACHINE or the key does not exist. Values of other kinds are left out.
        /// </summary>
        public static Dictionary<string, string> ReadRegistryValues(string key)
        {
            if (!key.StartsWith(@"[HKEY_LOCAL_MACHINE\"))
            {
                return null;
            }

            // The prefix "[HKEY_LOCAL_MACHINE\" is 20 characters and the length minus 21 also
            // drops the closing bracket, so "[HKEY_LOCAL_MACHINE\SOFTWARE\X]" becomes
            // "SOFTWARE\X".
            string subKey = key.Substring(20, key.Length - 21);

            //corresponds to HKEYLOCALMACHINE
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKey);
            if (regKey == null)
            {
                //The registry key doesn't exist - no Values
                return null;
            }

            //Now iterate through the values
            string[] valueNames = regKey.GetValueNames();
            var dict = new Dictionary<string, string>();

            foreach (string name in valueNames)
            {
                //Only look at the values from this key, not subkeys
                if (regKey.GetValueKind(name) == RegistryValueKind.String)
                {
                    // Quotes are added so that the keys equal the names as ConvertFile reads them
                    // from a file, for example "\"ImageVersion\"".
                    dict.Add('"' + name + '"', '"' + regKey.GetValue(name).ToString() + '"');
                }

            }

            regKey.Close();

            return dict;
        }

        /// <summary>
        /// Does nothing for paths outside HKEY_LOCAL_MACHINE and creates the key when it is
        /// missing. The value is always stored as a string.
        /// </summary>
        public static void WriteRegistryValue(string key, string valueName, string value)
        {
            if (!key.StartsWith(@"[HKEY_LOCAL_MACHINE\"))
            {
                return;
            }

            //Our file format has double quotes around the key name and values.

            string subKey = key.Substring(20, key.Length - 21);

            //corresponds to HKEYLOCALMACHINE
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKey, true); // get read/write permissions!!

            if (regKey == null)
            {
                //The registry key doesn't exist - so create it.
                regKey = Registry.LocalMachine.CreateSubKey(subKey);
            }

            // remove " from valueName and from value

            char[] trimChars = " \r\n\t\"'".ToCharArray();

            // Strips the quotes that the file format puts around names and values, along with
            // spaces, tabs and line breaks, so "\"Port\"" is stored under the name Port.
            valueName = valueName.Trim(trimChars);
            value = value.Trim(trimChars);

            regKey.SetValue(valueName, value);
            regKey.Close();


        }

        /// <summary>
        /// Group headers are compared without regard to case, but names inside a group are compared
        /// with case. A repeated header merges into the first group, and for a repeated name the
        /// first value is kept. Lines before any header, comment lines starting with ';' and lines
        /// without '=' are ignored.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ConvertFile(string path)
        {
            TextReader file = null;
            Dictionary<string, Dictionary<string, string>> settingsInfo = new Dictionary<string, Dictionary<string, string>>(StringComparer.CurrentCultureIgnoreCase);
            try
            {
                file = new StreamReader(File.OpenRead(path));
                Dictionary<string, string> currentGroup = null;
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    //Skip comments
                    if (line.StartsWith(";"))
                    {
                        continue;
                    }

                    //Check for a new key group
                    if (line.StartsWith("["))
                    {
                        if (settingsInfo.ContainsKey(line))
                        {
                            currentGroup = settingsInfo[line];
                        }
                        else
                        {
                            currentGroup = new Dictionary<string, string>();
                            settingsInfo.Add(line, currentGroup);
                        }
                        continue;
                    }

                    //must be a value
                    if (currentGroup != null)
                    {
                        int index = line.IndexOf('=');
                        if (index != -1)
                        {
                            // A line that ends in '=', such as "Name=", records the name with an
                            // empty value.
                            if (index == line.Length - 1) //just a name  
                            {
                                string name = line.Substring(0, index);
                                if (!currentGroup.ContainsKey(name))
                                {
                                    currentGroup.Add(name, String.Empty);
                                }
                            }
                            else
                            {
                                string name = line.Substring(0, index);
                                // The value is trimmed and each doubled backslash is collapsed to
                                // one, undoing the escaping WriteFile applies. The name keeps any
                                // quotes it had.
                                string value = line.Substring(index + 1).Trim();

                                //Special case - Reg path entries
                                value = value.Replace(@"\\", @"\");
                                if (!currentGroup.ContainsKey(name))
                                {
                                    currentGroup.Add(name, value);
                                }
                            }
                        }

                    }

                }
            }
            finally
            {
                if (file != null) file.Close();
            }
            return settingsInfo;
        }

        /// <summary>
        /// Writes the inverse of ConvertFile: an optional "; comment" line, then each header
        /// followed by name=value lines with every backslash doubled, and a blank line after each
        /// group. Any existing file is overwritten.
        /// </summary>
        public static void WriteFile(Dictionary<string, Dictionary<string, string>> settingsInfo, string comment, string fileName)
        {
            StreamWriter writer = new StreamWriter(File.Create(fileName));
            if (!string.IsNullOrEmpty(comment))
            {
                writer.WriteLine("; {0}", comment);
            }
            foreach (var groupEntry in settingsInfo)
            {
                writer.WriteLine("{0}", groupEntry.Key);
                foreach (var item in groupEntry.Value)
                {
                    writer.WriteLine("{0}={1}", item.Key, item.Value.Replace(@"\", @"\\"));
                } // for each key, value pair
                writer.WriteLine("");
            }          

            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// For each group in the template file, copies from the live registry only the names the
        /// template lists. A group whose key is missing or has no string values is left out. A
        /// group that has string values but none of the template's names is still written, with an
        /// empty body.
        /// </summary>
        public static void backupSettings(string templateFileName, string destinationPath)
        {
            var pathLog = new List<string>();

            var registryTemplate = ConvertFile(templateFileName);
            var storedEntries = new Dictionary<string, Dictionary<string, string>>();
            foreach (var groupEntry in registryTemplate)
            {
                var machineRegistryValues = SettingsHelper.ReadRegistryValues(groupEntry.Key);
                if (machineRegistryValues == null)
                {
                    continue;
                }
                var entryFromMachine = new Dictionary<string, string>();
                foreach (var item in groupEntry.Value)
                {
                    if (machineRegistryValues.ContainsKey(item.Key))
                    {
                        entryFromMachine.Add(item.Key, machineRegistryValues[item.Key]);
                    }
                    else
                    {
                        pathLog.Add(String.Format("{0} not found in {1}", item.Key, groupEntry.Key));
                    } // if exists
                } // each item

                if (machineRegistryValues.Count > 0)
                {
                    storedEntries.Add(groupEntry.Key, entryFromMachine);
                }
            } // each groupEntry

            // The header comment records the host name and the current time.
            string machineDescription = String.Format("{0} Registry Storage, {1}", System.Net.Dns.GetHostName(), DateTime.Now);
            WriteFile(storedEntries, machineDescription, destinationPath);
        }

        /// <summary>
        /// Collects the string values of a key and then of each subkey, recursing depth-first. It
        /// returns one flat dictionary keyed by full bracketed paths, in the same shape ConvertFile
        /// produces.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> getRegistryNode(string registryKey)
        {
            var valueList = new Dictionary<string, Dictionary<string, string>>();
            if (!registryKey.StartsWith(@"[HKEY_LOCAL_MACHINE\"))
            {
                return null;
            }

            //Our file format has double quotes around the key name and values.

            string subKey = registryKey.Substring(20, registryKey.Length - 21);

            //corresponds to HKEYLOCALMACHINE
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKey);
            if (regKey == null)
            {
                //The registry key doesn't exist - no Values
                return null;
            }

            //Now iterate through the values
            string[] valueNames = regKey.GetValueNames();
            var dict = new Dictionary<string, string>();

            foreach (string name in valueNames)
            {
                //Only look at the values from this key, not subkeys
                if (regKey.GetValueKind(name) == RegistryValueKind.String)
                {
                    dict.Add('"' + name + '"', '"' + regKey.GetValue(name).ToString() + '"');
                }

            }
            // Subkey names are read before the key is closed, because the handle is no longer
            // usable after Close.
            string[] subKeys = regKey.GetSubKeyNames();
            regKey.Close();

            valueList.Add(registryKey, dict);

            //foreach sub key return also;

            foreach (string key in subKeys)
            {
                // Turns "[...\TalviTo]" and subkey "A" into "[...\TalviTo\A]"; the replacement
                // works because the only ']' in the path is the final one.
                string subRegistryPath = registryKey.Replace("]", @"\" + key + "]");
                Dictionary<string, Dictionary<string, string>> subKeyResult = getRegistryNode(subRegistryPath);
                foreach (var item in subKeyResult)
                {
                    valueList.Add(item.Key, item.Value);
                }

            }

            return valueList;
        }

        /// <summary>
        /// Dumps the whole SOFTWARE\TalviTo tree into saveFileName, in the format that ConvertFile
        /// and restoreRegistry read back.
        /// </summary>
        public static void saveRegistry(string saveFileName, Instrument machine)
        {
            var registryValues = getRegistryNode(@"[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]");

            string machineDescription = String.Format("{0} Registry Storage, {1}", System.Net.Dns.GetHostName(), DateTime.Now);
            WriteFile(registryValues, machineDescription, saveFileName);
        }



        /// <summary>
        /// Writes back only the entries the pass filter names and the stored file also holds; the
        /// filter's own values are ignored. Groups or names missing from either file are skipped.
        /// </summary>
        public static void restoreRegistry(string storedFileName, string passFilterFileName)
        {
            var storedRegistrySettings = ConvertFile(storedFileName);
            var passFilterSettings = ConvertFile(passFilterFileName);

            foreach (var groupEntry in passFilterSettings)
            {
                if (storedRegistrySettings.ContainsKey(groupEntry.Key))
                {
                    var storedFilteredGroup = storedRegistrySettings[groupEntry.Key];

                    foreach (var item in groupEntry.Value) //only set the keys in the filter.
                    {
                        if (storedFilteredGroup.ContainsKey(item.Key))
                        {
                            WriteRegistryValue(groupEntry.Key, item.Key, storedFilteredGroup[item.Key]);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Streams the instrument settings file line by line. Within groups that appear in both the
        /// gold file and the filter, each name the filter lists must have its gold value. Returns a
        /// CSV change log, an empty string when nothing was logged, or a message naming a missing
        /// input file. With update true, every line is copied to a temporary file with corrected or
        /// added values, and that file then replaces the original.
        /// </summary>
        public static string checkAllSettings(string goldValuesFileName, string instrumentSettingsFileName, string passFilterFileName, bool update)
        {
            TextReader instrumentFile = null;
            TextWriter outputFile = null;
            var changeLog = new StringBuilder("Group, Name, Error, Expected, Observed");
            var pathLog = new List<string>();

            string tempFile = @"c:\Temp\TempFile.txt";

            if (!File.Exists(goldValuesFileName))
            {
                return String.Format("Gold Value File {0} does not exist", Path.GetFullPath(goldValuesFileName));
            }
            if (!File.Exists(passFilterFileName))
            {
                return String.Format("Pass Filter File {0} does not exist", Path.GetFullPath(passFilterFileName));
            }
            if (!File.Exists(instrumentSettingsFileName))
            {
                return String.Format("Instrument File {0} does not exist", Path.GetFullPath(instrumentSettingsFileName));
            }

            var goldenSettings = ConvertFile(goldValuesFileName);
            var allFilters = ConvertFile(passFilterFileName);
            
            try
            {
                if (update)
                {
                    // File.Create throws if the c:\Temp folder does not exist.
                    outputFile = new StreamWriter(File.Create(tempFile));
                } // if update

                    instrumentFile = new StreamReader(File.OpenRead(instrumentSettingsFileName));
                Dictionary<string, string> goldValuesGroup = null;
                Dictionary<string, string> filterValuesGroup = null;

                string currentGroupKey = string.Empty;


                string line;
                while ((line = instrumentFile.ReadLine()) != null)
                {
                    string tempLine = line.Trim();
                    if (string.IsNullOrEmpty(tempLine))
                    {
                        if (update)
                        {
                            outputFile.WriteLine(string.Empty);
                        }
                        continue;
                    }

                    //Skip comments
                    if (tempLine.StartsWith(";"))
                    {
                        if (update)
                        {
                            outputFile.WriteLine(line);
                        }
                        continue;
                    }

                    //Check for a new group in the instrument settings
                    if (tempLine.StartsWith("["))
                    {
                        // Before the next group starts, logs (and with update, appends) the filter
                        // names the previous group never contained; the order matters because the
                        // group fields are replaced just below.
                        AddRemaining(update, outputFile, changeLog, goldValuesGroup, filterValuesGroup, currentGroupKey);

                        //Keep in synch with the values to be filtered from overwrite \w gold machine values
                        currentGroupKey = tempLine;
                        
                        // A group is only checked when both the filter and the gold file have it.
                        // It is removed from allFilters so that the loop after the file only deals
                        // with groups the instrument file lacks entirely.
                        if (allFilters.ContainsKey(currentGroupKey) && goldenSettings.ContainsKey(tempLine))
                        {
                            goldValuesGroup = goldenSettings[tempLine];
                            filterValuesGroup = allFilters[tempLine];
                            allFilters.Remove(tempLine);
                        }
                        else
                        {
                            filterValuesGroup = null;
                            goldValuesGroup = null;
                        }

                        if (update)
                        {
                            outputFile.WriteLine(line);
                        }

                        continue;
                    }

                    // Lines in groups that are not checked are copied unchanged.
                    if (goldValuesGroup == null)
                    {
                        if (update)
                        {
                            outputFile.WriteLine(line);
                        }
                        continue;
                    }  // no more instrument group keys to check (no match in the filter!)

                    //must be a instrument machine value
                    int index = tempLine.IndexOf('=');
                    string valueName = tempLine;
                    string valueValue = String.Empty;
                    if (index >= 0)
                    {
                        valueName = tempLine.Substring(0, index);
                    }
                    // The value is parsed the same way ConvertFile parses it, trimmed and with
                    // doubled backslashes collapsed, so it can be compared directly with the gold
                    // value.
                    if (index < (tempLine.Length - 1))
                    {
                        valueValue = tempLine.Substring(index + 1).Trim();
                        //Special case - Reg path entries
                        valueValue = valueValue.Replace(@"\\", @"\");
                    }

                    if (goldValuesGroup.ContainsKey(valueName) && filterValuesGroup.ContainsKey(valueName)) // if filtered and required, check the value
                    {
                        // An exact, case-sensitive match. Removing the name from the filter group
                        // marks it as seen, so AddRemaining will not report it as missing.
                        if (valueValue.Equals(goldValuesGroup[valueName]))
                        {
                            //everything is fine
                            if (update)
                            {
                                outputFile.WriteLine(line);
                            }
                            filterValuesGroup.Remove(valueName);
                            continue;
                        }
                        //it's wrong
                        if (update)
                        {
                            changeLog.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3}", currentGroupKey, valueName, goldValuesGroup[valueName], valueValue);
                            // The gold value was unescaped by ConvertFile, so its backslashes are
                            // doubled again to keep the file format.
                            outputFile.WriteLine("{0}={1}", valueName, goldValuesGroup[valueName].Replace(@"\", @"\\"));
                        }
                        else
                        {
                            changeLog.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", currentGroupKey, valueName, goldValuesGroup[valueName], valueValue);
                        }
                        filterValuesGroup.Remove(valueName);
                        continue;
                    }
                    //not required, so just write it.
                    if (update)
                    {
                            outputFile.WriteLine(line);
                        }

                }

                // Flushes the missing names of the last group, since no later header triggers that
                // call.
                AddRemaining(update, outputFile, changeLog, goldValuesGroup, filterValuesGroup, currentGroupKey);

                // Check for more keys to check.
                foreach (var groupKeyCollection in allFilters)
                {
                    // Filter groups that were never checked and that list no names are skipped.
                    if (groupKeyCollection.Value.Count == 0)
                    {
                        continue;
                    }
                    if (!goldenSettings.ContainsKey(groupKeyCollection.Key))
                    {
                        changeLog.AppendFormat("\r\n{0},,In Filter but missing from Archive and Settings",groupKeyCollection.Key);
                        continue;
                    }

                    var goldenGroup = goldenSettings[groupKeyCollection.Key];
                    if (update)
                    {
                        // In update mode a whole missing group is appended at the end of the file,
                        // holding only the filter names the gold file has values for.
                        outputFile.WriteLine();
                        outputFile.WriteLine(groupKeyCollection.Key);
                    }
                   
                    changeLog.AppendFormat("\r\n{0},,Adding missing group", groupKeyCollection.Key);
                    foreach (var keyValuePair in groupKeyCollection.Value)
                    {
                        string key = keyValuePair.Key;
                        if (!goldenGroup.ContainsKey(key))
                        {
                            changeLog.AppendFormat("\r\n{0},{1},In Filter but missing from Archive and Settings", groupKeyCollection.Key, keyValuePair.Key);
                            continue;
                        }
                        string valueValue = goldenGroup[key];
                        if (update)
                        {
                            changeLog.AppendFormat("\r\n{0},{1}, Added with value, {2}", groupKeyCollection.Key, key, valueValue);
                            outputFile.WriteLine("{0}={1}", key, valueValue.Replace(@"\", @"\\"));
                        }
                        else
                        {
                            changeLog.AppendFormat("\r\n{0},{1}, Missing from settings expected value, {2}", groupKeyCollection.Key, key, valueValue);
                        }

                    }


                }

                if (update)
                {
                    outputFile.Flush();
                    outputFile.Close();
                    outputFile = null;

                    instrumentFile.Close();
                    instrumentFile = null;

                    // Both files are closed first so the original can be deleted and replaced by
                    // the temporary copy. The fields are set to null so the finally block does not
                    // close them again.
                    File.Delete(instrumentSettingsFileName);
                    File.Copy(tempFile, instrumentSettingsFileName);
                    File.Delete(tempFile);
                }
            }
            finally
            {
                if (instrumentFile != null) instrumentFile.Close();
                if (outputFile != null) outputFile.Close();
            }

            var results = changeLog.ToString();
            // The header line alone is 38 characters, and any logged entry adds at least a line
            // break and a group name. A length under 40 therefore means nothing was found.
            if (results.Length < 40)
            {
                return string.Empty;
            }
            return results;
        }

        /// <summary>
        /// Handles the filter names left in a group after its lines were read. archiveGroup is the
        /// gold group; it is non-null whenever filterGroup is, because both are set together. With
        /// update, a name the gold file has is written with its escaped gold value; without update
        /// it is only logged. A name the gold file lacks is logged in either mode.
        /// </summary>
        private static void AddRemaining(bool update, TextWriter outputFile, StringBuilder sb, Dictionary<string, string> archiveGroup, Dictionary<string, string> filterGroup, string groupName)
        {
            if ((filterGroup != null) && (filterGroup.Count > 0))
            { //add in the rest of this groups'  missing keys.
                foreach (var keyValuePair in filterGroup)
                {
                    if (archiveGroup.ContainsKey(keyValuePair.Key))
                    {
                        if (update)
                        {
                            sb.AppendFormat("\r\n{0}, {1}, Added with value, {2}", groupName, keyValuePair.Key, archiveGroup[keyValuePair.Key]);
                            
                            if (update)
                            {
                                outputFile.WriteLine("{0}={1}", keyValuePair.Key, archiveGroup[keyValuePair.Key].Replace(@"\", @"\\"));
                            }
                        }
                        else
                        {
                            sb.AppendFormat("\r\n{0},{1},Missing from Settings File,{2}", groupName, keyValuePair.Key, archiveGroup[keyValuePair.Key]);
                        }
                    }
                    else
                    {
                        sb.AppendFormat("\r\n{0},{1},In filter but not in settings nor Archive File", groupName, keyValuePair.Key);
                    }
                }
            }
        }
    }

}

namespace WebAppModern
{
    /** 
    * This class was created to store the smtp client in a central class
    */
    public class SmtpClientManager
    {
        private SmtpClient client;
        /// <summary>
        /// Creates the client on first access and returns the same instance afterwards.
        /// </summary>
        public SmtpClient Client
        {
            get
            {
                if (client == null)
                    client = new SmtpClient();
                return client;
            }
        }
        /// <summary>
        /// Host, port and credentials are overridden only when sysInfo provides them: a non-empty
        /// host, a port above zero, and both a user and a password. Otherwise the client keeps its
        /// defaults. EnableSsl is always assigned.
        /// </summary>
        public void SetupClient(SystemInformation sysInfo)
        {
            //Configure the SmtpClient object's Host, Port, and Credentials
            if (!String.IsNullOrEmpty(sysInfo.SmtpHost))
                Client.Host = sysInfo.SmtpHost;

            if (sysInfo.SmtpPort > 0)
                Client.Port = sysInfo.SmtpPort;

            if (!String.IsNullOrEmpty(sysInfo.SmtpUser) && !String.IsNullOrEmpty(sysInfo.SmtpPassword))
                Client.Credentials = new NetworkCredential(sysInfo.SmtpUser, sysInfo.SmtpPassword);

            //Configure the client to use SSL
            Client.EnableSsl = sysInfo.EnableSSL;
            // ServicePointManager.SecurityProtocol is process-wide, so this setting also applies
            // to every other outgoing connection in the application.
            ServicePointManager.SecurityProtocol = sysInfo.SecurityProtocol;
        }
    }
}
