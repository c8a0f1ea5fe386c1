using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace TalviTo.NanoScout.StringCalling
{
	//-------------------------------------------------------------------------
	/// <summary>
	/// Provides a means to enumerate or select spots within a field of view.
	/// </summary>
	//-------------------------------------------------------------------------
	public class NipSpotBrowser : IDisposable
	{
		//---------------------------------------------------------------------
		/// <summary>
		/// Create a spot browser to enumerate spots within a FOV.
		/// </summary>
		/// <param name="nipFov">Parent FOV for searches</param>
		//---------------------------------------------------------------------
		public NipSpotBrowser(NipFOV nipFov)
		{
			m_NipFov = nipFov;
			m_NipChn = null;
			m_Error = null;

			// At most 64 distinct labels are gathered per ROI. Further unique labels are dropped
			// without error.
			m_LabelCapacity = 0x40;
			m_LabelQueue = new Int32[m_LabelCapacity];
			m_LabelCount = 0;

			m_FovHeight = nipFov.Height;
			m_FovWidth = nipFov.Width;

			m_RoiN = 0;
			m_RoiE = 0;
			m_RoiS = 0;
			m_RoiW = 0;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Add to the given list any spots overlapping the active ROI and
		/// assigned to the indexed color channel.  Since highly dense or
		/// stretched spots may contain multiple, missed spots, this function
		/// searches for nearby spot labels.
		/// </summary>
		/// <param name="nbs">List containing NipSpot references</param>
		/// <param name="chnInd">Index of targeted color channel</param>
		/// <returns>true if successful</returns>
		//---------------------------------------------------------------------
		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "This class was only available internally.")]
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool AppendLocalSpots(ArrayList nbs, Int32 chnInd)
		{
			Int32 h_RoiN = m_RoiN;
			Int32 h_RoiE = m_RoiE;
			Int32 h_RoiS = m_RoiS;
			Int32 h_RoiW = m_RoiW;

			Int32 h_FovWidth = m_FovWidth;

			Int32[] labelQueue = m_LabelQueue;
			Int32 labelCount = 0;
			Int32 labelCapacity = m_LabelCapacity;

			NipChannel nipChannel;
			nipChannel = m_NipFov.Channels[chnInd];
			m_NipChn = nipChannel;

			// The binary image holds Int32 labels, one per pixel, with 0 meaning background. Label
			// n refers to Spots[n - 1] of the same channel.
			Int32* labelValues = (Int32*)nipChannel.ImageBinary.ImageDataPtr;
			// The count is cleared before the validity check. A rejected call therefore leaves no
			// labels behind and appends nothing.
			m_LabelCount = 0;

			// SetROI must have succeeded first. Each SetROI call clears the flag before
			// validating.
			if (!m_RoiValid)
			{
				return false;
			}

			// The bounds are inclusive, so both the ROI edges and the FOV's last row and column
			// are scanned.
			for (Int32 y = h_RoiN; y <= h_RoiS; y++)
			{
				for (Int32 x = h_RoiW; x <= h_RoiE; x++)
				{
					Int32 newLabel = *(labelValues + (h_FovWidth * y + x));

					if (newLabel != 0)
					{
						Boolean isKnown = false;
						// A backward linear search over labels found so far. The capacity bounds
						// its cost at 64 comparisons per pixel.
						for (Int32 prevIdx = labelCount; prevIdx > 0 && !isKnown; )
						{
							prevIdx--;
							isKnown = (newLabel == labelQueue[prevIdx]);	// this label already exists
						}
						// if new label found and unique, then add to list
						if (!isKnown && labelCount < labelCapacity)
						{
							labelQueue[labelCount] = newLabel;
							labelCount++;
						}
					}
				} // ! for (Int32 x

			} // ! for (Int32 y

			m_LabelCount = labelCount;

			if (labelCount > 0)
			{
				AppendSpotsFromLabel(nbs);
			}

			return true;
		} // ! AppendLocalSpots

		//---------------------------------------------------------------------
		/// <summary>
		/// Limit the search area/size for recalled spots.
		/// </summary>
		/// <param name="x">Center x coordinate</param>
		/// <param name="y">Center y coordinate</param>
		/// <param name="radiusNS">Effective, half vertical height</param>
		/// <param name="radiusEW">Effective, half horizontal width</param>
		/// <returns>true for valid centered ROI, clipped to FOV</returns>
		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		public bool SetROI(Single x, Single y, Int32 radiusNS, Int32 radiusEW)
		{
			m_RoiValid = false;

			// this is an invalid (and indeterminate) ROI test
			if (Single.IsNaN(x) || Single.IsNaN(y))
			{
				return false;
			}

			Int32 h_FovWidth = m_FovWidth;
			// Coordinates up to twice the FOV size are accepted and clipped. For example, width
			// 100, x 150 and radius 3 give W 147 and E 99. That ROI is still valid but covers no
			// columns.
			if (x > (h_FovWidth << 1))
			{
				return false;
			}

			Int32 h_FovHeight = m_FovHeight;
			if (y > (h_FovHeight << 1))
			{
				return false;
			}

			// The cast truncates toward zero. For example, x 1.7 with radiusEW 3 gives W -2,
			// clamped to 0, and E 4.
			Int32 m_x = (Int32)x;
			Int32 m_x0 = m_x - radiusEW;
			m_RoiW = m_x0;
			if (m_x0 < 0)
			{
				m_RoiW = 0;
			}

			Int32 m_x1 = radiusEW + m_x;
			m_RoiE = m_x1;
			Int32 m_lerMaxWidth = h_FovWidth - 1;
			if (m_x1 > m_lerMaxWidth)
			{
				m_RoiE = m_lerMaxWidth;
			}

			Int32 m_y = (Int32)y;
			Int32 m_y0 = m_y - radiusNS;
			m_RoiN = m_y0;
			if (m_y0 < 0)
			{
				m_RoiN = 0;
			}

			Int32 m_y1 = radiusNS + m_y;
			m_RoiS = m_y1;
			Int32 m_lerMaxHeight = h_FovHeight - 1;
			if (m_y1 > m_lerMaxHeight)
			{
				m_RoiS = m_lerMaxHeight;
			}

			m_RoiValid = true;
			return true;
		}	// ! SetROI(x,y)

		//---------------------------------------------------------------------
		/// <summary>
		/// Limit the search area/size for recalled spots.
		/// </summary>
		/// <param name="baseSpot">Spot
		/// whose centroid is the center of the ROI</param>
		/// <param name="radiusNS">Effective, half vertical height</param>
		/// <param name="radiusEW">Effective, half horizontal width</param>
		/// <returns>true for valid centered ROI, clipped to FOV</returns>
		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		public bool SetROI(NipSpot baseSpot, Int32 radiusNS, Int32 radiusEW)
		{
			Single baseX = baseSpot.GetCentroidX();
			Single baseY = baseSpot.GetCentroidY();
			return SetROI(baseX, baseY, radiusNS, radiusEW);
		} // ! SetROI(spot)

		//---------------------------------------------------------------------
		/// <summary>
		/// Subroutine that appends unique spot references to the spot list.
		/// </summary>
		/// <param name="nbs">List of neighbors (maybe missed spots) to append to</param>
		//---------------------------------------------------------------------
		private void AppendSpotsFromLabel(ArrayList nbs)
		{
			Int32 labelCount = m_LabelCount;
			NipChannel nipChannel = m_NipChn;
			Int32[] labelQueue = m_LabelQueue;
			ArrayList chnSpots = nipChannel.Spots;

			for (Int32 i = 0; i < labelCount; i++)
			{
				// Labels are 1-based, so subtracting 1 gives the index into the channel's spot
				// list.
				Int32 j = labelQueue[i] - 1;
				// Spots are appended as found. The caller's list may already hold the same spot
				// from an earlier call.
				nbs.Add(chnSpots[j]);
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Standard resource release interface.
		/// </summary>
		/// <param name="disposing">Releasing managed resources?</param>
		//---------------------------------------------------------------------
		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "This class was only available internally.")]
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				Cleanup();
			}
		}

		private void Cleanup()
		{
			m_NipFov = null;
			m_NipChn = null;
			m_LabelQueue = null;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Standard resource release interface.
		/// </summary>
		//---------------------------------------------------------------------
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private NipFOV		m_NipFov;
		private	NipChannel	m_NipChn;
		private Int32[]		m_LabelQueue;
		private Int32		m_LabelCount;
		private Int32		m_LabelCapacity;
		private string		m_Error;

		private Int32		m_FovHeight;
		private Int32		m_FovWidth;
		private Int32		m_RoiN;
		private Int32		m_RoiE;
		private Int32		m_RoiS;
		private Int32		m_RoiW;
		private Boolean		m_RoiValid;
	} // ! NipSpotBrowser
} // ! TalviTo.NanoScout.StringCalling
