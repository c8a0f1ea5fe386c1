/*
 * Describes one lane: identifiers, numeric settings, a NanoSample, code and code-class tables, a
 * table of NanoFovMetrix objects and a NanoLaneMetrix. DetermineFovCounted and
 * DetermineValidsCounted walk the FOV table and count only FOVs whose FovClass is above 0. Lock
 * and UnLock wrap a Mutex that none of these members take themselves, so callers that share a lane
 * across threads must bracket their access with that pair on the same thread. NanoLaneMetrix and
 * NanoSample are small value holders that are copied through Clone.
 */
using System;
using System.Collections;
using System.Threading;

namespace TalviTo.IO
{
	/// <summary>
	/// Summary description for NanoLane.
	/// </summary>
	public class NanoLane : ICloneable
	{
		/// <summary>
		/// Each lane, including each copy, gets its own Mutex, so locking one copy does not block
		/// another.
		/// </summary>
		private Mutex m_Mutex;
		private int m_ID;
		private int m_FovCount;
		private double m_QualityScore;
		private string m_SampleID;
		private string m_ScannerID;
		private string m_CartridgeID;
		private string m_CartridgeBarcode;
		private string m_SPF;
		private int m_StagePosition;
		private double m_BindingDensity;
		private NanoSample m_Sample;
		private SortedList m_CodeList;
		private SortedList m_CodeClassList;
		/// <summary>
		/// Values are cast to NanoFovMetrix when counted, so a value of another type makes the
		/// Determine methods throw InvalidCastException; null values are skipped.
		/// </summary>
		private SortedList m_FovList;
		private NanoLaneMetrix m_LaneMetrics;
		
		public NanoLane()
		{
			//synchronization mutex
			m_Mutex = new Mutex();
			m_ID = 0;
			m_FovCount = 0;
			m_QualityScore = 0;
			m_SampleID = "";
			m_ScannerID = "";
			m_CartridgeID = "";
			m_CartridgeBarcode = "";
			m_SPF = "";
			m_StagePosition = 0;
			m_BindingDensity = 0; 
			m_Sample = new NanoSample();
			m_CodeList = new SortedList();
			m_CodeClassList = new SortedList();
			m_FovList = new SortedList();
			m_LaneMetrics = new NanoLaneMetrix();
		}

		public NanoLane(NanoLane info)
		{
			// The copy gets a new mutex rather than the source's, so it starts unlocked whatever
			// state the source is in.
			m_Mutex = new Mutex();
			m_ID = info.m_ID;
			m_FovCount = info.m_FovCount;
			m_QualityScore = info.m_QualityScore;
			m_SampleID = info.m_SampleID;
			m_ScannerID = info.m_ScannerID;
			m_CartridgeID = info.m_CartridgeID;
			m_CartridgeBarcode = info.m_CartridgeBarcode;
			m_SPF = info.m_SPF;
			m_StagePosition = info.m_StagePosition;
			m_BindingDensity = info.m_BindingDensity;
			m_Sample = (NanoSample)info.m_Sample.Clone();
			m_CodeList = (SortedList)info.m_CodeList.Clone();
			m_CodeClassList = (SortedList)info.m_CodeClassList.Clone();
			// SortedList.Clone copies only the table; the NanoFovMetrix values are the same
			// objects, so changing a FOV reached through the copy changes it in the original too.
			m_FovList = (SortedList)info.m_FovList.Clone();
			m_LaneMetrics = (NanoLaneMetrix)info.m_LaneMetrics.Clone();
		}

		public object Clone()
		{
			return new NanoLane(this);
		}

		public int ID
		{
			get
			{
				return m_ID;
			}
			set
			{

				m_ID = value;
			}

		}

		/// <summary>
		/// FovCount is a stored value set by callers; DetermineFovCounted computes its own count
		/// from FovList and neither reads nor writes this field.
		/// </summary>
		public int FovCount
		{
			get
			{
				return m_FovCount;
			}
			set
			{

				m_FovCount = value;
			}

		}


