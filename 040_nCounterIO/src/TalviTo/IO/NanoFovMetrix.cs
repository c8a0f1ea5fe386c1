/*
 * Holds the measured values for one field of view: a position, scalar focus and fiducial/reporter
 * statistics, per-index lists of float values, two time strings and a table keyed by StringClass
 * values. The default constructor fills every list with four zeroes, so indices 0 to 3 can be read
 * or overwritten without growing a list first. The copy constructor, and so Clone, gives each copy
 * its own lists, table and coordinate. The list, table and coordinate getters hand out the stored
 * object, while their setters store a clone of what they are given. GetSpotCountSum adds up the
 * SpotCounts list.
 */
using System;
using System.Collections;


namespace TalviTo.IO
{
	/// <summary>
	/// Summary description for NanoFovMetrix.
	/// </summary>
	public class NanoFovMetrix : ICloneable
	{
		#region Programmer Defined Members

		private int m_ID;
		/// <summary>
		/// Position of the field; this object keeps its own instance, because Coords and the copy
		/// constructor store clones rather than the caller's object.
		/// </summary>
		private NanoCoordinate m_XYZ;
		private float m_FocusQuality;
		private Constants.NanoFocusAction m_FocusAction;
		private int m_FovClass;
		private int m_Registered;
		private int m_FiducialCount;
		private int m_ValidCount;
		private float m_FiducialLocalizationPopAvg;
		private float m_FiducialPreLocalizationPopAvg;
		private float m_FiducialNIRPctAvgDevPopAvg;
		private float m_FiducialNIRPctStdDevPopAvg;
		private float m_ReporterLengthPopAvg;
		private float m_ReporterLengthPopStd;
		/// <summary>
		/// Per-index float lists; from construction each holds four entries at index 0 to 3, so any
		/// of those indices can be read or replaced with the indexer before anything is added.
		/// </summary>
		private ArrayList m_AIMObserved;
		private ArrayList m_FiducialIntensityAvg;
		private ArrayList m_FiducialIntensityStd;
		private ArrayList m_ReporterIntensityAvg;
		private ArrayList m_ReporterIntensityStd;
		private ArrayList m_BackgroundLaplacianStd;
		private ArrayList m_BackgroundIntensityAvg;
		private ArrayList m_BackgroundIntensityStd;
		private ArrayList m_PixelShiftInitialX;
		private ArrayList m_PixelShiftInitialY;
		/// <summary>
		/// Unlike the other lists, entries here are boxed ints; GetSpotCountSum unboxes each one as
		/// int, so a float or any other type stored here makes that sum throw InvalidCastException.
		/// </summary>
		private ArrayList m_SpotCounts;
		private ArrayList m_FiducialEPMS;
		private ArrayList m_ChTForm1;
		private ArrayList m_ChTForm2;
		private ArrayList m_ChTForm3;
		private ArrayList m_ChTForm4;
		private ArrayList m_ChTForm5;
		private ArrayList m_ChTForm6;

		private string m_AcquiredTime;
		private string m_ProcessedTime;
		/// <summary>
		/// Maps each StringClass value, as an int key, to a value that starts at 0.
		/// </summary>
		private SortedList m_ClassCountList;

