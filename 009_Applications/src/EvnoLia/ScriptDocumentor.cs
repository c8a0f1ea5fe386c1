using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using System.IO;

using System.Xml.XPath;
using System.Xml.Linq;

namespace EvnoLia
{
    public class ScriptDocumentor
    {
        List<string> m_ProcessedFiles;

        /// <summary>
        ///    Process
        /// 
        ///    Create HTML Documentation for the given EvnoLia XAML file.
        /// </summary>
        ///
        /// <param name="FileName">The EvnoLia XAML file to create docs for.</param>
        public static string Process(string FileName)
        {
            try
            {
                ScriptDocumentor Documentor = new ScriptDocumentor()
                {
                    m_ProcessedFiles = new List<string>()
                };

                return Documentor.Process_Core(FileName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///    Process_Core
        /// 
        ///    Create HTML Documentation for the given EvnoLia XAML file.
        /// </summary>
        ///
        /// <param name="FileName">The EvnoLia XAML file to create docs for.</param>
        private string Process_Core(string FileName)
        {
            FileInfo FI = new FileInfo(FileName);
            DirectoryInfo DocDir = Directory.CreateDirectory(FI.Directory.FullName + @"\Documentation");
            string NewFileName = Path.Combine(DocDir.FullName, FI.Name.Replace("xaml", "html"));

            // Don't process the same file twice
            if (m_ProcessedFiles.Contains(NewFileName))
            {
                return NewFileName;
            }

            XPathDocument Input;
            using (XmlReader Reader = XmlReader.Create(FileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                Input = new XPathDocument(Reader);
            }

            XslCompiledTransform Transformer = new XslCompiledTransform();
            Transformer.Load("Documentation.xslt");

            using (XmlTextWriter Output = new XmlTextWriter(NewFileName, null))
            {
                Transformer.Transform(Input, null, Output);
            }

            m_ProcessedFiles.Add(NewFileName);

            // Now recurse through any InvokeChildWorkflow tags to find additional XAML
            // workflows that we need to process.
            XDocument xdoc = XDocument.Load(FileName);

            XNamespace xaml = "clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities";

            foreach (XElement el in xdoc.Descendants(xaml + "InvokeChildWorkflow"))
            {
                if (el.Attribute("WorkflowName").Value != "{x:Null}")
                {
                    Process_Core(Path.Combine(FI.DirectoryName, el.Attribute("WorkflowName").Value));
                }
            }

            return NewFileName;
        } // end Process_Core
    }
}
