using System;

namespace TalviTo.Utilities
{
	/// <summary>
	/// Incremental statistic: values are included one at a time; count, mean and
	/// (sample) standard deviation are read back at any time.
	/// </summary>
	public class IncStat
	{
		private long m_Count;
		private double m_Sum;
		private double m_SumSq;

		public void Include(double value)
		{
			m_Count++;
			m_Sum += value;
			// Sums of values and of squares are kept, so each read costs the same however many
			// values were included.
			m_SumSq += value * value;
		}

		public long ToCnt()
		{
			return m_Count;
		}

		public double ToAvg()
		{
			return m_Count > 0 ? m_Sum / m_Count : 0.0;
		}

		public double ToStd()
		{
			if (m_Count < 2)
				return 0.0;
			// Sample variance from the running sums. Example: 1, 2, 3 gives (14 - 36 / 3) / 2 = 1,
			// so a deviation of 1.
			double var = (m_SumSq - m_Sum * m_Sum / m_Count) / (m_Count - 1);
			// Rounding can make the difference slightly negative for equal values, so anything not
			// above zero reads as 0.
			return var > 0.0 ? Math.Sqrt(var) : 0.0;
		}
	}
}
