using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using TalviTo.Utilities;
using TalviTo.IO;

namespace TalviTo.nCounter.Pipeline
{
	#region NanoProcessedEventHandler
	/// <summary>
	/// Represents the method that will handle the FovProcessed event of a NanoFovWorker object.
	/// </summary>
	/// <param name="sender">The source of the event</param>
	/// <param name="e">A NanoFovProcessedEventArgs that contains the event data</param>
	public delegate void NanoFovProcessedEventHandler(object sender, NanoFovProcessedEventArgs e);
	#endregion

	/// <summary>
	/// Runs one background thread that drains a queue of image tags through the shared processor
	/// and posts each result through the AsyncOperation created in Start.
	/// </summary>
	public class NanoFovWorker
	{
		#region Members
		private bool					m_IsBusy;
		private bool					m_StopPending;
		private string					m_Error;
		private Queue<NanoFovImageTag>	m_ImageTags;
		private Thread					m_Thread;
		private NanoFovProcessor		m_Processor;     //processes something -> fov ID Tag
		private AsyncOperation			m_AsyncOp;
		private SendOrPostCallback		m_OnFovProcessed;
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for an NanoFovWorker.
		/// </summary>
		/// <param name="processor">The preprocessor object which will perform the work.</param>
		public NanoFovWorker(NanoFovProcessor processor)
		{
			m_Processor		= processor;
			m_IsBusy		= false;
			m_StopPending	= false;
			m_Error			= "";
			m_Thread		= null;
			m_ImageTags		= new Queue<NanoFovImageTag>();
			m_AsyncOp		= null;
			m_OnFovProcessed = new SendOrPostCallback(OnFovProcessed);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets whether the Fov preprocessor is busy
		/// </summary>
		public bool Busy
		{
			get{return m_IsBusy;}
		}
		#endregion

		#region Methods--public
		/// <summary>
		/// Posts the specified FOV associated with the given well for preprocessing.
		/// </summary>
		/// <param name="imageTag">The identifier/key for the FOV item</param>
		public void PostWork(NanoFovImageTag imageTag)
		{
			lock(m_ImageTags)
			{
				// Busy is set before the tag is queued and under the same lock, so the worker
				// never looks idle between posting and pickup.
				m_IsBusy = true;
				m_ImageTags.Enqueue(imageTag);
				// Wakes the listening thread if it is waiting in GetNextFov.
				Monitor.Pulse(m_ImageTags);
			}
		}

		/// <summary>
		/// Signals the worker object to start listening for work in its own thread of execution.
		/// </summary>
		public void Start()
		{
			m_StopPending = false;
			// Captures the calling thread's SynchronizationContext. FovProcessed is raised there,
			// or on the thread pool when there is none.
			m_AsyncOp = AsyncOperationManager.CreateOperation(Guid.NewGuid());
			m_Thread = new Thread(new ThreadStart(Listen));
			m_Thread.Name = "NanoFovWorker";
			m_Thread.Start();
		}

		/// <summary>
		/// Signals the worker that it is time to stop work when the work queue is empty.
		/// </summary>
		public void Stop()
		{
			// Only sets a flag. Listen exits once the queue is empty and a wait of up to 500 ms
			// returns no tag; the thread is not joined.
			m_StopPending = true;
		}
		#endregion
		#region Events
		/// <summary>
		/// Occurs when the preprocessor has finished processing a FOV
		/// </summary>
		public event NanoFovProcessedEventHandler FovProcessed;

		/// <summary>
		/// Reports the specified operation (i.e. file FOV identified by the image tag) was processed
		/// </summary>
		/// <param name="imageTag">The FOV/image file identifier (no filename)</param>
		/// <param name="bSuccess">True if successful</param>
		/// <param name="message">The error or other message to communicate</param>
		/// <param name="fovData">The image analysis data; null if unsuccessful</param>
		private void ReportFovProcessed(NanoFovImageTag imageTag, 
			bool bSuccess, string message, NanoFovMetrix fovData)
		{
			NanoFovProcessedEventArgs args = new NanoFovProcessedEventArgs();
			args.Message   = message;
			args.Success   = bSuccess;
			args.Tag       = imageTag;
			args.FovData   = fovData;
			// Posting is asynchronous, so the handler may run after the next FOV has started.
			m_AsyncOp.Post(m_OnFovProcessed,args);
		}

		/// <summary>
		/// Raises the OnFovProcessed event.
		/// </summary>
		/// <param name="state"></param>
		private void OnFovProcessed(object state)
		{
			if (FovProcessed != null)
			{
				FovProcessed(this, state as NanoFovProcessedEventArgs);
			}
		}
		#endregion
		#region Methods--private

		/// <summary>
		/// Called when the thread starts.
		/// </summary>
		private void Listen()
		{
			while (true)
			{
				NanoFovImageTag imageTag = GetNextFov();

				if (imageTag != null)
				{
					ProcessFov(imageTag);
				}
				else if (m_StopPending)
				{
					// Stop takes effect only when no work is left, so queued tags are always
					// processed first.
					break;
				}
			}

		}

		/// <summary>
		/// Gets the next FOV for processing.
		/// </summary>
		/// <returns>The FOV tag->Lane and FOV ID</returns>
		private NanoFovImageTag GetNextFov()
		{
			lock(m_ImageTags)
			{
				if (m_ImageTags.Count == 0)
				{
					// Cleared only when GetNextFov finds the queue empty, which happens after
					// ProcessFov returns. Busy false therefore means the last FOV has finished,
					// though its event may still be pending.
					m_IsBusy = false;
					// The timeout lets the loop poll the stop flag even without a pulse.
					Monitor.Wait(m_ImageTags, 500);    //be periodic; check stop request
				}

				// Checked again because the wait may have timed out with nothing queued.
				if (m_ImageTags.Count > 0)
				{
					return m_ImageTags.Dequeue();
				}
			}
			return null;
		}

		/// <summary>
		/// Processes the work represented by the image tag.
		/// </summary>
		/// <param name="imageTag">The work to perform</param>
		private void ProcessFov(NanoFovImageTag imageTag)
		{
			bool			bSuccess	= true;
			NanoFovMetrix	fovData		= null;

			try
			{
				bSuccess = m_Processor.Process(imageTag, out fovData);
				if (!bSuccess)
				{
					m_Error = m_Processor.Error;
				}
			}

			catch(Exception ex)
			{
				m_Error = String.Format(CultureInfo.CurrentCulture, "FOV processing failed: {0}", ex.Message);
				bSuccess = false;
			}

			finally
			{
				// The message is null on success and holds the error text on failure. The report
				// is sent whether or not an exception occurred.
				string msg = bSuccess ? null : m_Error;
				ReportFovProcessed(imageTag, bSuccess, msg, fovData);
			}
		}
		#endregion
	}
}
