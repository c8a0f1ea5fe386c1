/*
 * Writes workflow results and backups back to the instrument's configuration files, reporting
 * failure as a false return plus text in Error. BackupApps saves the workflow configuration to an
 * XML file named by the current timestamp inside a folder the caller gives. WriteToDA loads the
 * scanner configuration, copies the first lane center's X and Y into the stage's Slot1 position
 * and writes the file back. Neither method clears m_Error on success, so Error is only meaningful
 * right after a false return.
 */
using System;
using TalviTo.IO;
using TalviTo.NanoIO;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoWorkflowConfiguration
    {
        NanoAssemblyST m_Assembly;
        /// <summary>
        /// Last failure message; null until a method fails, and never reset afterwards.
        /// </summary>
        string m_Error;

        public NanoWorkflowConfiguration()
        {
            m_Assembly = new NanoAssemblyST();
            m_Error = null;
        }

        public string Error
        {
            get { return m_Error; }
        }
        string GetWorkflowKey(NanoWorkflowType wType)
        {
            return string.Format("{0}\\Configuration2\\{1}", m_Assembly.ConfigPathST, wType);
        }

        public bool BackupApps(string sLogFolderBackup)
        {
            string dateTimeNow = NanoDateTime.NowDateTime;
            // The name comes from the NanoDateTime timestamp string, giving
            // folder\<timestamp>.xml.
            var fileName = string.Format("{0}\\{1}.xml", sLogFolderBackup, dateTimeNow);
            NanoWorkflowConfigFile sw = NanoWorkflowConfigFile.NewInstance;
            if (!sw.WriteBackupFile(fileName)) 
            {
                m_Error = sw.Error; return false;
            }

            return true;
        }
        public bool WriteToDA(NanoLaneCentersResult result)
        {
            try
            {
                NanoScannerConfigFile scannerConfigFile = NanoScannerConfigFile.NewInstance;
                IO.ConfigSC.StageKey stageCK = scannerConfigFile.ScannerConfig.Stage;
                if(stageCK == null)
                {
                    m_Error = scannerConfigFile.Error; return false;
                }
                IO.NanoCoordinate autoSlotPos = stageCK.Slot1;
                // Only the first lane center is used, and Z is not touched. An empty LaneCenters
                // list throws, and the catch below reports it.
                autoSlotPos.X = result.LaneCenters[0].X;
                autoSlotPos.Y = result.LaneCenters[0].Y;
                // The coordinate is assigned back to Slot1 before the write, so the stage key
                // holds the new X and Y when the file is saved.
                stageCK.Slot1 = autoSlotPos;
                if(!scannerConfigFile.WriteConfigFile())
                {
                    m_Error = scannerConfigFile.Error; return false;
                }

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to update configuration: {0}", ex.Message);
                return false;
            }
            return true;

        }
    
    }
}
