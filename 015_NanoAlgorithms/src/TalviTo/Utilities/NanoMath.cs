using System.Collections;

namespace TalviTo.Utilities
{
	public static class NanoMath
	{
		// Index of the largest float in the list or array (the first one on ties); -1 when empty.
		public static int IndexOfMaxFloat(IList values)
		{
			int best = -1;
			for (int i = 0; i < values.Count; i++)
			{
				// Each entry must be a boxed float; unboxing a boxed double or int as float throws
				// InvalidCastException.
				if (best < 0 || (float)values[i] > (float)values[best])
					best = i;
			}
			return best;
		}

		// Z of the focus peak: the scores are smoothed by a running median (medianWindow points), then a running
		// mean (averageWindow points), and the z of the largest smoothed score is returned (the first one on ties).
		public static double FindPeak_MFDP(double[] z, double[] scores, int medianWindow, int averageWindow)
		{
			// z and scores must line up index for index. With no scores, z[0] is returned.
			double[] smooth = Running(Running(scores, medianWindow, true), averageWindow, false);
			int best = 0;
			for (int i = 1; i < smooth.Length; i++)
			{
				if (smooth[i] > smooth[best])
					best = i;
			}
			return z[best];
		}

		static double[] Running(double[] values, int window, bool median)
		{
			// The window is centred, so an even width widens by one: 4 gives half 2 and spans 5
			// points. Widths below 1 count as 1.
			int half = System.Math.Max(window, 1) / 2;
			double[] result = new double[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				// Near the ends the window is clipped to the array, so fewer points are used
				// there.
				int from = System.Math.Max(0, i - half), to = System.Math.Min(values.Length - 1, i + half);
				double[] part = new double[to - from + 1];
				System.Array.Copy(values, from, part, 0, part.Length);
				System.Array.Sort(part);
				// For an even count, as at clipped ends, the upper of the two middle values is
				// taken.
				result[i] = median ? part[part.Length / 2] : System.Linq.Enumerable.Average(part);
			}
			return result;
		}
	}
}
