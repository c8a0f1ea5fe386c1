/*
 * Prepares a NanoWorkflow for use. Initialize loads the persisted general options and the scanner
 * configuration, then copies the scanner ID into the search options. It then builds and asserts
 * the log folder tree under the configured root and attaches a monthly service log. Each step
 * returns false with Error set on failure, and Initialize stops at the first failure. Any
 * exception is also turned into false, with its message kept.
 */
using System;
using System.IO;
using System.Windows.Forms;

using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using System.Configuration;

using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool 
{
	public class NanoWorkflowAdmin 
	{
		private string						m_Error;
		private NanoWorkflow				m_Workflow;


        //*******************************
        //  Constructor
        //*******************************            
			public NanoWorkflowAdmin() 
			{
				m_Error					=	null;
				m_Workflow				=	null;
			}

		//*******************************
		//  Public Methods
		//*******************************            
		public string Error 
		{
			get 
			{
				return m_Error;
			}
		}

		/// <summary>
		/// Uses one CSV per month under LogFolderSystem, named {YearMonth}_ServiceLog.csv, so
		/// SetupFolderStructure must have run first. Headers are appended only when the file does
		/// not exist yet, so later runs in the same month add to the existing log. Always returns
		/// true.
		/// </summary>
		private bool CreateServiceLog() 
		{
			NanoDateTime	timeStamp	= NanoDateTime.Now;
			string			YearMonth	= timeStamp.YearMonth;
			string			timeStr		= timeStamp.DateTimeStr;
			string			path		= string.Format("{0}\\{1}_ServiceLog.csv", m_Workflow.LogFolderSystem, YearMonth);

			NanoLogFile		logFile		= new NanoLogFile(path);
			m_Workflow.Set(logFile);

			if (! File.Exists(path)) 
			{
				m_Workflow.AppendServiceLogHeaders(timeStr);
			}
			return true;
		}

		/// <summary>
		/// Needs LogFolderRoot to be set already and returns Root\subFolder.
		/// </summary>
		private string GetLogFolder(string subFolder) 
		{
			return string.Format("{0}\\{1}", m_Workflow.LogFolderRoot, subFolder);
		}

		public bool Initialize(NanoWorkflow workflow) 
		{
			try 
			{
				if (workflow == null) 
				{
					m_Error			=	"Cannot initialize a null NanoWorkflow";
					return false;
				}

				m_Workflow = workflow;

				// Get any persisted options the WF Settings
				NanoWorkflowFile	wfSettings = new NanoWorkflowFile();
				if (! wfSettings.Read(workflow.GeneralOptions)) 
				{
					m_Error		= String.Format("Failed to read General options: {0}", wfSettings.Error);
					return false;
				}

				// Sets m_Workflow.ScannerID, which is copied into the search options below, so it
				// must come before that copy.
				if (! ReadConfigDigitalAnalyzer()) 
				{
					return false;
				}

				// Copy this property so the SearchWF can access it.
				workflow.SearchOptions.ScannerID = m_Workflow.ScannerID;

				// Directory structure.
				if (! SetupFolderStructure(workflow.AnalyzerKey)) 
				{
					return false;
				}

				// Configure our custom logging.
				if (! CreateServiceLog()) 
				{
					return false;
				}
			}
			catch (Exception ex) 
			{
				m_Error		=	ex.Message;
				return false;
			}
			return true;
		}

		private bool ReadConfigDigitalAnalyzer() 
		{
			NanoScannerConfigFile configFile	= NanoScannerConfigFile.NewInstance;
			NanoScannerConfig scannerConfig		= configFile.ScannerConfig;
			// When no scanner config is loaded, the file's Error is reported and the workflow's
			// ScannerConfig and ScannerID are left unchanged.
			if (scannerConfig == null) 
			{
				m_Error		= configFile.Error;
				return false;
			}

			m_Workflow.ScannerConfig	= scannerConfig;
			m_Workflow.ScannerID		= scannerConfig.Settings.ScannerID;

			return true;
		}

		private bool SetupFolderStructure(NanoAssemblyST analyzerKey) 
		{
			NanoScannerConfigFile configFile	= NanoScannerConfigFile.NewInstance;

			// Takes the root from a separate config file instance, not from
			// m_Workflow.ScannerConfig.
			string logRoot						= configFile.ScannerConfig.Folders.Root;
			if (logRoot == null) 
			{
				m_Error		= configFile.Error;
				return false;
			}

			// Example: root D:\Logs and key title A1 give D:\Logs\A1, then D:\Logs\A1\Backup and
			// so on. The root is assigned first because GetLogFolder reads it.
			m_Workflow.LogFolderRoot	= Path.Combine(logRoot, analyzerKey.Title);
			m_Workflow.LogFolderBackup	= GetLogFolder("Backup");
			m_Workflow.LogFolderConfiguration	= GetLogFolder("Configuration");
			m_Workflow.LogFolderEvents	= GetLogFolder("Events");
			m_Workflow.LogFolderImages	= GetLogFolder("Images");
			m_Workflow.LogFolderSystem	= GetLogFolder("System");
			m_Workflow.LogFolderWorkflows	= GetLogFolder("Workflows");


			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderRoot);
			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderBackup);
			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderConfiguration);
			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderEvents);
			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderImages);
			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderSystem);
			NanoFileHelper.AssertFolderPathExists(m_Workflow.LogFolderWorkflows);

			
			string folder = "";
			// Every NanoWorkflowType gets its own folder under Workflows, Images and Backup. For
			// example, Images\UniformityTest is where the uniformity test writes its images.
			foreach (NanoWorkflowType type in Enum.GetValues(typeof(NanoWorkflowType)) )
			{
				folder	= string.Format("{0}\\{1}", m_Workflow.LogFolderWorkflows, type );
				NanoFileHelper.AssertFolderPathExists(folder);

				folder	= string.Format("{0}\\{1}", m_Workflow.LogFolderImages, type );
				NanoFileHelper.AssertFolderPathExists(folder);

				folder	= string.Format("{0}\\{1}", m_Workflow.LogFolderBackup, type );
				NanoFileHelper.AssertFolderPathExists(folder);
			}

			//Create this protected folder for storing CDF images
			folder	= string.Format("{0}\\{1}\\{2}", m_Workflow.LogFolderWorkflows, NanoWorkflowType.ScanFromCDF, "CDFData");
			NanoFileHelper.AssertFolderPathExists(folder);

			return true;
		}
	}
}
