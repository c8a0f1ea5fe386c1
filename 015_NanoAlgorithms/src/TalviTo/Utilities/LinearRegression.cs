using System;
using System.Collections.Generic;

namespace TalviTo.Utilities
{
	/// <summary>One (x, y) point of a regression; Residual is y less the fitted line, set by Evaluate.</summary>
	public class RegressionCoordinate
	{
		public double X;
		public double Y;
		public double Residual;

		public RegressionCoordinate(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>Slope, intercept and correlation coefficient of a least-squares line.</summary>
	public class RegressionResult
	{
		public double Slope;
		public double Intercept;
		public double Correlation;
	}

	/// <summary>
	/// Least-squares line y = Slope * x + Intercept through DataPoints. Add reuses the points
	/// from the start after ResetAddIndex, so one instance serves many fits.
	/// </summary>
	public class LinearRegression
	{
		private List<RegressionCoordinate> m_DataPoints = new List<RegressionCoordinate>();
		private RegressionResult m_Result = new RegressionResult();
		private int m_AddIndex;

		public List<RegressionCoordinate> DataPoints
		{
			get { return m_DataPoints; }
			set { m_DataPoints = value; }
		}

		public RegressionResult Result
		{
			get { return m_Result; }
		}

		public void ResetAddIndex()
		{
			m_AddIndex = 0;
		}

		/// <summary>
		/// Points are overwritten in place from the add index, and later points are kept. After
		/// fewer Adds than last time, Evaluate() still fits the old points beyond them, so pass the
		/// count.
		/// </summary>
		public void Add(double x, double y)
		{
			if (m_AddIndex < m_DataPoints.Count)
			{
				m_DataPoints[m_AddIndex].X = x;
				m_DataPoints[m_AddIndex].Y = y;
			}
			else
			{
				m_DataPoints.Add(new RegressionCoordinate(x, y));
			}
			m_AddIndex++;
		}

		public bool Evaluate()
		{
			return Evaluate(m_DataPoints.Count);
		}

		// Fits the first count points; false when fewer than two or all x are equal.
		public bool Evaluate(int count)
		{
			// A count above the stored points is capped to what exists.
			count = Math.Min(count, m_DataPoints.Count);
			if (count < 2)
				return false;
			double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
			for (int i = 0; i < count; i++)
			{
				RegressionCoordinate p = m_DataPoints[i];
				sx += p.X; sy += p.Y; sxx += p.X * p.X; syy += p.Y * p.Y; sxy += p.X * p.Y;
			}
			// vx is zero only when every x is equal, which leaves the slope undefined.
			double vx = count * sxx - sx * sx;
			double vy = count * syy - sy * sy;
			if (vx == 0)
				return false;
			// Example: (0,1), (1,3), (2,5) gives sx 3, sy 9, sxx 5, sxy 13, vx 6, slope (39 - 27)
			// / 6 = 2 and intercept (9 - 6) / 3 = 1.
			m_Result.Slope = (count * sxy - sx * sy) / vx;
			m_Result.Intercept = (sy - m_Result.Slope * sx) / count;
			// When every y is equal, vy is zero and the correlation is reported as 1.0 instead of
			// dividing by zero.
			m_Result.Correlation = vy > 0 ? (count * sxy - sx * sy) / Math.Sqrt(vx * vy) : 1.0;
			// Only the fitted points get new residuals; points past count keep their earlier
			// values.
			for (int i = 0; i < count; i++)
			{
				RegressionCoordinate p = m_DataPoints[i];
				p.Residual = p.Y - (m_Result.Slope * p.X + m_Result.Intercept);
			}
			return true;
		}
	}
}
