using System;

namespace TalviTo.NanoScout.StringCalling
{
	/// <summary>
	/// Used to sort values along with their origin indexes
	/// ** We need this to make an indexed bubble sort...can't seem to find an easy way around it
	///    considering that we are sorting an array of a struct that contains the array...
	/// </summary>

	// ReSharper disable once InconsistentNaming
	internal class IndexedKeyValuePair : IComparable
	{
		public int m_Key;
		protected object m_Value;
		protected int m_OriginalIndex;

		/// <summary>
		/// The original index is stored so each value's starting position can still be found after
		/// sorting by key.
		/// </summary>
		public IndexedKeyValuePair(int key, object value, int originalIndex) {
			m_Key = key;
			m_Value = value;
			m_OriginalIndex = originalIndex;
		}

		//accessors
		public int GetKey() { return m_Key; }
		public object GetValue() { return m_Value; }
		public int GetOriginalIndex() { return m_OriginalIndex; }

		/// <summary>
		/// Only an exact IndexedKeyValuePair is accepted, so a subclass fails this type check. A
		/// null argument throws at GetType.
		/// </summary>
		public virtual int CompareTo(object obj) {
			// b/c I'm too lazy to look up specific exceptions to throw here
			// ReSharper disable once PossibleNullReferenceException
			if (obj.GetType() == typeof(IndexedKeyValuePair))
			{
				// Only the sign of this key difference is used below.
				int value = m_Key - ((IndexedKeyValuePair)obj).m_Key;
				if (value > 0)
					return 1;

				// Reaching here means the difference is zero or negative. Since ~(-1) is 0, equal
				// keys give 0 and smaller keys give -1; e.g. keys 3 and 5 give -1, and 5 and 5
				// give 0.
				int result = -1;

				if (value >= 0)
					result = ~result;

				return result;
			}

			throw new ArgumentException("Non-IndexedKeyValuePair object accessed");
		}
	}


	/// <summary>
	/// Handles storage of the values that model a distribution used in NanoImageProcessor
	/// </summary>
	internal class NipStat
	{
		// values that represent the statistical values of a dataset (set to 0)
		private double m_Min, m_Max, m_Mean, m_Median, m_Mode;
		private double m_Var;
		private int m_MinCnt, m_MaxCnt, m_ModeCnt;

		/// <summary>
		/// Each flag records whether its matching value has been set. The getter throws until then,
		/// and setting 0 still counts as set.
		/// </summary>
		private bool m_bMin, m_bMax, m_bMean, m_bMedian, m_bMode;
		private bool m_bVar;
		private bool m_bMinCnt, m_bMaxCnt, m_bModeCnt;

		public NipStat()
		{
			m_Min = m_Max = m_Mean = m_Median = m_Mode = 0;
			m_Var = 0;
			m_MinCnt = m_MaxCnt = 0;
			m_bMin = m_bMax = m_bMean = m_bMedian = m_bMode = false;
			m_bVar = false;
			m_bMinCnt = m_bMaxCnt = false;
		}

		
		// the following properties throw an exception if the primitive doesn't have a value assigned to it -
		// this is to ensure only valid data is used
		public double Min {
			get {
				if (m_bMin == true)
					return m_Min;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_Min = value; m_bMin = true; }
		}
		public double Max {
			get {
				if (m_bMax == true)
					return m_Max;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_Max = value; m_bMax = true; }
		}
		public double Mean {
			get {
				if (m_bMean == true)
					return m_Mean;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_Mean = value; m_bMean = true; }
		}
		public double Median {
			get {
				if (m_bMedian == true)
					return m_Median;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_Median = value; m_bMedian = true; }
		}
		public double Mode {
			get {
				if (m_bMode == true)
					return m_Mode;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_Mode = value; m_bMode = true; }
		}
		public double Var {
			get {
				if (m_bVar == true)
					return m_Var;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_Var = value; m_bVar = true; }
		}
		public int MinCnt {
			get {
				if (m_bMinCnt == true)
					return m_MinCnt;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_MinCnt = value; m_bMinCnt = true; }
		}
		public int MaxCnt {
			get {
				if (m_bMaxCnt == true)
					return m_MaxCnt;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_MaxCnt = value; m_bMaxCnt = true; }
		}
		public int ModeCnt {
			get {
				if (m_bModeCnt == true)
					return m_ModeCnt;
				// ReSharper disable once NotResolvedInText
				throw new NullReferenceException();
			}
			set { m_ModeCnt = value; m_bModeCnt = true; }
		}
	}


	/// <summary>
	/// A simple class to handle rectangle structures.
	/// </summary>
	internal class NipRect
	{
		private int m_Height;
		private int m_Width;
		private int m_X;
		private int m_Y;

		/// <summary>
		/// Note the argument order: height comes before width.
		/// </summary>
		public NipRect(int x, int y, int height, int width)
		{
			m_X = x;
			m_Y = y;
			m_Height = height;
			m_Width = width;
		}
		public NipRect()
		{
			m_X = 0;
			m_Y = 0;
			m_Height = 0;
			m_Width = 0;
		}

		// get only properties
		public int Height { get { return m_Height; } }
		public int Width { get { return m_Width; } }
		public int X { get { return m_X; } }
		public int Y { get { return m_Y; } }
	} 
}
