/*
 * Runs the uniformity test. It moves the stage to the configured start position and optionally
 * autofocuses. It then captures one bias image with the first listed channel's LED at zero
 * intensity, captures each listed channel, subtracts the average bias from each, and stores them
 * all in one raw image file. SetChannelState and SetFocusState send camera and acquisition
 * settings to the controller before each capture. A failure comes back as a NanoReturnState, with
 * the reason left in m_Error or the workflow status. The finally block frees the image buffer and
 * closes the log on every exit path.
 */
using System;

// NanoCore 
using TalviTo.AnalyzerLib;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoIO;
using NanoImage = TalviTo.NanoCore.NanoImage;

using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

//Hardware-SC
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool 
{
	public class NanoUniformityTestLogic: NanoWorkflowLogicBase 
	{
		private NanoWorkflow m_Workflow;
		private NanoUniformityTestOptions m_Options;

		private ImageBufferHelper m_ImageBuffer;
			
		private string m_ImageFolder;
			
		public NanoUniformityTestLogic(NanoWorkflowHelper helper)
            : base(helper)
		{
			// m_Type names the image subfolder in SetupImageFolder, so images land under
			// LogFolderImages\UniformityTest. That is one of the per-type folders
			// NanoWorkflowAdmin creates.
			m_Type = NanoWorkflowType.UniformityTest;
			m_Options = null;
			m_ImageBuffer = null;
			m_ImageFolder = null;
		}

        public NanoReturnState DoUniformityTest(NanoWorkflow options) 
		{
			NanoCoordinate	finalPosition;
			NanoAcquireResults results = null;
			double averageBias = 0.0, averageFiltered;
			bool success = true;
			NanoImageFile uniformityFile = null;

			m_Workflow = options;

			m_Options = options.UniformityOptions;

			m_ImageBuffer = new ImageBufferHelper();
			
			try 
			{
				Apply(options);

				Poster.PostProgress(0, "", 0);
				Poster.ClearImageInfo();

				finalPosition = m_Options.InitPos;
						
				Post("Moving to " + NanoWorkflowHelper.ToCoordCSV(finalPosition));

				// A positive IgnoreSafeZ moves directly. Otherwise the objective's safe Z from the
				// stage config is passed to the move.
				if (m_Workflow.GeneralOptions.IgnoreSafeZ> 0)
				{
					success = m_Helper.MoveTo(finalPosition, m_WorkflowStatus);
				}
				else
				{
					success = m_Helper.MoveTo(finalPosition, m_WorkflowStatus, m_Workflow.ScannerConfig.Stage.ObjectiveSafeZ);
				}
				if (!success)
				{
					m_Error = m_Helper.Error;
					return NanoReturnState.Failure;
				}

				if (m_Options.FocusEnabled) 
				{
					Post("Focusing...");
					if (! SetFocusState()) 
					{
						return NanoReturnState.Failure;
					}

					NanoFocusArgs focusArgs = new NanoFocusArgs();
					focusArgs.ZFocusPos = finalPosition.Z;
					// Focusing starts from the initial Z. On success the confirmed Z replaces
					// finalPosition.Z, so every capture below uses the focused height.
					if (! m_Helper.ConfirmFocusTypeObdavo(focusArgs, m_Options.FocusOEM)) 
					{
						m_Error = m_Helper.Error;
						return NanoReturnState.Failure;
					}

					finalPosition.Z = focusArgs.ZFocusPos;
				}

				// Bias frame: it uses channel 0's settings with LED intensity forced to zero, so
				// this capture gives the signal that is later subtracted from every channel.
				if (! SetChannelState(0, true)) 
				{
					return NanoReturnState.Failure;
				}

				Post("Acquiring bias image...");
				results	 =	m_Helper.Controller.ImageController.CaptureChannel(finalPosition);
							if (results == null) 
							{
								m_WorkflowStatus.Value	=	m_Helper.Controller.ImageController.Error;
								return NanoReturnState.Failure;
							}

				// Mean of image plane 0. With the 0.0 format, a mean of 102.37 is posted as 102.4.
				averageBias		= NanoWorkflowHelper.GetAverage(results, 0);

				Post(string.Format("Average bias signal = {0:0.0}", averageBias));

				// Must run before GetImageFileName, which reads m_ImageFolder.
				SetupImageFolder();
				// One file collects every channel image through Store. It is only written by Write
				// after the loop.
				uniformityFile = new NanoImageFile(GetImageFileName());
						
				int total = m_Options.Channels.Length;
				for (int i = 0; i< total ; i++) 
				{
					Post(string.Format("Acquiring channel image {0}/{1}...", i+1, total));

					if (! SetChannelState(i, false)) 
					{
						return NanoReturnState.Failure;
					}
					results	 =	m_Helper.Controller.ImageController.CaptureChannel(finalPosition);
					if (results == null) 
					{
						m_WorkflowStatus.Value	=	m_Helper.Controller.ImageController.Error;
						return NanoReturnState.Failure;
					}

					// The same single bias average is subtracted from plane 0 of every channel
					// capture before that channel's own mean is taken.
					NanoWorkflowHelper.Subtract(results, 0, averageBias);

					averageFiltered = NanoWorkflowHelper.GetAverage(results, 0);

					Post(string.Format("Average bias corrected signal = {0:0.0}", averageFiltered));

					NanoImage img = NanoWorkflowHelper.Copy(results, m_ImageBuffer, 0);
					NanoWorkflowHelper.Store(img, uniformityFile);

					// Cancellation is checked only after a channel image is stored. Returning here
					// skips Write, so no image file is saved.
					if (Poster.CancellationPending) 
					{
						return NanoReturnState.Cancel;
					}
				}

				Post("Saving images...");
				if (! uniformityFile.Write()) 
				{
					m_Error	= uniformityFile.Error;
					return NanoReturnState.Failure;
				}
			}
			catch (Exception ex) 
			{
				m_Error = "Exception: " + ex.Message;
				return NanoReturnState.Exception;
			}
			finally 
			{
				if (m_ImageBuffer != null) 
				{
					m_ImageBuffer.FreeImages();
				}
				CloseLog();
			}

			return NanoReturnState.Success;
		}

		private string GetImageFileName() 
		{
			// Example: folder D:\Logs\A1\Images\UniformityTest and timestamp string T give
			// D:\Logs\A1\Images\UniformityTest\T followed by the raw-image extension.
			return string.Format("{0}\\{1}{2}", 
				m_ImageFolder, 
				m_TimeStamp.DateTimeStr,
				TalviTo.IO.Constants.NanoScanConstants.ExtDotRawImageFile);
		}

		/// <summary>
		/// Sends one acquisition setup for Channels[i]: binning 1, no autofocus block, and that
		/// channel's converted parameters. With bBias the LED intensity is set to 0. Returns false
		/// with m_Error set when the controller rejects the setup.
		/// </summary>
		private bool SetChannelState(int i, bool bBias) 
		{
			ObdavoParams koverParams = new ObdavoParams();
			koverParams.Camera = new CameraParams();
			koverParams.Camera.binning = 1;
			koverParams.AutoFocus = null;

			ChannelParams	chParams	= m_Helper.Controller.ImageController.Converter.GetChannel(m_Options.Channels[i]);
			if (bBias) 
			{
				chParams.ledIntensity	= (Byte)0;
			}
			koverParams.Acquire			= new AcquireParams();
			koverParams.Acquire.channelParams.Add(chParams);


			if (!m_Helper.Controller.ImageController.Obdavo.SetParams(koverParams)) 
			{
				m_Error = m_Helper.Controller.ImageController.Obdavo.Error;
				return false;
			}
			return true;
		}


		/// <summary>
		/// Sends the autofocus parameters for FocusOEM to the controller. DoUniformityTest calls it
		/// before ConfirmFocusTypeObdavo and stops if it fails.
		/// </summary>
		private bool SetFocusState() 
		{		
			AutoFocusParams autofocusParams	= m_Helper.Controller.ImageController.Converter.GetFocus(m_Options.FocusOEM);			

			if (!m_Helper.Controller.ImageController.Obdavo.SetParams(autofocusParams)) 
			{
				m_Error = m_Helper.Controller.ImageController.Obdavo.Error;
				return false;
			}
			return true;
		}

		private void SetupImageFolder() 
		{
			m_ImageFolder = string.Format("{0}\\{1}", 
				m_Workflow.LogFolderImages,
				m_Type);

			NanoFileHelper.AssertFolderPathExists(m_ImageFolder);
		}


	} // class NanoUniformityTestLogic
}
