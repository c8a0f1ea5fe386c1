using System;
using TalviTo.IO;

namespace TalviTo.nCounter.Pipeline
{
	#region NanoFovProcessedEventArgs
	/// <summary>
	/// The event arguments for the FovProcessed event
	/// </summary>
	public class NanoFovProcessedEventArgs : EventArgs
	{
		#region Members
		/// <summary>
		/// A default instance reports failure with no tag, message or metrics, so handlers should
		/// check Success before reading FovData.
		/// </summary>
		private NanoFovImageTag	 m_Tag;
		private bool			 m_Success;
		private string			 m_Message;
		private NanoFovMetrix	 m_FovData;
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for the NanoFovProcessedEventArgs
		/// </summary>
		public NanoFovProcessedEventArgs() : base()
		{
			m_Tag		= null;
			m_Success	= false;
			m_Message	= null;
			m_FovData	= null;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the FOV image tag
		/// </summary>
		public NanoFovImageTag Tag 
		{ 
			get{return m_Tag;}
			set{m_Tag = value;}
		}

		/// <summary>
		/// Gets or sets whether the operation was successful
		/// </summary>
		public bool Success
		{
			get{return m_Success;}
			set{m_Success = value;}
		}

		/// <summary>
		/// Gets the error or error message if no asyncrhonous error occurred.
		/// </summary>
		public string Message
		{ 
			get{return m_Message;}
			set{m_Message = value;}
		}

		/// <summary>
		/// Gets or sets the FOV analysis metric data
		/// </summary>
		public NanoFovMetrix FovData
		{
			get{return m_FovData;}
			set{m_FovData = value;}
		}
		#endregion
	}
	#endregion

	#region NanoLaneProcessedEventArgs
	/// <summary>
	/// The event arguments for the LaneProcessed event
	/// </summary>
	public class NanoLaneProcessedEventArgs 
	{
		#region Members
		private NanoLaneTag	 m_Tag;
		private bool		 m_Cancelled;
		private Exception	 m_Error;
		/// <summary>
		/// Zero until the processor assigns it. It is used as the key in the threads list.
		/// </summary>
		private int			 m_ThreadID;
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for the LaneProcessedEventArgs
		/// </summary>
		public NanoLaneProcessedEventArgs() 
		{
			m_Tag		= null;
			m_Cancelled = false;
			// Error left null with Cancelled false means the lane finished normally.
			m_Error		= null;
			m_ThreadID	= 0;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Unique identifier of the lane (barcode, well ...)
		/// </summary>
		public NanoLaneTag Tag 
		{ 
			get{return m_Tag;}
			set{m_Tag = value;}
		}

		/// <summary>
		/// Gets whether the lane processing has been cancelled.
		/// </summary>
		public bool Cancelled
		{
			get{return m_Cancelled;}
			set{m_Cancelled = value;}
		}

		/// <summary>
		/// Gets or sets any error that occurred asynchronously
		/// </summary>
		public Exception Error
		{ 
			get{return m_Error;}
			set{m_Error = value;}
		}

		/// <summary>
		/// Gets or sets the ID of the processing thread; it's the key in the threads list
		/// </summary>
		public int ThreadID
		{ 
			get{return m_ThreadID;}
			set{m_ThreadID = value;}
		}
		#endregion
	}
	#endregion
}