		public double QualityScore
		{
			get
			{
				return m_QualityScore;
			}
			set
			{
				m_QualityScore = value;
			}

		}

		public string SampleID
		{
			get
			{
				return m_SampleID;
			}
			set
			{

				m_SampleID = value;
			}

		}

		public string ScannerID
		{
			get
			{
				return m_ScannerID;
			}
			set
			{

				m_ScannerID = value;
			}

		}

		public string CartridgeID
		{
			get
			{
				return m_CartridgeID;
			}
			set
			{

				m_CartridgeID = value;
			}

		}

		public string CartridgeBarcode
		{
			get
			{
				return m_CartridgeBarcode;
			}
			set
			{

				m_CartridgeBarcode = value;
			}

		}

		public int StagePosition
		{
			get
			{
				return m_StagePosition;
			}
			set
			{

				m_StagePosition = value;
			}
		}

		public double BindingDensity
		{
			get
			{
				return m_BindingDensity;
			}
			set
			{

				m_BindingDensity = value;
			}
		}

		public NanoSample Sample
		{
			get
			{
				return m_Sample;
			}
			set
			{

				m_Sample = (NanoSample)value.Clone();
			}
		}

		public SortedList CodeList
		{
			get
			{
				return m_CodeList;
			}
			set
			{

				m_CodeList = (SortedList)value.Clone();
			}
		}

		public SortedList CodeClassList
		{
			get
			{
				return m_CodeClassList;
			}
			set
			{

				m_CodeClassList = (SortedList)value.Clone();
			}
		}


		/// <summary>
		/// The getter returns the live table; the setter keeps a shallow clone, so the caller can
		/// later add or remove entries without changing this lane, but the FOV objects stay shared.
		/// </summary>
		public SortedList FovList
		{
			get
			{
				return m_FovList;
			}
			set
			{

				m_FovList = (SortedList)value.Clone();
			}
		}

		/// <summary>
		/// Unlike Sample and the tables, the setter stores the given object itself, so later
		/// changes made through the caller's reference show up here.
		/// </summary>
		public NanoLaneMetrix LaneMetrics
		{
			get
			{
				return m_LaneMetrics;
			}
			set
			{

				m_LaneMetrics = value;
			}
		}

		public string SPF
		{
			get
			{
				return m_SPF;
			}
			set
			{
				m_SPF = value;
			}
		}

		#region Other Methods

		/// <summary>
		/// Counts FOVs with FovClass above 0 by position in the sorted table; for example, classes
		/// 0, 2, 1 give 2. A null FovList or an empty table gives 0.
		/// </summary>
		public int DetermineFovCounted()
		{
			int fovCounted = 0;
			//accumulate the fovCount field
			if (m_FovList != null)
			{
				for (int idx = 0; idx < m_FovList.Count; idx++)
				{
					NanoFovMetrix fov = (NanoFovMetrix)m_FovList.GetByIndex(idx);
					if (fov != null)
					{
						if (fov.FovClass > 0)
						{
							fovCounted++;
						}
					}
				}
			}

			return fovCounted;
		}

		/// <summary>
		/// Uses the same filter as DetermineFovCounted and also sums ValidCount over the FOVs it
		/// counts; for example, classes 0, 2, 1 with ValidCount 9, 10, 7 give validsCounted 17 and
		/// fovCounted 2. Both outputs are set to 0 first, so they come back 0 when there is nothing
		/// to count.
		/// </summary>
		public void DetermineValidsCounted(out int validsCounted, out int fovCounted)
		{
			validsCounted = 0;
			fovCounted = 0;
			//accumulate the validCount and fovCount fields
			if (m_FovList != null)
			{
				for (int idx = 0; idx < m_FovList.Count; idx++)
				{
					NanoFovMetrix fov = (NanoFovMetrix)m_FovList.GetByIndex(idx);
					if (fov != null)
					{
						if (fov.FovClass > 0)
						{
							validsCounted = validsCounted + fov.ValidCount;
							fovCounted++;
						}
					}
				}
			}

		}


