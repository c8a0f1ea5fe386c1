/*
 * Wraps an MFCController, created in the constructor, and forwards fluidics operations to it:
 * starting, cancelling, pausing and resuming a post-hybridization run. Initialize passes the
 * system controller down and, on success, attaches private handlers that log progress and
 * completion. Public events forward outside subscribers straight to the inner controller. Failures
 * from the inner controller are copied into Error and logged. Setting Logger also sets the inner
 * controller's logger, so assigning it before Initialize lets both layers log from the start.
 */
using System;
using System.ComponentModel;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.CC;
using TalviTo.Gen3.FC;

namespace TalviTo.Gen3.WC
{
	public class FluidicsController : IFluidicsController, IDisposable
	{
		private MFCController m_MFCController;
		private Logger m_Logger;
		private string m_Error = string.Empty;
		private bool m_IsDisposed = false;

		// Public

		public FluidicsController() 
		{
			m_MFCController = new MFCController();
		}

		public bool Initialize(ISystemController system)
		{
			string methodName = "FluidicsController.Initialize";
			string msg = "Enter";
			LogMessage(MessageType.Info, msg, methodName);

			bool bResult = false;
			// On failure the handlers are not attached, so completion results are not logged here
			// until a later Initialize succeeds.
			bResult = m_MFCController.Initialize(system);
			if (!bResult)
			{
				m_Error = m_MFCController.Error;
				return false;
			}
			
			AddEventListeners();

			return true;
		}

		public string Error
		{
			get { return m_Error; }
		}

		public Logger Logger
		{
			get { return m_Logger; }
			set 
			{ 
				m_Logger = value;
				// Forwards the logger so the inner controller writes to the same log.
				if (m_MFCController != null)
				{
					m_MFCController.Logger = m_Logger;
				}
			}
		}

		public bool IsBusy
		{
			get 
			{ 
				bool bBusy = false;
				if (m_MFCController != null)
				{
					// Reports idle when there is no inner controller.
					bBusy = m_MFCController.IsBusy;
				}

				return bBusy;
			}
		}

		#region IDisposable Members

