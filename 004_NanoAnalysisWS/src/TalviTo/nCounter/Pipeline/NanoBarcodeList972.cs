using System.Collections.Generic;


namespace TalviTo.nCounter.Pipeline
{
	internal class NanoBarcodeList972
	{
		// Every six-spot code over four colours with no colour repeated in adjacent spots,
		// listed in alphabetical order (4 * 3^5 = 972 codes).
		private const string Colors = "BGRY";
		private const int CodeLength = 6;

		public static List<string> GetCodes()
		{
			List<string> codes = new List<string>(1000);
			AppendCodes(codes, string.Empty);
			return codes;
		}

		/// <summary>
		/// Builds codes depth-first. Because Colors is in alphabetical order, the output list comes
		/// out sorted.
		/// </summary>
		private static void AppendCodes(List<string> codes, string prefix)
		{
			if (prefix.Length == CodeLength)
			{
				codes.Add(prefix);
				return;
			}

			foreach (char color in Colors)
			{
				// Skip a colour equal to the previous spot. The first spot has none, so "BG"
				// extends only to B, R or Y.
				if (prefix.Length > 0 && prefix[prefix.Length - 1] == color)
					continue;

				AppendCodes(codes, prefix + color);
			}
		}
	}
}
