using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TalviTo.NanoCore;
using TalviTo.Utilities;

namespace TalviTo.NanoScout.StringCalling
{
	// The spot and group images SaveImages writes beside the colour overlay.
	public partial class NanoImageProcessor
	{
		// BGR colour of each channel (B, G, Y, R) in the dots images
		private static readonly double[][] s_ChannelColors =
		{
			new double[] { 255, 0, 0 }, new double[] { 0, 255, 0 }, new double[] { 0, 255, 255 }, new double[] { 0, 0, 255 }
		};

		/// <summary>
		/// channelID -1 draws the spots of every channel into one image.
		/// </summary>
		private bool SaveDotsImage(string pathfileprefix)
		{
			return SaveSpotsImage(pathfileprefix + "Dots." + m_Settings.m_ColorOverlayExtension, -1);
		}

		private bool SaveDotsImagePerChannel(string pathfileprefix)
		{
			bool bReturn = true;
			foreach (NipChannel ch in m_NipFov.Channels)
			{
				// &= keeps going after a failed save, so every channel is still attempted.
				bReturn &= SaveSpotsImage(string.Format("{0}Dots{1}.{2}", pathfileprefix, ch.ID, m_Settings.m_ColorOverlayExtension), ch.ID);
			}
			return bReturn;
		}

		// Each group's spots in one colour, cycling through the channel colours.
		private unsafe bool SaveGroupsImage(string pathfileprefix)
		{
			SafeIplImage image = SafeIplImage.CreateNew(m_NipFov.Width, m_NipFov.Height, 8, 3);
			try
			{
				int groupIndex = 0;
				foreach (object group in m_NipFov.Groups)
				{
					// Entries that are not NipRep are skipped and do not advance the colour cycle.
					NipRep rep = group as NipRep;
					if (rep == null)
						continue;
					// Colours cycle every four groups: group 4 reuses group 0's blue.
					CvScalar color = ToScalar(s_ChannelColors[groupIndex++ % s_ChannelColors.Length]);
					foreach (NipSpot spot in rep.GetSpots())
						SetIndices8u(spot.GetPixelIndices(), image, &color);
				}
				return SaveIplImage(pathfileprefix + "Groups." + m_Settings.m_ColorOverlayExtension, image);
			}
			catch (Exception e)
			{
				m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
				return false;
			}
			finally
			{
				// The native image is released on both the success and the exception path.
				image.Close();
			}
		}

		// The spots of one channel, or of all channels when channelID is -1, in their channel colours.
		private unsafe bool SaveSpotsImage(string filename, int channelID)
		{
			SafeIplImage image = SafeIplImage.CreateNew(m_NipFov.Width, m_NipFov.Height, 8, 3);
			try
			{
				foreach (NipChannel ch in m_NipFov.Channels)
				{
					if (channelID >= 0 && ch.ID != channelID)
						continue;
					// The modulo keeps channel IDs above 3 inside the four-colour table.
					CvScalar color = ToScalar(s_ChannelColors[ch.ID % s_ChannelColors.Length]);
					foreach (NipSpot spot in ch.Spots)
						SetIndices8u(spot.GetPixelIndices(), image, &color);
				}
				return SaveIplImage(filename, image);
			}
			catch (Exception e)
			{
				m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
				return false;
			}
			finally
			{
				image.Close();
			}
		}

		/// <summary>
		/// Copies bgr.Length components; any later components keep the new scalar's values.
		/// </summary>
		private static unsafe CvScalar ToScalar(double[] bgr)
		{
			CvScalar color = new CvScalar();
			for (int i = 0; i < bgr.Length; i++)
				color.val[i] = bgr[i];
			return color;
		}
	}
}
