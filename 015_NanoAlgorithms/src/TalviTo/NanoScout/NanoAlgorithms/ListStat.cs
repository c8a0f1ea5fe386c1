using System.Collections.Generic;

namespace TalviTo.NanoScout.NanoAlgorithms
{
	/// <summary>Statistic that keeps its values, so that the median can be read.</summary>
	public class ListStat
	{
		private List<double> m_Values = new List<double>();
		private double m_Sum;

		public void Include(double value)
		{
			m_Values.Add(value);
			m_Sum += value;
		}

		public double ToCnt()
		{
			return m_Values.Count;
		}

		public double ToSum()
		{
			return m_Sum;
		}

		/// <summary>
		/// Empty gives 0. An even count averages the middle two: {1,3,5,7} gives 4. A sorted copy
		/// keeps the insertion order of m_Values.
		/// </summary>
		public double ToMedian()
		{
			if (m_Values.Count == 0)
				return 0.0;
			List<double> sorted = new List<double>(m_Values);
			sorted.Sort();
			int mid = sorted.Count / 2;
			return (sorted.Count % 2 == 1) ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2.0;
		}
	}
}