		protected virtual void Dispose(bool isDisposing)
		{
			// Repeated calls return at once. Disposal only records the flag and releases nothing
			// else here.
			if (m_IsDisposed) { return; }
			m_IsDisposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Complete means the inner controller accepted the run. Any other value is returned as is,
		/// with the inner error copied into Error and logged at that message type.
		/// </summary>
		public MessageType FluidicsAsync(string run, string protocol)
		{
			string methodName = "FluidicsController.FluidicsAsync";
			string msg = "Started";
			MessageType messageType = MessageType.Complete;
			LogMessage(MessageType.Info, msg, methodName);

			if (m_MFCController == null)
			{
				messageType = MessageType.Error;
				m_Error = "Invalid fluidics controller object.";
				LogMessage(messageType, m_Error, methodName);
				return messageType;
			}

			// Start post-hybridization
			messageType = m_MFCController.FluidicsAsync(run, protocol, null);
			// Was there an error?
			if (messageType != MessageType.Complete)
			{
				m_Error = m_MFCController.Error;
				LogMessage(messageType, m_Error, methodName);
				return messageType;
			}

			return messageType;
		}

		// Cancels a post-hybridization operation
		public void FluidicsAsyncCancel()
		{
			string methodName = "FluidicsController.FluidicsAsyncCancel";
			string msg = "Enter";
			// Cancel is sent only while the inner controller reports busy. Otherwise the call only
			// logs that nothing is running.
			if (IsBusy == false)
			{
				msg = string.Format("Post-hybridization task is no longer active.");
			}
			else
			{
				msg = string.Format("Post-hybridization task is being cancelled.");
				if (m_MFCController != null)
				{
					m_MFCController.FluidicsAsyncCancel();
				}
			}
			LogMessage(MessageType.Info, msg, methodName);
		}

		public bool FluidicsAsyncPause()
		{
			string methodName = "FluidicsController.FluidicsAsyncPause";
			string msg = "";
			MessageType messageType = MessageType.Info;
			bool bResult = false;

			// Without an inner controller this returns false and logs nothing. Resume below
			// behaves the same way.
			if (m_MFCController != null)
			{
				// Try to Pause fluidics
				bResult = m_MFCController.FluidicsAsyncPause();
				if (bResult == false)
				{
					messageType = MessageType.Error;
					msg = m_MFCController.Error;
				}
				else
				{
					messageType = MessageType.Info;
					msg = "Post-hybridization task is being paused";
				}
				LogMessage(messageType, msg, methodName);
			}

			return bResult;
		}

		public bool FluidicsAsyncResume()
		{
			string methodName = "FluidicsController.FluidicsAsyncResume";
			string msg = "";
			MessageType messageType = MessageType.Info;
			bool bResult = false;

			if (m_MFCController != null)
			{
				bResult = m_MFCController.FluidicsAsyncResume();
				if (bResult == false)
				{
					messageType = MessageType.Error;
					msg = m_MFCController.Error;
				}
				else
				{
					messageType = MessageType.Info;
					msg = "Post-hybridization task is being resumed";
				}
				LogMessage(messageType, msg, methodName);
			}

			return bResult;
		}

		public event ProgressChangedEventHandler FluidicsProgressChanged
		{
			// Subscriptions go straight onto the inner controller, so they receive the same
			// progress events as this class's own handler.
			add
			{ 
				if (m_MFCController != null)
					m_MFCController.FluidicsProgressChanged += value; 
			}
			remove
			{ 
				if (m_MFCController != null)
					m_MFCController.FluidicsProgressChanged -= value;
			}
		}

		public event AsyncCompletedEventHandler FluidicsCompleted
		{
			add
			{ 
				if (m_MFCController != null)
					m_MFCController.FluidicsCompleted += value;
			}
			remove
			{ 
				if (m_MFCController != null)
					m_MFCController.FluidicsCompleted -= value;
			}
		}

		private void FluidicsProgressChangedHandler(object sender, ProgressChangedEventArgs e)
		{
			string methodName = "FluidicsController.FluidicsProgressChangedHandler";
			string msg = "Enter";
			MessageType messageType = MessageType.Info;
			if (e == null)
			{
				msg = "Invalid event argument object.";
				messageType = MessageType.Error;
				LogMessage(messageType, msg, methodName);
				return;
			}
			if (e.UserState == null)
			{
				msg = "Invalid user state object.";
				messageType = MessageType.Error;
				LogMessage(messageType, msg, methodName);
				return;
			}
			// UserState must be a FluidicsState, and any other type makes this cast throw inside
			// the event call.
			FluidicsState fluidicsState = (FluidicsState)e.UserState;
		}

		private void FluidicsCompletedHandler(object sender, AsyncCompletedEventArgs e)
		{
			string methodName = "FluidicsController.FluidicsCompletedHandler";
			string msg = "";
			MessageType messageType = MessageType.Info;
			if (e == null)
			{
				msg = "Invalid event argument object.";
				messageType = MessageType.Error;
				LogMessage(messageType, msg, methodName);
				return;
			}
			if (e.UserState == null)
			{
				msg = "Invalid user state object.";
				messageType = MessageType.Error;
				LogMessage(messageType, msg, methodName);
				return;
			}

			// The cast sits outside the try, so only the choice of message and type below is
			// guarded.
			FluidicsState fluidicsState = (FluidicsState)e.UserState;
			try
			{
				// An error takes priority over cancellation. For example, a cancelled run that
				// also carries an exception is logged as Fail with that exception's message.
				if (e.Error != null)
				{
					msg = e.Error.Message;
					messageType = MessageType.Fail;
				}
				else
				{
					if (e.Cancelled)
						messageType = MessageType.Cancelled;
					else
						messageType = MessageType.Info;

					msg = fluidicsState.Message;
				}
			}
			catch (Exception ex)
			{
				msg = ex.ToString();
				messageType = MessageType.Fail;
			}
	
			LogMessage(messageType, msg, methodName);
		}

		private void AddEventListeners()
		{
			string methodName = "FluidicsController.AddEventListeners";
			string msg = "Enter";
			LogMessage(MessageType.Info, msg, methodName);

			if (m_MFCController == null) { return; }

			m_MFCController.FluidicsProgressChanged += new ProgressChangedEventHandler(FluidicsProgressChangedHandler);
			m_MFCController.FluidicsCompleted += new AsyncCompletedEventHandler(FluidicsCompletedHandler);

			return;
		}

		public void RemoveEventListeners()
		{
			if (m_MFCController == null) { return; }

			// New delegates remove the handlers because delegate equality compares target and
			// method. Calling this releases the inner controller's references to this object's
			// handlers.
			m_MFCController.FluidicsProgressChanged -= new ProgressChangedEventHandler(FluidicsProgressChangedHandler);
			m_MFCController.FluidicsCompleted -= new AsyncCompletedEventHandler(FluidicsCompletedHandler);
		}

		// Logging
		private void LogMessage(MessageType type, string message, string method)
		{
			// Messages are dropped when there is no Logger, and logger exceptions are swallowed.
			if (m_Logger == null) { return; }

			try
			{
				m_Logger.LogMessage(type, message, method);
			}
			catch (Exception) { }
		}
	}
}