		#endregion Other Methods

		/// <summary>
		/// Blocks until the calling thread owns the mutex; a thread that already owns it can call
		/// again, but it must then call UnLock once per Lock.
		/// </summary>
		public void Lock()
		{
			m_Mutex.WaitOne();
		}

		public void UnLock()
		{
			// Throws ApplicationException if the calling thread does not own the mutex, so UnLock
			// must run on the thread that called Lock.
			m_Mutex.ReleaseMutex();
		}
	}

	/// <summary>
	/// The copy constructor is private, so copies can only be made through Clone.
	/// </summary>
	public class NanoLaneMetrix : ICloneable
	{

		private double m_InverseRateObs;

		private double m_InverseRateApplied;


		/// <summary>
		/// Constructor
		/// </summary>
		public NanoLaneMetrix()
		{
			m_InverseRateObs = 0;
			m_InverseRateApplied = 0;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="info">NanoLaneMetrix to copy</param>
		private NanoLaneMetrix(NanoLaneMetrix info)
		{
			m_InverseRateObs = info.m_InverseRateObs;
			m_InverseRateApplied = info.m_InverseRateApplied;
		}

		#region ICloneable Members

		public object Clone()
		{
			return new NanoLaneMetrix(this);
		}

		#endregion ICloneable Members

		#region Accessors

		public double InverseRateObs
		{
			get
			{
				return m_InverseRateObs;
			}
			set
			{

				m_InverseRateObs = value;
			}

		}

		public double InverseRateApplied
		{
			get
			{
				return m_InverseRateApplied;
			}
			set
			{

				m_InverseRateApplied = value;
			}

		}
		#endregion Accessors
	}

	public class NanoSample : ICloneable
	{
		private string m_ID;
		private string m_Owner;
		private string m_Comments;
		private string m_Date;
		private string m_GeneRLF;
		private string m_SystemAPF;
		private string m_AssayType;

		public NanoSample()
		{
			m_ID = "";
			m_Owner = "";
			m_Comments = "";
			m_Date = "";
			m_GeneRLF = "";
			m_SystemAPF = "";
			m_AssayType = "";
		}

		public NanoSample(NanoSample info)
		{
			m_ID = info.m_ID;
			m_Owner = info.m_Owner;
			m_Comments = info.m_Comments;
			m_Date = info.m_Date;
			m_GeneRLF = info.m_GeneRLF;
			m_SystemAPF = info.m_SystemAPF;
			m_AssayType = info.m_AssayType;
		}

		#region ICloneable Members

		public object Clone()
		{
			return new NanoSample(this);
		}

		#endregion

		#region Accessors

		public string ID
		{
			get
			{
				return m_ID;
			}
			set
			{

				m_ID = value;
			}
		}

		public string Owner
		{
			get
			{
				return m_Owner;
			}
			set
			{

				m_Owner = value;
			}
		}

		public string Comments
		{
			get
			{
				return m_Comments;
			}
			set
			{

				m_Comments = value;
			}
		}

		public string Date
		{
			get
			{
				return m_Date;
			}
			set
			{

				m_Date = value;
			}
		}

		public string GeneRLF
		{
			get
			{
				return m_GeneRLF;
			}
			set
			{

				m_GeneRLF = value;
			}
		}

		public string SystemAPF
		{
			get
			{
				return m_SystemAPF;
			}
			set
			{

				m_SystemAPF = value;
			}
		}

		public string AssayType
		{
			get
			{
				return m_AssayType;
			}
			set
			{

				m_AssayType = value;
			}
		}
		#endregion Accessors

		/// <summary>
		/// Stores the date as a four-digit year, two-digit month and two-digit day with no
		/// separators; the time of day is dropped.
		/// </summary>
		public void SetDate(DateTime dateTime)
		{
			m_Date = dateTime.ToString("yyyyMMdd");
		}
	}
}
