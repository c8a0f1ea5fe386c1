namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using System;
	using System.Collections;

	// ===========================================================
	/// <summary>
	/// Formulas.cs translates data into a universal presentation
	/// Translation, Math formulas, and Sorting is performed here        
	/// </summary>
	public class Formulas
	{
		// ---------------------------------------
		/// <summary>
		/// Calculated the standard deviation
		/// </summary>
		/// <param name="num">Array of numbers</param>
		/// <returns>Returns the standard deviation</returns>
		// -------------------------------
		public static double StandardDeviation(ArrayList num)
		{
			// Sample standard deviation: squared deviations from the mean are divided by count -
			// 1. Example: 1, 2, 3 gives mean 2, squared sum 2, 2 / 2 = 1, result 1.
			double total = 0.0;
			double temp = 0.0;
			double avg = Average(num);

			for (int i = 0; i < num.Count; i++)
			{
				temp = Convert.ToDouble(num[i]) - avg;
				total += (temp * temp);
			}

			// With one element the divisor is zero and 0 / 0 yields NaN rather than an exception.
			return Math.Sqrt(total / (num.Count - 1));
		}

		// ---------------------------------------
		/// <summary>
		/// Calculated the standard deviation
		/// </summary>
		/// <param name="num">Sorted list of numbers </param>
		/// <returns>Returns the standard deviation</returns>
		// -------------------------------
		public static double StandardDeviation(SortedList num)
		{
			double total = 0.0;
			double temp = 0.0;
			// Values are read by index, so keys only fix the order and never enter the sum.
			double avg = Average(num);

			for (int i = 0; i < num.Count; i++)
			{
				temp = Convert.ToDouble(num.GetByIndex(i)) - avg;
				total += (temp * temp);
			}

			return Math.Sqrt(total / (num.Count - 1));
		}

		// ---------------------------------------
		/// <summary>
		/// Calculated the standard deviation
		/// </summary>
		/// <param name="num">Array of numbers</param>
		/// <returns>Returns the standard deviation</returns>
		// -------------------------------
		public static double StandardDeviation(double[] num)
		{
			// Single-pass form: sqrt((n*sumsq - sum^2) / (n*(n-1))). Example: 1, 2, 3 gives 3*14 -
			// 36 = 6, then 6 / 6 = 1. One or zero elements give NaN.
			double sum = 0.0;
			double sumsq = 0.0;
			double value = 0.0;

			for (int i = 0; i < num.Length; i++)
			{
				value = num[i];

				sum += value;
				sumsq += value * value;
			}

			double diff = num.Length * sumsq - (sum * sum);
			double len = (double)num.Length;

			return Math.Sqrt(diff / (len * (len - 1)));
		} // StdDev()

		// ---------------------------------------
		/// <summary>
		/// Calculated the standard deviation
		/// </summary>
		/// <param name="num">2D psuedo array of numbers </param>
		/// <param name="col">Column number to get values from /// </param>
		/// <returns>Returns the standard deviation</returns>
		// -------------------------------
		public static double StandardDeviation(double[,] num, int col)
		{
			double sum = 0.0;
			double sumsq = 0.0;
			double value = 0.0;

			// Rows run along the first dimension. col must be a valid second index or the read
			// throws.
			int len = num.GetLength(0);
			for (int i = 0; i < len; i++)
			{
				value = num[i, col];

				sum += value;
				sumsq += value * value;
			}

			double diff = len * sumsq - (sum * sum);
			double dlen = Convert.ToDouble(len);

			return Math.Sqrt(diff / (dlen * (dlen - 1)));
		} // StdDev()

		// ---------------------------------------
		/// <summary>
		/// Calculate the average 
		/// </summary>
		/// <param name="num">Array of numbers </param>
		/// <returns> Returns the average of all the numbers </returns>
		// -------------------------------
		public static double Average(double[] num)
		{
			double total = 0;
			for (int count = 0; count < num.Length; count++)
			{
				total = total + num[count];
			}
			// An empty array gives 0 / 0, which is NaN.
			return total / (Convert.ToDouble(num.Length));
		}

		// ---------------------------------------
		/// <summary>
		/// Calculate the average
		/// </summary>
		/// <param name="num"> Array of numbers </param>
		/// <returns> Returns the average of all the numbers </returns>
		// -------------------------------
		public static float Average(float[] num)
		{
			// The sum is kept in float, so large inputs lose precision that the double overloads
			// keep.
			float total = 0;
			for (int count = 0; count < num.Length; count++)
			{
				total = total + num[count];
			}
			return total / (Convert.ToSingle(num.Length));
		}

		// ---------------------------------------
		/// <summary>
		/// Calculate the average
		/// </summary>
		/// <param name="num">  Array of numbers </param>
		/// <returns> Returns the average of all the numbers </returns>
		// -------------------------------
		public static double Average(int[] num)
		{
			// The sum is kept in double, so adding many ints cannot overflow int.
			double total = 0;
			for (int count = 0; count < num.Length; count++)
			{
				total = total + num[count];
			}
			return total / (Convert.ToDouble(num.Length));
		}

		// ---------------------------------------
		/// <summary>
		/// Calculate the average
		/// </summary>
		/// <param name="num">Array list of numbers</param>
		/// <returns> Returns the average of all the numbers </returns>
		// -------------------------------
		public static double Average(ArrayList num)
		{
			double total = 0;
			for (int count = 0; count < num.Count; count++)
			{
				total = total + Convert.ToDouble(num[count]);
			}
			return total / (Convert.ToDouble(num.Count));
		}

		// ---------------------------------------
		/// <summary>
		/// Calculate the average
		/// </summary>
		/// <param name="num">Sorted list of numbers </param>
		/// <returns> Returns the average of all the numbers </returns>
		// -------------------------------
		public static double Average(SortedList num)
		{
			double total = 0;

			for (int count = 0; count < num.Count; count++)
			{
				total = total + Convert.ToDouble(num.GetByIndex(count));
			}
			return total / (Convert.ToDouble(num.Count));
		} // Average()
	} // class
} // namespace