		/// <summary>
		/// Constructor
		/// </summary>
		public NanoFovMetrix()
		{
			m_ID = 0;
			m_XYZ = new NanoCoordinate();
			m_FocusQuality = 0;
			m_FocusAction = Constants.NanoFocusAction.NoFocus;
			m_FovClass = 0;
			m_Registered = 0;
			m_FiducialCount = 0;
			m_ValidCount = 0;
			m_FiducialLocalizationPopAvg = 0;
			m_FiducialPreLocalizationPopAvg = 0;
			m_FiducialNIRPctAvgDevPopAvg = 0;
			m_FiducialNIRPctStdDevPopAvg = 0;
			m_ReporterLengthPopAvg = 0;
			m_ReporterLengthPopStd = 0;
			m_AIMObserved = new ArrayList();
			m_FiducialIntensityAvg = new ArrayList();
			m_FiducialIntensityStd = new ArrayList();
			m_ReporterIntensityAvg = new ArrayList();
			m_ReporterIntensityStd = new ArrayList();
			m_BackgroundLaplacianStd = new ArrayList();
			m_BackgroundIntensityAvg = new ArrayList();
			m_BackgroundIntensityStd = new ArrayList();
			m_PixelShiftInitialX = new ArrayList();
			m_PixelShiftInitialY = new ArrayList();
			m_SpotCounts = new ArrayList();
			m_FiducialEPMS = new ArrayList();
			m_ChTForm1 = new ArrayList();
			m_ChTForm2 = new ArrayList();
			m_ChTForm3 = new ArrayList();
			m_ChTForm4 = new ArrayList();
			m_ChTForm5 = new ArrayList();
			m_ChTForm6 = new ArrayList();
			m_AcquiredTime = "";
			m_ProcessedTime = "";
			// cnt is a float, so the lists below hold boxed floats, and readers must unbox them
			// with (float); unboxing one as double or int throws.
			float cnt = 0;
			// Four passes give every list below exactly four zero entries, at index 0 to 3.
			for (int idx = 0; idx < 4; idx++)
			{
				m_AIMObserved.Add(cnt);
				m_FiducialIntensityAvg.Add(cnt);
				m_FiducialIntensityStd.Add(cnt);
				m_ReporterIntensityAvg.Add(cnt);
				m_ReporterIntensityStd.Add(cnt);
				m_BackgroundLaplacianStd.Add(cnt);
				m_BackgroundIntensityAvg.Add(cnt);
				m_BackgroundIntensityStd.Add(cnt);
				m_PixelShiftInitialX.Add(cnt);
				m_PixelShiftInitialY.Add(cnt);
				// The literal 0 is an int, so SpotCounts gets boxed ints, matching the int
				// unboxing in GetSpotCountSum.
				m_SpotCounts.Add(0);
				m_FiducialEPMS.Add(cnt);
				m_ChTForm1.Add(cnt);
				m_ChTForm2.Add(cnt);
				m_ChTForm3.Add(cnt);
				m_ChTForm4.Add(cnt);
				m_ChTForm5.Add(cnt);
				m_ChTForm6.Add(cnt);
			}
			//set up class count indices
			m_ClassCountList = new SortedList();
			// sIndex stays 0, so every key starts with the value 0; SortedList.Add throws
			// ArgumentException if two StringClass members share a value.
			int sIndex = 0;
			foreach (int i in Enum.GetValues(typeof(Constants.StringClass)))
			{
				m_ClassCountList.Add(i, sIndex);
			}
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="info">fov metrics to copy</param>
		public NanoFovMetrix(NanoFovMetrix info)
		{
			m_ID = info.m_ID;
			// The field is typed NanoCoordinate, so NanoCoordinate's hiding Clone runs, which
			// copies Z as well and returns an object this cast accepts.
			m_XYZ = (NanoCoordinate)info.m_XYZ.Clone();
			m_FocusQuality = info.m_FocusQuality;
			m_FocusAction = info.m_FocusAction;
			m_FovClass = info.m_FovClass;
			m_Registered = info.m_Registered;
			m_FiducialCount = info.m_FiducialCount;
			m_ValidCount = info.m_ValidCount;
			m_FiducialLocalizationPopAvg = info.m_FiducialLocalizationPopAvg;
			m_FiducialPreLocalizationPopAvg = info.m_FiducialPreLocalizationPopAvg;
			m_FiducialNIRPctAvgDevPopAvg = info.m_FiducialNIRPctAvgDevPopAvg;
			m_FiducialNIRPctStdDevPopAvg = info.m_FiducialNIRPctStdDevPopAvg;
			m_ReporterLengthPopAvg = info.m_ReporterLengthPopAvg;
			m_ReporterLengthPopStd = info.m_ReporterLengthPopStd;
			// ArrayList.Clone makes a new list holding the same elements; since these are boxed
			// numbers, adding or replacing entries through one copy's list does not reach the
			// other.
			m_AIMObserved = (ArrayList)info.m_AIMObserved.Clone();
			m_FiducialIntensityAvg = (ArrayList)info.m_FiducialIntensityAvg.Clone();
			m_FiducialIntensityStd = (ArrayList)info.m_FiducialIntensityStd.Clone();
			m_ReporterIntensityAvg = (ArrayList)info.m_ReporterIntensityAvg.Clone();
			m_ReporterIntensityStd = (ArrayList)info.m_ReporterIntensityStd.Clone();
			m_BackgroundLaplacianStd = (ArrayList)info.m_BackgroundLaplacianStd.Clone();
			m_BackgroundIntensityAvg = (ArrayList)info.m_BackgroundIntensityAvg.Clone();
			m_BackgroundIntensityStd = (ArrayList)info.m_BackgroundIntensityStd.Clone();
			m_PixelShiftInitialX = (ArrayList)info.m_PixelShiftInitialX.Clone();
			m_PixelShiftInitialY = (ArrayList)info.m_PixelShiftInitialY.Clone();
			m_SpotCounts = (ArrayList)info.m_SpotCounts.Clone();
			m_FiducialEPMS = (ArrayList)info.m_FiducialEPMS.Clone();
			m_ChTForm1 = (ArrayList)info.m_ChTForm1.Clone();
			m_ChTForm2 = (ArrayList)info.m_ChTForm2.Clone();
			m_ChTForm3 = (ArrayList)info.m_ChTForm3.Clone();
			m_ChTForm4 = (ArrayList)info.m_ChTForm4.Clone();
			m_ChTForm5 = (ArrayList)info.m_ChTForm5.Clone();
			m_ChTForm6 = (ArrayList)info.m_ChTForm6.Clone();
			m_AcquiredTime = info.m_AcquiredTime;
			m_ProcessedTime = info.m_ProcessedTime;
			// The class count table is copied the same way: a new SortedList with the same keys
			// and values.
			m_ClassCountList = (SortedList)info.m_ClassCountList.Clone();
		}
		#endregion Programmer Defined Members

		#region ICloneable Members

		/// <summary>
		/// Returns a NanoFovMetrix built by the copy constructor, so the result has its own lists,
		/// table and coordinate.
		/// </summary>
		public object Clone()
		{
			return new NanoFovMetrix(this);
		}

		#endregion ICloneable Members
		#region Accessors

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
		/// NanoLane.DetermineFovCounted and DetermineValidsCounted count this FOV only when
		/// FovClass is above 0.
		/// </summary>
		public int FovClass
		{
			get
			{
				return m_FovClass;
			}
			set
			{

				m_FovClass = value;
			}

		}

		public int Registered
		{
			get
			{
				return m_Registered;
			}
			set
			{

				m_Registered = value;
			}

		}


		public float FocusQuality
		{
			get
			{
				return m_FocusQuality;
			}
			set
			{

				m_FocusQuality = value;
			}

		}

		public Constants.NanoFocusAction FocusAction
		{
			get
			{
				return m_FocusAction;
			}
			set
			{

				m_FocusAction = value;
			}

		}

		public int FiducialCount
		{
			get
			{
				return m_FiducialCount;
			}
			set
			{

				m_FiducialCount = value;
			}

		}

		/// <summary>
		/// Summed by NanoLane.DetermineValidsCounted over the FOVs whose FovClass is above 0.
		/// </summary>
		public int ValidCount
		{
			get
			{
				return m_ValidCount;
			}
			set
			{

				m_ValidCount = value;
			}

		}

		public float FiducialLocalizationPopAvg
		{
			get
			{
				return m_FiducialLocalizationPopAvg;
			}
			set
			{

				m_FiducialLocalizationPopAvg = value;
			}

		}

		public float FiducialPreLocalizationPopAvg
		{
			get
			{
				return m_FiducialPreLocalizationPopAvg;
			}
			set
			{

				m_FiducialPreLocalizationPopAvg = value;
			}

		}

		public float FiducialNIRPctAvgDevPopAvg
		{
			get
			{
				return m_FiducialNIRPctAvgDevPopAvg;
			}
			set
			{

				m_FiducialNIRPctAvgDevPopAvg = value;
			}

		}

		public float FiducialNIRPctStdDevPopAvg
		{
			get
			{
				return m_FiducialNIRPctStdDevPopAvg;
			}
			set
			{

				m_FiducialNIRPctStdDevPopAvg = value;
			}

		}

		public float ReporterLengthPopAvg
		{
			get
			{
				return m_ReporterLengthPopAvg;
			}
			set
			{

				m_ReporterLengthPopAvg = value;
			}

		}

		public float ReporterLengthPopStd
		{
			get
			{
				return m_ReporterLengthPopStd;
			}
			set
			{

				m_ReporterLengthPopStd = value;
			}

		}

		/// <summary>
		/// The getter returns the stored coordinate, so setting X, Y or Z on it changes this FOV;
		/// the setter stores a clone instead and throws NullReferenceException when given null.
		/// </summary>
		public NanoCoordinate Coords
		{
			get
			{
				return m_XYZ;
			}
			set
			{

				m_XYZ = (NanoCoordinate)value.Clone();
			}

		}

		public string AcquiredTime
		{
			get
			{
				return m_AcquiredTime;
			}
			set
			{
				m_AcquiredTime = value;
			}
		}

		public string ProcessedTime
		{
			get
			{
				return m_ProcessedTime;
			}
			set
			{
				m_ProcessedTime = value;
			}
		}

		/// <summary>
		/// Same pattern as the lists below: the live table on get and a clone on set.
		/// </summary>
		public SortedList ClassCountList
		{
			get
			{
				return m_ClassCountList;
			}
			set
			{
				m_ClassCountList = (SortedList)value.Clone();
			}

		}

		/// <summary>
		/// Every list property follows this pattern: the getter returns the live list, so editing
		/// it changes this object, and the setter stores a clone, so the caller's list stays
		/// separate; a null value makes the setter throw NullReferenceException.
		/// </summary>
		public ArrayList AIMObserved
		{
			get
			{
				return m_AIMObserved;
			}
			set
			{

				m_AIMObserved = (ArrayList)value.Clone();
			}

		}

		public ArrayList FiducialIntensityAvg
		{
			get
			{
				return m_FiducialIntensityAvg;
			}
			set
			{

				m_FiducialIntensityAvg = (ArrayList)value.Clone();
			}

		}

		public ArrayList FiducialIntensityStd
		{
			get
			{
				return m_FiducialIntensityStd;
			}
			set
			{

				m_FiducialIntensityStd = (ArrayList)value.Clone();
			}

		}

		public ArrayList ReporterIntensityAvg
		{
			get
			{
				return m_ReporterIntensityAvg;
			}
			set
			{

				m_ReporterIntensityAvg = (ArrayList)value.Clone();
			}

		}

		public ArrayList ReporterIntensityStd
		{
			get
			{
				return m_ReporterIntensityStd;
			}
			set
			{

				m_ReporterIntensityStd = (ArrayList)value.Clone();
			}
		}


		public ArrayList BackgroundLaplacianStd
		{
			get
			{
				return m_BackgroundLaplacianStd;
			}
			set
			{

				m_BackgroundLaplacianStd = (ArrayList)value.Clone();
			}

		}

		public ArrayList BackgroundIntensityAvg
		{
			get
			{
				return m_BackgroundIntensityAvg;
			}
			set
			{

				m_BackgroundIntensityAvg = (ArrayList)value.Clone();
			}

		}

		public ArrayList BackgroundIntensityStd
		{
			get
			{
				return m_BackgroundIntensityStd;
			}
			set
			{

				m_BackgroundIntensityStd = (ArrayList)value.Clone();
			}

		}

		public ArrayList PixelShiftInitialX
		{
			get
			{
				return m_PixelShiftInitialX;
			}
			set
			{

				m_PixelShiftInitialX = (ArrayList)value.Clone();
			}

		}

		public ArrayList PixelShiftInitialY
		{
			get
			{
				return m_PixelShiftInitialY;
			}
			set
			{

				m_PixelShiftInitialY = (ArrayList)value.Clone();
			}

		}

		/// <summary>
		/// A list set here must hold boxed ints for GetSpotCountSum to work.
		/// </summary>
		public ArrayList SpotCounts
		{
			get
			{
				return m_SpotCounts;
			}
			set
			{

				m_SpotCounts = (ArrayList)value.Clone();
			}

		}

		public ArrayList FiducialEPMS
		{
			get
			{
				return m_FiducialEPMS;
			}
			set
			{

				m_FiducialEPMS = (ArrayList)value.Clone();
			}

		}

		public ArrayList ChTForm1
		{
			get
			{
				return m_ChTForm1;
			}
			set
			{

				m_ChTForm1 = (ArrayList)value.Clone();
			}

		}

		public ArrayList ChTForm2
		{
			get
			{
				return m_ChTForm2;
			}
			set
			{

				m_ChTForm2 = (ArrayList)value.Clone();
			}

		}

		public ArrayList ChTForm3
		{
			get
			{
				return m_ChTForm3;
			}
			set
			{

				m_ChTForm3 = (ArrayList)value.Clone();
			}

		}

		public ArrayList ChTForm4
		{
			get
			{
				return m_ChTForm4;
			}
			set
			{

				m_ChTForm4 = (ArrayList)value.Clone();
			}

		}

		public ArrayList ChTForm5
		{
			get
			{
				return m_ChTForm5;
			}
			set
			{

				m_ChTForm5 = (ArrayList)value.Clone();
			}

		}

		public ArrayList ChTForm6
		{
			get
			{
				return m_ChTForm6;
			}
			set
			{

				m_ChTForm6 = (ArrayList)value.Clone();
			}

		}
		#endregion Accessors

		#region Other

		/// <summary>
		/// Adds up all SpotCounts entries; a null fov gives 0, and a freshly constructed one gives
		/// 0 + 0 + 0 + 0 = 0. With entries 3, 5, 0, 2 the result is 10.
		/// </summary>
		public static int GetSpotCountSum(NanoFovMetrix fov)
		{
			int sum = 0;
			if (fov != null)
			{
				foreach (int cnt in fov.SpotCounts)
				{
					sum = sum + cnt;
				}
			}
			return sum;
		}
		#endregion Other

	
	}
}
