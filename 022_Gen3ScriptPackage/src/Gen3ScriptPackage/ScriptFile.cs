using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Gen3ScriptPackage
{
    /// <summary>
    /// Contains information about a xaml file which is included in a script package.
    /// </summary>
    public class ScriptFile : ScriptBase
    {
        #region Member Declarations

        int m_ScriptFileId;
        string m_Name;
        string m_FileName;
        /// <summary>
        /// Both dates default to construction time in UTC. The path constructor replaces them with
        /// file system times, and ReadXml replaces them with stored values.
        /// </summary>
        DateTime m_CreatedDate = DateTime.UtcNow;
        DateTime m_UpdatedDate = DateTime.UtcNow;
        TimeSpan m_ProcessTime;
        /// <summary>
        /// Weak references keep a file from holding its groups alive. Groups that have been
        /// collected drop out of ScriptGroupIds silently.
        /// </summary>
        List<WeakReference<ScriptGroup>> m_scriptGroups;
        string m_Hash;
        int m_DocumentId;
        string m_XamlPath;
        string m_Xaml;

        #endregion

        #region Constructors

        /// <summary>
        /// Empty Constructor
        /// </summary>
        internal ScriptFile()
        {
            m_scriptGroups = new List<WeakReference<ScriptGroup>>();
        }

        /// <summary>
        /// Creates a new instance of the ScriptFile class using the given XamlStream
        /// </summary>
        internal ScriptFile(Stream XamlStream) : this()
        {
            // Only a FileStream has a name. For other streams, Name, FileName and XamlPath stay
            // null, so child workflow paths resolve against the drive root.
            FileStream fileStream = XamlStream as FileStream;

            // If the xaml stream is a filestream; get info from it
            if(fileStream != null)
            {
                string fileName = Path.GetFileName(fileStream.Name);
                // The 256 limit applies to the file name with its extension, not to the directory
                // part.
                if(fileName.Length > 256)
                {
                    throw new InvalidDataException("File Name: Max 256 Characters. (" + fileName + ")");
                }

                // Get xaml path (path the file is saved under in the package)
                m_XamlPath = Path.GetDirectoryName(fileStream.Name);
                // Do not use the full file name. Set member variables to the relevent components
                m_Name = Path.GetFileNameWithoutExtension(fileStream.Name);
                m_FileName = fileName;
            }

            // Read into an XDocument object
            XDocument xdoc = XDocument.Load(XamlStream);

            // The hash is taken before any child path rewrite. IsValid later rehashes a document
            // reparsed from m_Xaml, so that string must save identically for the file to pass.
            m_Hash = Gen3ScriptPackage.Helpers.GetScriptHash(xdoc);

            m_Xaml = xdoc.ToString();

            // Check for variables

            // Get process time...
            object vTotalTime = GetVariableValue("TotalTime", xdoc);
            if (vTotalTime != null)
            {
                // This cast holds only when TotalTime is declared as TimeSpan. A variable of any
                // other type throws InvalidCastException here.
                m_ProcessTime = (TimeSpan)vTotalTime;
            }
        }

        /// <summary>
        /// Creates a new instance of the ScriptFile class from the given file
        /// </summary>
        internal ScriptFile(string XamlPath) : this()
        {
            m_XamlPath = Path.GetDirectoryName(XamlPath);
            m_Name = Path.GetFileNameWithoutExtension(XamlPath);
            m_FileName = Path.GetFileName(XamlPath);

            // Times come from the file system in UTC and replace the construction-time defaults.
            m_CreatedDate = File.GetCreationTimeUtc(XamlPath);
            m_UpdatedDate = File.GetLastWriteTimeUtc(XamlPath);

            XDocument xdoc = XDocument.Load(XamlPath);
            m_Hash = Gen3ScriptPackage.Helpers.GetScriptHash(xdoc);

            m_Xaml = xdoc.ToString();

            // Get process time...
            object vTotalTime = GetVariableValue("TotalTime", xdoc);
            if (vTotalTime != null)
            {
                m_ProcessTime = (TimeSpan)vTotalTime;
            }
        }

        /// <summary>
        /// Creates a new instance of the ScriptFile class from the given file and parent script
        /// </summary>
        internal ScriptFile(string XamlPath, ScriptGroup ParentGroup) : this(XamlPath)
        {
            // Registers the parent only after the base constructor has loaded the file, so a
            // failed load registers nothing.
            AddScriptGroupParent(ParentGroup);
        }

        #endregion

        #region Properties

        public int ScriptFileId
        {
            get { return m_ScriptFileId; }
            set
            {
                m_ScriptFileId = value; NotifyPropertyChanged("ScriptFileId");
            }
        }
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value; NotifyPropertyChanged("Name");
            }
        }
        public string FileName
        {
            get { return m_FileName; }
            set
            {
                m_FileName = value; NotifyPropertyChanged("FileName");
            }
        }
        public DateTime CreatedDate
        {
            get { return m_CreatedDate; }
            set
            {
                m_CreatedDate = value; NotifyPropertyChanged("CreatedDate");
            }
        }
        public DateTime UpdatedDate
        {
            get { return m_UpdatedDate; }
            set
            {
                m_UpdatedDate = value; NotifyPropertyChanged("UpdatedDate");
            }
        }
        public TimeSpan Processtime
        {
            get { return m_ProcessTime; }
            set
            {
                m_ProcessTime = value;
                NotifyPropertyChanged("Processtime");
            }
        }
        public string Hash
        {
            get { return m_Hash; }
            // Only this assembly may change the hash; IsValid compares the current xaml against
            // it.
            internal set { m_Hash = value; NotifyPropertyChanged("Hash"); }
        }

        public int DocumentId
        {
            get { return m_DocumentId; }
            set { m_DocumentId = value; NotifyPropertyChanged("DocumentId"); }
        }

        /// <summary>
        /// Give the IDs of all ScriptGroups which own this ScriptFile.
        /// </summary>
        /// <remarks>
        /// If two scriptgroups have an ownership over this scriptfile, it would
        /// mean they are dependent on the same xaml file - bad things could happen.
        /// Use caution when working with the ids.
        /// </remarks>
        public List<int> ScriptGroupIds
        {
            // Ids come back in registration order. Collected groups are skipped, and a group
            // registered twice appears twice.
            get
            {
                List<int> retVal = new List<int>();
                if (m_scriptGroups != null)
                {

                    ScriptGroup tempGroup;
                    foreach (WeakReference<ScriptGroup> wr in m_scriptGroups)
                    {
                        if (wr.TryGetTarget(out tempGroup))
                        {
                            retVal.Add(tempGroup.ScriptGroupId);
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Determines whether or not the ScriptFile is in a valid state.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Reading IsValid also sets ErrorMessage on failure. A null m_Xaml makes GetBytes
                // throw.
                bool valid = false;

                byte[] xamlAsBytes = System.Text.Encoding.UTF8.GetBytes(m_Xaml);

                // Make sure the hash is filled in
                if (m_Hash != null)
                {
                    // Verify hash
                    using (MemoryStream stream = new MemoryStream(xamlAsBytes))
                    {
                        XDocument xDoc = XDocument.Load(stream);
                        // If the new calc doesn't match the hash, fail the validity check
                        valid = m_Hash == Gen3ScriptPackage.Helpers.GetScriptHash(xDoc);
                    }

                    if (!valid)
                    {
                        ErrorMessage = "Script file hash verification failed for: " + Name + ".";
                    }
                }
                else
                {
                    ErrorMessage = "Script file Hash not present for: " + Name + ".";
                }

                return valid;
            }
        }

        /// <summary>
        /// Gets or sets the xaml as a string
        /// </summary>
        internal string Xaml
        {
            get { return m_Xaml; }
            set { m_Xaml = value; NotifyPropertyChanged("Xaml"); }
        }

        /// <summary>
        /// Gets the full path to the source xaml file. (Path + FileName)
        /// </summary>
        internal string XamlFullPath
        {
            // Uses a hard-coded backslash. With no XamlPath the result is "\" followed by the file
            // name.
            get { return m_XamlPath + "\\" + m_FileName; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Gets a ScriptParameters instance for this xaml file. Read parameters in the
        /// xaml file are assumed to be parameters, and their initial values will be default
        /// </summary>
        public ScriptParameters GetParameters()
        {
            ScriptParameters parms = new ScriptParameters();
            XDocument xdoc = XDocument.Parse(m_Xaml);

            XNamespace activities = "http://schemas.microsoft.com/netfx/2009/xaml/activities";
            XNamespace general = "clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities";
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

            // Search source document for "ReadParameters" nodes
            foreach (XElement parmElement in xdoc.Descendants(general + "ReadParameters"))
            {
                // Look for variables that match the name of the ReadParameters name
                foreach (XElement seqVars in xdoc.Descendants(activities + "Sequence.Variables"))
                {
                    // Examine each variable, looking for a match (We really only care about those who's name value == VariableName
                    foreach (XElement var in seqVars.Descendants(activities + "Variable"))
                    {
                        // Throws NullReferenceException when a Variable has no Name or a
                        // ReadParameters node has no VariableName.
                        if (var.Attribute("Name").Value == parmElement.Attribute("VariableName").Value)
                        {
                            // We only parse this for easy type comparison. An example is: "x:Boolean"
                            Type parameterType = Type.GetType("System." + var.Attribute(xaml + "TypeArguments").Value.Substring(2));
                            object tempObj;
                            // Only a two-character prefix followed by a System type name resolves
                            // ("x:Boolean" becomes System.Boolean). Otherwise parameterType is
                            // null and Convert.ChangeType throws.
                            if (var.Attribute("Default") != null)
                            {
                                tempObj = Convert.ChangeType(var.Attribute("Default").Value, parameterType);
                            }
                            else
                            {
                                // Without a Default the value is an empty string whatever the
                                // declared type, so DefaultValue's runtime type may not match
                                // Type.
                                tempObj = String.Empty;
                            }

                            // The break leaves only the innermost loop. A matching variable in
                            // another Sequence.Variables block, or a second ReadParameters node,
                            // adds another entry.
                            parms.Add(new ScriptParameter(var.Attribute("Name").Value, tempObj, parameterType));

                            // Stop looking - parameter found, added, and we don't want duplicates.
                            break;
                        }
                    }
                }
            }
            return parms;
        }

        /// <summary>
        /// Get the value of a script variable from the xaml. Variables are explicitly declared
        /// in the xaml.
        /// </summary>
        public object GetVariableValue(string VariableName)
        {
            // Reparses m_Xaml on every call.
            XDocument xdoc = XDocument.Parse(m_Xaml);

            return GetVariableValue(VariableName, xdoc);
        }

        /// <summary>
        /// This version of GetVariable value gets the value from the passed xaml file
        /// and not the member xaml file.
        /// </summary>
        object GetVariableValue(string VariableName, XDocument XamlDoc)
        {
            // Returns the first Variable named VariableName in document order. Null means either
            // absent or without a Default, and callers cannot tell which.
            XNamespace activities = "http://schemas.microsoft.com/netfx/2009/xaml/activities";
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

            foreach (XElement seqVars in XamlDoc.Descendants(activities + "Sequence.Variables"))
            {
                foreach (XElement var in seqVars.Descendants(activities + "Variable"))
                {
                    if (var.Attribute("Name").Value == VariableName)
                    {
                        if (var.Attribute("Default") == null)
                        {
                            return null;
                        }
                        object retVal;
                        // We only parse this for easy type comparison. An example is: "x:Boolean"
                        Type parameterType = Type.GetType("System." + var.Attribute(xaml + "TypeArguments").Value.Substring(2));

                        // TimeSpan is a struct and cannnot simply be casted from string like others
                        if (parameterType == typeof(TimeSpan))
                        {
                            TimeSpan tempTime;
                            // A failed parse leaves TimeSpan.Zero, so a malformed Default reads as
                            // zero instead of raising an error. "00:05:00" yields five minutes.
                            TimeSpan.TryParse(var.Attribute("Default").Value, out tempTime);
                            retVal = tempTime;
                        }
                        else
                        {
                            // Convert.ChangeType uses the current culture, so a Double default
                            // like "1.5" depends on the thread's decimal separator.
                            retVal = Convert.ChangeType(var.Attribute("Default").Value, parameterType);
                        }
                        return retVal;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a Stream containing the raw script data of the file
        /// </summary>
        public Stream GetXamlStream()
        {
            // UTF-8 without a BOM. The stream is a separate buffer and does not follow later
            // changes to Xaml.
            return new MemoryStream(Encoding.UTF8.GetBytes(m_Xaml));
        }

        public override bool Equals(object obj)
        {
            bool test = false;

            if (obj == null)
            {
                return false;
            }

            var other = obj as ScriptFile;

            if (other == null)
            {
                return false;
            }

            // Parent groups and XamlPath are not part of equality.
            test = other.ScriptFileId == ScriptFileId &&
             other.Name == Name &&
             other.FileName == FileName &&
             other.CreatedDate == CreatedDate &&
             other.UpdatedDate == UpdatedDate &&
             other.Processtime == Processtime &&
             other.Hash == Hash &&
             other.DocumentId == DocumentId &&
             other.Xaml == Xaml;

            return test;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Recursively loops through a xaml document searching for references to child workflows.
        /// Returns a complete list of all child scripts.
        /// </summary>
        internal List<ScriptFile> GetChildScriptFiles()
        {
            // One list is shared through the whole recursion and holds every descendant once. The
            // root file is not in it.
            List<ScriptFile> childScriptFiles = new List<ScriptFile>();

            GetChildScriptFiles(childScriptFiles);

            return childScriptFiles;
        }

        void GetChildScriptFiles(List<ScriptFile> childScriptFiles)
        {
            bool updateHash = false;
            string shortPath;
            XDocument xdoc = XDocument.Parse(m_Xaml);

            XNamespace general = "clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities";

            // Search source document for "InvokeChildWorkflow" nodes
            foreach (XElement workflow in xdoc.Descendants(general + "InvokeChildWorkflow"))
            {
                // Create child (dependency) script file object
                ScriptFile curScriptFile = new ScriptFile(GetChildScriptPath(workflow.Attribute("WorkflowName").Value));
                // Duplicates are matched by Name (case-sensitive, no extension) after the child is
                // already loaded. A name already listed is not recursed into, which ends cycles.
                // If A invokes B and B invokes A, the list ends as [B, A].
                bool fileFound = false;
                // Compare name with others. This is a wa of side stepping workflow loops
                foreach (ScriptFile existingFile in childScriptFiles)
                {
                    if(existingFile.Name.Equals(curScriptFile.Name))
                    {
                        fileFound = true;
                        break;
                    }
                }

                // Make sure the file is not already in the list
                if (!fileFound)
                {
                    // Add file to list
                    childScriptFiles.Add(curScriptFile);
                    // Only the first reference to each child is shortened to a bare file name.
                    // References skipped as duplicates keep their directory part.
                    shortPath = Path.GetFileName(workflow.Attribute("WorkflowName").Value);
                    if(shortPath != workflow.Attribute("WorkflowName").Value)
                    {
                        workflow.Attribute("WorkflowName").Value = shortPath;
                        updateHash = true;
                    }
                    
                    // Search curScriptFile for references to other scripts recursively
                    curScriptFile.GetChildScriptFiles(childScriptFiles);
                }
            }

            // Hash and xaml are re-derived together from the rewritten document so IsValid still
            // passes. A rewrite inside a child updates only that child.
            if(updateHash)
            {
                m_Hash = Gen3ScriptPackage.Helpers.GetScriptHash(xdoc);

                m_Xaml = xdoc.ToString();

            }
        }

        /// <summary>
        /// Builds the path of a child workflow and makes sure it stays inside this script's folder.
        /// </summary>
        string GetChildScriptPath(string WorkflowName)
        {
            // Resolved against this file's own folder, so nested children resolve relative to the
            // file that invokes them. "sub\B.xaml" invoked from dir\A.xaml gives dir\sub\B.xaml,
            // and B's children then resolve under dir\sub.
            string childPath = m_XamlPath + "\\" + WorkflowName;
            string baseFull = Path.GetFullPath(m_XamlPath + "\\");
            // The trailing separator stops a base of "scripts" from also accepting "scripts2\x".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string childFull = Path.GetFullPath(childPath);
            // The compare ignores case, and a name whose ".." segments climb out of the folder
            // throws.
            if (!childFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Child workflow path is outside the script folder: " + WorkflowName);
            }
            return childPath;
        }

        /// <summary>
        /// Add a script group to the internal list of parent scripts.
        /// </summary>
        /// <param name="parent">Parent scriptgroup.</param>
        internal void AddScriptGroupParent(ScriptGroup parent)
        {
            // There is no duplicate check; registering the same group twice stores it twice.
            m_scriptGroups.Add(new WeakReference<ScriptGroup>(parent));
        }
        #endregion

        #region XML

        public override void WriteXml(XmlWriter writer)
        {
            // Id 0 means unassigned and is left out. ReadXml keeps 0 when the attribute is absent.
            if (m_ScriptFileId != 0)
            {
                writer.WriteAttributeString("ScriptFileId", m_ScriptFileId.ToString());
            }

            writer.WriteAttributeString("Name", m_Name);
            writer.WriteAttributeString("File", m_FileName);
            // A fixed invariant format with no time zone; ReadXml in this class reads it back as
            // UTC.
            writer.WriteAttributeString("CreatedDate", m_CreatedDate.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("UpdatedDate", m_UpdatedDate.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            // Stored as whole seconds, so 90.6 s is written as "91" and the fraction is lost on a
            // round trip.
            writer.WriteAttributeString("ProcessTime", Math.Round(m_ProcessTime.TotalSeconds, 0).ToString());
            writer.WriteAttributeString("Hash", m_Hash);

            if (m_DocumentId != 0)
            {
                writer.WriteAttributeString("DocumentId", m_DocumentId.ToString());
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // A missing or unparsable attribute leaves 0.
            Int32.TryParse(reader.GetAttribute("ScriptFileId"), out m_ScriptFileId);
            m_Name = reader.GetAttribute("Name");
            m_FileName = reader.GetAttribute("File");
            // Falls back to a culture-dependent parse without forcing UTC. If both parses fail the
            // date is DateTime.MinValue.
            if (!DateTime.TryParseExact(reader.GetAttribute("CreatedDate"), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out m_CreatedDate))
            {
                DateTime.TryParse(reader.GetAttribute("CreatedDate"), out m_CreatedDate);
            }
            if (!DateTime.TryParseExact(reader.GetAttribute("UpdatedDate"), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out m_UpdatedDate))
            {
                DateTime.TryParse(reader.GetAttribute("UpdatedDate"), out m_UpdatedDate);
            }
            double processTime;
            // Parsed with the current culture; a failure gives a zero process time.
            Double.TryParse(reader.GetAttribute("ProcessTime"), out processTime);
            m_ProcessTime = TimeSpan.FromSeconds(processTime);
            m_Hash = reader.GetAttribute("Hash");
            Int32.TryParse(reader.GetAttribute("DocumentId"), out m_DocumentId);
        }
        #endregion
    }
}
