using System;
using TalviTo.NanoCore;

namespace TalviTo.NanoScout.StringCalling
{
	internal partial class NanoChannelSegmentor
	{
		// Models the background of the (32-bit float) negated Laplacian: the values are binned
		// (bin = value + offset, clamped to the bins); the mode is the background level, and the
		// variance is taken from the side below the mode, mirrored, so spots do not widen it.
		private unsafe NipStat ModelLaplacianNoise(SafeIplImage image, int bins, int offset)
		{
			if (image == null || image.depth != 32 || bins < 1)
				return null;
			// Rounding then clamping folds out-of-range values into the end bins, e.g. with 4096
			// bins and offset 2048, -3000 lands in bin 0.
			int[] histogram = new int[bins];
			float* values = (float*)image.imageData;
			int total = image.width * image.height;
			float min = float.MaxValue, max = float.MinValue;
			for (int i = 0; i < total; i++)
			{
				float v = values[i];
				min = Math.Min(min, v);
				max = Math.Max(max, v);
				int bin = Math.Min(Math.Max((int)Math.Round(v) + offset, 0), bins - 1);
				histogram[bin]++;
			}
			// Ties keep the lowest bin, since only a strictly larger count replaces the mode.
			if (total == 0)
				return null;
			int mode = 0;
			for (int b = 1; b < bins; b++)
			{
				if (histogram[b] > histogram[mode])
					mode = b;
			}
			double sumSq = 0;
			long count = 0;
			// Only bins at or below the mode contribute to the variance.
			for (int b = 0; b <= mode; b++)
			{
				double d = b - mode;
				sumSq += histogram[b] * d * d;
				count += histogram[b];
			}
			NipStat stat = new NipStat();
			stat.Min = min;
			stat.Max = max;
			stat.Mode = mode - offset;
			stat.ModeCnt = histogram[mode];
			stat.Mean = mode - offset;
			stat.Var = count > 0 ? sumSq / count : 0.0;
			return stat;
		}
	}
}
