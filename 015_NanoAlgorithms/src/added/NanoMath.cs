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
				if (best < 0 || (float)values[i] > (float)values[best])
					best = i;
			}
			return best;
		}
	}
}
