using System.Collections.Generic;

namespace TalviTo.NanoScout.StringCalling
{
	internal partial class NanoChannelRegisterer
	{
		// Clears the labels of the channel's spots from its label image before they are
		// written again at their registered positions.
		private unsafe void ClearSpotLabelsFromImage(int chIdx)
		{
			NipChannel channel = m_NipFov.Channels[chIdx];
			int* labels = (int*)channel.ImageBinary.ImageDataPtr;
			int pixelCount = channel.ImageBinary.PixelCount;
			foreach (NipSpot spot in channel.Spots)
			{
				List<int> indices = spot.GetPixelIndices();
				foreach (int index in indices)
				{
					// Indices outside the label image are skipped, so a stale or shifted pixel
					// index never writes past the buffer.
					if (index >= 0 && index < pixelCount)
						labels[index] = 0;
				}
			}
		}
	}
}
