using System;

namespace TalviTo.Utilities
{
	/// <summary>
	/// Histogram of int counts over a fixed number of bins.
	/// </summary>
	public class HistogramInt32
	{
		private int[] m_Values;

		public HistogramInt32(int numberOfBins)
		{
			m_Values = new int[numberOfBins];
		}

		/// <summary>
		/// Returns the internal array itself, so writes through it change these counts.
		/// </summary>
		public int[] Values
		{
			get { return m_Values; }
		}

		public int NumberOfBins
		{
			get { return m_Values.Length; }
		}

		public void ClearValues()
		{
			Array.Clear(m_Values, 0, m_Values.Length);
		}
	}
}
