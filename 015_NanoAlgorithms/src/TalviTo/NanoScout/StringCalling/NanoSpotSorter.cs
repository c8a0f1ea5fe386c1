/*
 * Orders spots by centroid position along one of four directions. The requested angle is first
 * snapped to the nearest multiple of 90 degrees.
 */
using System;
using System.Collections;

namespace TalviTo.NanoScout.StringCalling
{
	internal class NanoSpotSorter : IComparer
	{
		public NanoSpotSorter(int expectedOrientation)
		{
			m_ExpectedOrientation = Normalize(expectedOrientation);
		}
		public virtual int Compare(object a, object b)
		{
			float delta;
			switch (m_ExpectedOrientation)
			{
			// 0 sorts by ascending X, 90 by descending Y, 180 by descending X and 270 by ascending
			// Y.
			case 0:
				delta = ((NipSpot)a).GetCentroidX() - ((NipSpot)b).GetCentroidX();
				break;
			case 90:
				delta = ((NipSpot)b).GetCentroidY() - ((NipSpot)a).GetCentroidY();
				break;
			case 180:
				delta = ((NipSpot)b).GetCentroidX() - ((NipSpot)a).GetCentroidX();
				break;
			case 270:
				delta = ((NipSpot)a).GetCentroidY() - ((NipSpot)b).GetCentroidY();
				break;
			default:
				throw new Exception("Improper Orientation");
			}
			if (delta > 0f)
			{
				return 1;
			}
			if (delta < 0f)
			{
				return -1;
			}
			return 0;
		}

		public static int Normalize(int orientation)
		{
			// Maps any int, including negatives, into 0..359, then compares it with 0, 90, 180 and
			// 270 by circular distance, and ties keep the smaller angle. Example: 100 gives
			// distances 100, 10, 80 and 170, so the result is 90; 45 ties at 0 and 90 and gives 0.
			orientation = ((orientation % 360) + 360) % 360;
			int result = 0;
			int bestDistance = int.MaxValue;
			int angle = 0;
			while (angle < 360)
			{
			    int distance            = Math.Min(Math.Abs(orientation), 360 - Math.Abs(orientation));
			    if (distance < bestDistance)
				{
					bestDistance     = distance;
					result  = angle;
				}
				angle += 90;
			    orientation             -= 90;
			}
			return result;
		}

		private int m_ExpectedOrientation;
	}
}
