using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalviTo.Utilities;
using TalviTo.NanoCore;


namespace TalviTo.NanoScout.StringCalling
{
	/// <summary>
	/// Pixel value tagged with two indices; sorts ascending by value.
	/// </summary>
	internal class DualIndexedPixelValue : IComparable
	{
		public int m_IndexA;
		public int m_IndexB;
		public float m_Value;

		public DualIndexedPixelValue(int indexA, int indexB, float value)
		{
			m_IndexA = indexA;
			m_IndexB = indexB;
			m_Value = value;
		}

		public virtual int CompareTo(object obj)
		{
			if (obj.GetType() == typeof(DualIndexedPixelValue))
			{
				// The sign of the float difference decides the order. When the difference is NaN,
				// neither test holds and the values compare equal.
				float diff = (float) this.m_Value- ((DualIndexedPixelValue) obj).m_Value;

				if (diff > 0) 
				{
					return 1;
				} 
				else 
				{
					if (diff < 0) 
					{
						return -1;
					} 
				}
				return 0;

			}
			throw new ArgumentException("Object is not a DualIndexedPixelValue");
		}
	} // end internal class DualIndexedPixelValue 


	/// <summary> 
	/// This is intended to be a managed dot finder.
	/// By managed we mean that the background correction and 
	/// threshold are now computed on per-channel basis.
	/// The basic idea is to 1) use a union/find technique to compile pixel lists
	/// 2) use the pixel lists to compute the dot statistics
	/// We use a window of background standard deviation in this case.
	/// </summary>
	internal class NanoSpotFinder : IDisposable
	{
		#region Member_Variables

		private NanoImageProcessor m_Nip;
		private NanoImage m_ImageGrayScale;
		private int m_ChannelRows;
		private int m_ChannelCols;

		private float m_NoiseIntensityAvg;
		private float m_NoiseIntensityStd;
		private bool m_FilterByArea;

		private NanoHood m_NanoHood;
		private List<int> m_SmallAreaPxList;

		private string m_Error;

		#endregion

		#region Member_Functions

		/// <summary> 
		/// Constructor
		/// </summary>
		public NanoSpotFinder(NanoImageProcessor nip)
		{
			m_Nip = nip;

			m_ImageGrayScale = null;

			m_ChannelRows = 0;
			m_ChannelCols = 0;

			m_NanoHood = null;
			m_SmallAreaPxList = new List<int>(16);

			m_Error = "";

			m_FilterByArea = true;

			// The return value is ignored here; it only reports whether the processor is non-null.
			ApplyAlgorithmOptions();

		} // constructor

		//---------------------------------------------------------------------
		private void ReleaseResources()
		{
			// Drops references and disposes the neighborhood.
			m_Nip = null;
			m_ImageGrayScale = null;

			{
				IDisposable disposable;
				disposable = m_NanoHood;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			{
				IDisposable disposable;
				disposable = m_SmallAreaPxList as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		//---------------------------------------------------------------------
		public string GetError()
		{
			return m_Error;
		}

		public void SetError(string value)
		{
			m_Error = value;
		}

		/// <summary>
		/// This is the entry point to the detection code: two main parts
		/// 1) run the union find, identify the spots
		/// 2) calc the spot statistics using the segmented channel pixel arrays
		/// 3) finally, classify the detected spots as appropriate
		/// both steps use the "threshold image" to select both 
		/// a) saturation pixels
		/// b) standard non-saturating dots - 
		/// approximately defining dot and non-dot
		/// </summary>
		public bool ListSpots(NipChannel channel)
		{
			// Must run first: it sets the row and column counts that pixelCount and every later
			// step use.
			this.Apply(channel.ImageOriginal);
			NanoImage labelImageRef = channel.ImageBinary;
			int pixelCount = m_ChannelCols * m_ChannelRows;

			/// 1) first, get a pixel count for each spot area
			/// and create spot ref for each one,
			/// while building a scratch array to contain them
			/// size our spotCountMax to the number of pixels plus one
			/// since the min area window could conceivably be zero
			int spotCountMax = 1 + channel.m_LabelCount1;
			// Bin 0 counts unlabeled pixels; bin k counts pixels with label k.
			int[] areaHistData = new int[spotCountMax];
			unsafe
			{
				fixed (int* areaHist = areaHistData)
				{
					// pre-loop to see if the image labels are valid
					if (!this.FillSpotAreaHist(areaHist, spotCountMax, (int*) labelImageRef.ImageDataPtr, pixelCount))
						return false;

					// prune excess max spots
					int spotCount = 0;
					// Finds the highest label that has pixels, so labels 1 through spotCount all
					// fit. With only background pixels, spotCount is 0 and no spots are made.
					for (int i = spotCountMax; i-- > 0;)
					{
						if (*(areaHist + i) > 0)
						{
							spotCount = i;
							break;
						} 
					}

					// For clean, staged coding...prep a spot list for output
					// ===============================
					ArrayList channelSpots = channel.Spots;
					// Spots from a previous run are discarded.
					if (channelSpots.Count > 0)
						channelSpots.Clear();
					if (channelSpots.Capacity < spotCount + 1)
						channelSpots.Capacity = spotCount + 1;
					// ===============================

					// new lists for pixel indices belonging to legit spots
					List<int>[] pixelIndexLists = new List<int>[spotCount];

					// Skip bin 0, the background.
					int* areaHistScan = areaHist + 1;

					// for all spots
					for (int iSpot = 0; iSpot < spotCount; iSpot++)
					{
						// spot count at this spot label
						int at = *areaHistScan++;

						// prep spot, assigning known values
						NipSpot s = new NipSpot();
						s.SetArea((uint)at);
						s.m_ChannelIndex = channel.ID;
						// Spot i holds label i + 1. CalcWindowNoise relies on this when it looks a
						// label up as channel[label - 1]. A label with no pixels still gets a
						// spot, of area 0.
						s.SetID(1 + iSpot);

						// list spots
						channelSpots.Add(s);

						// prep a spot pixelIndexList, which we'll calculate in this function
						List<int> spotPixelIndices = s.GetPixelIndices();
						// This is the spot's own list, so FillPixelLists fills the spots directly.
						spotPixelIndices.Capacity = at;
						pixelIndexLists[iSpot] = spotPixelIndices;

					} // end for all spots

					// fill a temporary pixel lists here
					this.FillPixelLists(pixelIndexLists, (int*) labelImageRef.ImageDataPtr, pixelCount);
				}
			}

			/// 2 calculate the spot statistics
			{
				int spotCount = channel.Spots.Count;

				// iterate through the pixelIndexLists and calculate the dot stats
				// for all spots...

				for (int spotIndex = 0; spotIndex < spotCount; spotIndex++)
				{
					NipSpot spot = (NipSpot) channel.Spots[spotIndex];

					/// find spot intensity and centroid
					CalcDotIntensity(spot);
					// Intensity must come first, because the centroid reads Intensity and
					// IntensityBS.
					CalcDotCentroid(spot);
				}

			} // end calc and assign dot stats

			/// 3) detect saturation
			bool flagSaturation = false;
			// Channel saturation is flagged when saturated pixels outnumber the count at the
			// background mode.
			if (channel.m_SaturationCount > channel.m_BackgroundModeCount)
				flagSaturation = true;

			/// 4) classify each spot
			int maxArea = 6 * 6;
			{
				// Thresholds are per channel, indexed by channel ID; the intensity setting is
				// truncated to int.
				int minIntensity = (int) Convert.ToDouble(m_Nip.m_Settings.m_SpotIntensityMin[channel.ID]);
				int minArea = m_Nip.m_Settings.m_SpotAreaMin[channel.ID];
				int spotsCount = channel.Spots.Count;

				// for all spots...

				for (int iS = 0; iS < spotsCount; iS++)
				{
					NipSpot s = (NipSpot)channel.Spots[iS];

					s.m_ClassID = (int) SpotResult.Classification.OK;

					// 4095 is the saturated pixel value throughout this file. Each saturated
					// spot's own 4095 pixels are subtracted from the channel count, so the channel
					// test below sees a reduced count.
					if ((int)s.GetIntensity() >= 4095)
					{
						s.m_ClassID = (int)SpotResult.Classification.WarnSaturationExclusion;

						if (flagSaturation)
						{
							// smooth somewhat taking into account that
							// there may be a saturation count error in this channel
							int spotSaturationCount = channel.m_SaturationCount;

							List<int>.Enumerator pxIterator = s.GetPixelIndices().GetEnumerator();
							if (pxIterator.MoveNext())
							{
								unsafe
								{
									ushort* pxValue = (ushort*)m_ImageGrayScale.ImageDataPtr;

									do
									{
										if ((int)*(pxValue + pxIterator.Current) == 4095)
											spotSaturationCount -= 1;
									} while (pxIterator.MoveNext());

								} // unsafe
							}
							channel.m_SaturationCount = spotSaturationCount;
						}
					}

					// too dim
					if ((int)s.GetIntensityBS() < minIntensity)
					{
						s.m_ClassID = (int)SpotResult.Classification.WarnSpotIntensityExclusion;
					}
					else
					{
						// too small
						if (s.GetArea() < (uint)minArea)
						{
							s.m_ClassID = (int)SpotResult.Classification.ErrorSpotAreaIgnored;
						}

						// too big
						if (s.GetArea() > maxArea)
						{
							s.m_ClassID = (int)SpotResult.Classification.WarnSpotAreaExclusion;
						}
					}
				}

			} // end classify spots

			/// 5) detect background uncertainty issue
			int channelPixelCount = channel.Height * channel.Width;
			// The channel is warned when background covers less than half its pixels. Otherwise,
			// saturation is reported when flagged and more than 1/16 of the pixels stay saturated,
			// e.g. over 16384 in a 512 x 512 channel.
			if (channel.m_BackgroundArea < channelPixelCount / 2)
				channel.ClassID = (int)SpotResult.Classification.WarnDetection;
			else if (flagSaturation && channel.m_SaturationCount > (channelPixelCount / 16))
				channel.ClassID = (int)SpotResult.Classification.WarnChannelSaturation;

			/// 6) calculate windowed noise
			int windowHalfWidth = 16;
			// Noise uses 16 x 16 tiles; image dimensions that are not multiples of 16 make this
			// return false.
			return (CalcWindowNoise(channel, windowHalfWidth));
		}

		/// <summary>   
		/// Recalculates the dot centroid for a provided spot 
		/// </summary>
		public bool RecalculateXYI(NanoImage imageOrig, ArrayList fidSpots, int yChnIndex)
		{
			// Each entry must be a NipFid. Only intensity and centroid are recomputed, not the
			// class, and the result is always true.
			Apply(imageOrig);

			for (int iSpot = 0; iSpot < fidSpots.Count; iSpot++)
			{ 
				// Pull the spot without regard to it is set to ignore or not   
				NipSpot s = ((NipFid)fidSpots[iSpot]).m_Spots[yChnIndex];
  
				// Find the spot intensity and centroid
				CalcDotIntensity(s);
				CalcDotCentroid(s);

			}
	
			return true;
		}

		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		// 
		// Note that all of these member function are "file local"
		// They have some common requirements: a spot object
		// and a somewhat complex nanoHood implementation.
		//
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------

		/// <summary>   
		/// Initializes all algorithm parameters and stats to be sure it contains
		/// the most recently updated settings in case they are changed midstream. This should
		/// be called each time the algorithm is invoked.		
		/// </summary>
		private bool ApplyAlgorithmOptions()
		{
			m_FilterByArea = true;

			if (m_Nip != null)
				return true;

			return false;
		}

		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------

		private void Apply(NanoImage imageOrig)
		{
			m_ImageGrayScale = imageOrig;
			m_ChannelRows = imageOrig.Height;
			m_ChannelCols = imageOrig.Width;

			// A new neighborhood sized to the current image is built on every call.
			m_NanoHood = new NanoHood(m_ChannelRows, m_ChannelCols);
		}

		/// <summary>   
		/// Calculate the centroid of a provided spot. Use all the pixel indices, but
		/// threshold the background if we measured it.
		/// </summary>
		private unsafe void CalcDotCentroid(NipSpot spot)
		{
			// prep stuff
			List<int> BGIndices = spot.GetPixelIndices();
			float totalIntensity = 0, Y = 0, X = 0;

			// we'll need a handle to the raw data
			ushort* imageDataPtr = (ushort*)m_ImageGrayScale.ImageDataPtr;
			// Equals the spot's minimum pixel value as set by CalcDotIntensity.
			float backgroundIntensityMin = spot.GetIntensity() - spot.GetIntensityBS();

			/// find a legal BG intensity threshold

			if (BGIndices.Count < 5)
			{
				// if the true area is small, just run the window around the spot
				// find the spot
				int peakRawIndex = 0;
				ushort peakRawIntensity = 0;
				int indexRaw = BGIndices.Count;
				while (indexRaw-- > 0)
				{
					int ptrIndex = BGIndices[indexRaw];
					ushort rawValue = *(imageDataPtr + ptrIndex);
					if (rawValue > peakRawIntensity)
					{
						peakRawIntensity = rawValue;
						peakRawIndex = ptrIndex;
					}
				}

				// use the peak pixel and its legal neighbors
				BGIndices = m_SmallAreaPxList;
				BGIndices.Clear();
				BGIndices.Add(peakRawIndex);

				int[] neighbors = m_NanoHood.GetNeighbors(peakRawIndex);
				int iNeighbor = 4;
				while (iNeighbor-- > 0)
				{
					int neighborIndex = neighbors[iNeighbor];
					// Entries of -1 are skipped; only the first four entries are read.
					if (neighborIndex > -1)
						BGIndices.Add(neighborIndex);
				}

				// background around the peak pixels
				// note that we're using backgroundIntensityMin as a search variable here
				int idx = BGIndices.Count;
				while (idx-- > 0)
				{
					float peakBG = *(imageDataPtr + BGIndices[idx]);
					// The floor drops to the lowest value in the cross, so every weight below is
					// non-negative.
					if (peakBG < backgroundIntensityMin)
						backgroundIntensityMin = peakBG;
				}
			} // if (BGIndices.Count < 5)

			// total the background adjusted intensity
			int iSum = BGIndices.Count;
			while (iSum-- > 0)
			{
				totalIntensity = (float)((double)*(imageDataPtr + BGIndices[iSum]) - backgroundIntensityMin + totalIntensity);
			}

			// A zero total, with all pixels at the floor, falls through to the plain geometric
			// center.
			if (totalIntensity > float.Epsilon)
			{
				// intensity weighted centroid
				int iWeighted = BGIndices.Count;
				while (iWeighted-- > 0)
				{
					int ptrIndex = BGIndices[iWeighted];
					// Indices are row-major: index 1030 in a 512-wide image is row 2, column 6.
					int row = ptrIndex / m_ChannelCols;
					float adj = *(imageDataPtr + ptrIndex) - backgroundIntensityMin;
					double weight = (double)adj / totalIntensity;
					Y = (float)(row * weight + Y);
					X = (float)((ptrIndex - m_ChannelCols * row) * weight + X);
				}

				spot.SetCentroidX(X);
				spot.SetCentroidY(Y);

				// Refinement runs only on the weighted path, never on the geometric fallback.
				if (m_Nip.m_Settings.m_RefineCentroidsDuringDetection)
					RefineDotCentroid(spot);
				return;
			}

			// no usable intensity: use the geometric center of the pixels
			float pixelTotal = BGIndices.Count;
			int iGeometric = BGIndices.Count;
			while (iGeometric-- > 0)
			{
				int ptrIndex = BGIndices[iGeometric];
				int row = ptrIndex / m_ChannelCols;
				Y = (float)((float)row / (double)pixelTotal + Y);
				X = (float)((float)(ptrIndex - m_ChannelCols * row) / (double)pixelTotal + X);
			}

			spot.SetCentroidX(X);
			spot.SetCentroidY(Y);
		}


		/// <summary> 
		/// Calculates the intensity of a provided spot. Use the max value in 
		/// the pixel list. To calculate an intensity min use the minimum of
		/// the pixel list and a window around the peak.
		/// </summary>
		private unsafe void CalcDotIntensity(NipSpot spot)
		{
			// prep stuff
			List<int> indexList = spot.GetPixelIndices();
			// Starts at the ushort maximum so the first pixel sets the minimum.
			ushort intensityMin = 65535;
			ushort intensityMax = 0;

			// we'll need a handle to the raw data
			unsafe
			{
				ushort* imageDataPtr = (ushort*)m_ImageGrayScale.ImageDataPtr;

				int peakIndex = 0;
				int indexRaw = indexList.Count;
				while (indexRaw-- > 0)
				{
					// The peak is the first pixel met at the maximum while scanning the list from
					// its end.
					ushort rawIntensity = *(imageDataPtr + (int)indexList[indexRaw]);
					intensityMin = System.Math.Min(intensityMin, rawIntensity);
					if (rawIntensity > intensityMax)
					{
						intensityMax = rawIntensity;
						peakIndex = indexList[indexRaw];
					}
				}

                // Half width is 1 plus twice the expected sigma, truncated: sigma 1.2 gives 1 -
                // (int)(-2.4) = 3, a 7 x 7 window.
                int kernelHalfWidth = 1 - (int)(m_Nip.m_Settings.m_SpotSigmaExpected[spot.m_ChannelIndex] * -2);

				// get dot peak pixel and get extramural values 
				// from a window around the peak
				// this is the background correction

				int channelLastCol = m_ChannelCols - 1;
				int channelLastRow = m_ChannelRows - 1;

				int pRowPeak = peakIndex / (m_ChannelCols);
				int pColPeak = peakIndex % (m_ChannelCols);

				// The window is clamped to the image edges.
				int pRowStart = System.Math.Max(pRowPeak - kernelHalfWidth, 0);
				int pColStart = System.Math.Max(pColPeak - kernelHalfWidth, 0);

				int pRowEnd = pRowPeak + kernelHalfWidth >= channelLastRow ? channelLastRow : pRowPeak + kernelHalfWidth;
				int pColEnd = pColPeak + kernelHalfWidth >= channelLastCol ? channelLastCol : pColPeak + kernelHalfWidth;

				// at this point we can find our ROI around the pixel and calculate away on the pixels in that window

				ushort* pImageDataPtr = imageDataPtr + (pRowStart * m_ChannelCols + pColStart);

				int rLen = (pRowEnd - pRowStart) + 1;
				// Row step in bytes, two per ushort pixel, hence the byte-pointer advance below.
				int rowInc = m_ChannelCols * 2;

				while (rLen-- > 0)
				{
					ushort* pPtr = pImageDataPtr;
					int cLen = (pColEnd - pColStart) + 1;
					while (cLen-- > 0)
					{
						ushort rawIntensity = *pPtr;
						intensityMin = System.Math.Min(intensityMin, rawIntensity);
						pPtr = (pPtr + 1);
					}
					pImageDataPtr = (ushort*)((byte*)pImageDataPtr + rowInc);
				}
			} // unsafe
			spot.SetIntensity(intensityMax);
			// IntensityBS is the peak minus the lowest value in the spot or its window.
			spot.SetIntensityBS((uint)intensityMax - (uint)intensityMin);
		} // CalcDotIntensity()


		/// <summary>   
		/// Calculate the spread (sigma) of a provided spot around its centroid,
		/// using a window around the centroid.
		/// </summary>
		private unsafe void CalcDotVariance(NipSpot spot)
		{
			// The ROI is 6 x 6, starting 3 pixels left of and above the truncated centroid. Any
			// exception is stored in the error string and leaves the sigmas unchanged.
			try
            {
                // use a window around the pixel with some idealized E[spot area]
                m_NanoHood.SetROI((int)spot.GetCentroidX() - 3, (int)spot.GetCentroidY() - 3, 6, 6);

                // use a rectangular array to do the calcs
                int[] indexArray = m_NanoHood.GetROIIndexArray();
                unsafe
                {
                    ushort* imageDataPtr = (ushort*)m_ImageGrayScale.ImageDataPtr;

                    int indexRaw = indexArray.Length;
                    ushort tmpIntensityMin = 65535;
                    while (indexRaw-- > 0)
                    {
                        ushort rawIntensity = *(imageDataPtr + indexArray[indexRaw]);

                        tmpIntensityMin = System.Math.Min(tmpIntensityMin, rawIntensity);
                    }


                    // calculate the spot variance from centroid (column position)x/y=u/v
                    float centroidX, centroidY;

                    float totalIntensity;

                    centroidX = spot.GetCentroidX();
                    centroidY = spot.GetCentroidY();
                    float varX, varY;
                    totalIntensity = varX = varY = 0.0f;
                    indexRaw = indexArray.Length;

                    while (indexRaw-- > 0)
                    {
                        int indexArrayValue = indexArray[indexRaw];
                        int column = indexArrayValue % m_ChannelCols;
                        int row = indexArrayValue / m_ChannelCols;

                        // Values are taken relative to the window minimum, so the weights are
                        // non-negative.
                        float subMin = (uint)(*(imageDataPtr + indexArrayValue)) - tmpIntensityMin;
                        totalIntensity += subMin;
                        float subCent = column - centroidX;
                        varX += subCent * subMin * subCent;
                        subCent = row - centroidY;
                        varY += subCent * subMin * subCent;

                    }

                    // The divisor is at least 1, so a flat window gives sigma 0 instead of
                    // dividing by zero.
                    float varXTotIntensity = totalIntensity > 1 ? totalIntensity : 1;
                    varX /= varXTotIntensity;

                    float varYTotIntensity = totalIntensity > 1 ? totalIntensity : 1;
                    varY /= varYTotIntensity;

                    float sigmaX = (float)Math.Sqrt(varX);
                    float sigmaY = (float)Math.Sqrt(varY);

                    spot.SigmaX = sigmaX;
                    spot.SigmaY = sigmaY;
                } // unsafe
            }
			catch (Exception e)
			{
				m_Error = TalviTo.Utilities.NanoFormat.ErrorMessage(
										 MethodInfo.GetCurrentMethod(),
										 e.Message);
			}
		}


		/// <summary> 
		/// Calculate the normalized, centered, Point Spread Function.
		/// </summary>
		private bool CalcNormalizedPSF(float x, float y, float[] xValues, float[] yValues, float[] psfValues)
		{
			// The denominator is -2 * 1.2^2 = -2.88, a Gaussian of sigma 1.2 that peaks at 1. A
			// pixel one unit away gets exp(-1/2.88), about 0.71. psfValues must be at least as
			// long as xValues.
			float expectedSigma = (float) Math.Pow(1.2f, 2.0) * -2.0f;

			int i = xValues.Length;
			double xd;
			double yd;
			float vec;
			while (i-- > 0)
			{
				vec = (float)(xValues[i] - x);
				xd = vec;
				vec = (float)(yValues[i] - y);
				yd = vec;
				psfValues[i] = (float)Math.Exp((xd * xd + yd * yd) / expectedSigma);
			}
			return true;
		} // end CalcNormalizedPSF()

		//---------------------------------------------------------------------

		/// <summary>   
		/// This function will calculate the background mean and standard deviation
		/// of windows tiling the whole image, ignoring spot pixels.
		/// </summary>
		private unsafe bool CalcWindowNoise(NipChannel channel, int hw)
		{
			// calculate the background stats on hw x hw windows;
			// the use is to establish the background noise stats for the channel at large

			// we need access to the original image, the label image and dimensions
			SafeIplImage iplRef = channel.ImageOriginal.IplImagePtr;
			SafeIplImage iplLabel = channel.ImageBinary.IplImagePtr;

			// The label image is read with the same dimensions and pixel stride as the original.
			int channelRows = iplRef.height;
			int channelCols = iplRef.width;

			// package the local stuff
			double localSum = 0;
			double localAreaCount = 0;
			double localSumSquared = 0;

			double imageSum = 0;
			double imageAreaCount = 0;
			double imageSumSquared = 0;

			// an array of background values for a window
			float[] backgroundValues = new float[hw * hw];

			// the image dimensions have to be an even factor of the window size
			if ((channelRows % hw) != 0 || (channelCols % hw) != 0)
			{
				m_Error = TalviTo.Utilities.NanoFormat.ErrorMessage(
										 MethodInfo.GetCurrentMethod(),
										 "Non-Conforming Image Dimensions");

				return false;
			}

			ushort* imageDataPtr = (ushort*)iplRef.imageData;
			int* imageLabelData = (int*)iplLabel.imageData;

			// roll the window around the image and find the statistics for each 
			// window position
			int iRowROI = 0;
			while (iRowROI < channelRows)
			{
				int iColROI = 0;
				while (iColROI < channelCols)
				{
					bool flagWindow = true;

					/// for each point in the window

					int windowSaturationCount = 0;
					int windowIndex = 0;
					float windowSum = 0;
					float windowStd = 0;

					int iWRow = hw;
					while (iWRow-- > 0)
					{
						int iWRowStart = (iWRow + iRowROI) * channelCols;
						int iWCol = hw;
						// Each window row is scanned right to left: pointers start one past the
						// last column and step back before each read.
						int iWColStart = iWCol + (iWRowStart + iColROI);
						ushort* srcValue = imageDataPtr + iWColStart;
						int* imageLabelPtr = imageLabelData + iWColStart;

						while (iWCol-- > 0)
						{
							imageLabelPtr--;
							srcValue--;

							int srcLabelValue = *imageLabelPtr;

							// Labels below 1 are background.
							if (srcLabelValue < 1)
							{
								// only include the center that isn't on the margins
								if (iWRow >= 4 && iWRow < hw - 4 && iWCol >= 4 && iWCol < hw - 4)
								{
									float srcValueAsFloat = *srcValue;

									if (srcValueAsFloat < 4095)
									{
										windowSum += srcValueAsFloat;

										// accumulate the window values for the std
										backgroundValues[windowIndex] = srcValueAsFloat;
										windowIndex++;
									}
									else
									{
										windowSaturationCount++;
										// A window with hw saturated background pixels is
										// abandoned and contributes nothing.
										if (windowSaturationCount >= hw)
											break;
									}
								}
							}
							else if (flagWindow)
							{
								// the window holds a dot that is not a small, rejected one
								NipSpot s = channel[srcLabelValue - 1];
								// Touching any spot except a small one (area 4 or less) with a
								// negative class excludes the window from the local stats. The
								// window can still count toward the whole-image fallback.
								if (s.m_ClassID >= 0 || s.GetArea() > 4)
									flagWindow = false;
							}
						}

						if (windowSaturationCount >= hw)
							break;

						// Once the window is excluded and holds hw values, further scanning cannot
						// change what it contributes.
						if (!flagWindow && windowIndex >= hw)
							break;
					}

					// Windows with fewer than hw background values are skipped entirely.
					if (windowIndex >= hw)
					{
						float ind = windowIndex;
						windowSum = windowSum / ind;

						int i = 0;
						while (i < windowIndex)
						{
							float sd = (float)(backgroundValues[i] - windowSum);
							double sdD = sd;
							// windowStd holds the population variance here; the square root is
							// taken only on the mean over windows.
							windowStd = (float)(sdD * sdD + windowStd);
							i++;
						}

						windowStd = windowStd / ind;

						if (m_Nip.m_Settings.m_LogBackgroundIntensityStats == true)
							m_Nip.LogString(string.Format("BackgroundIntensity{0},{1},{2},{3}", channel.Code, localAreaCount, windowSum, windowStd));

						// accumulate the good cases
						if (flagWindow == true && windowSaturationCount < hw)
						{
							localSumSquared += windowStd;
							localSum += windowSum;
							localAreaCount++;
						}

						// accumulate the all cases
						// in case they are all we have
						imageSumSquared += windowStd;
						imageSum += windowSum;
						imageAreaCount++;
					}

					iColROI += hw; // skip by window
				}

				iRowROI += hw;

			} // end for all windows

			// do this outside of the previous segment because
			// the image may not have identified spots with sufficient variance
			// and we'll get NaNs
			if (localAreaCount > 0)
			{
				double localAreaCountCheck = localAreaCount;


				// Root of the mean variance: window variances 16 and 36 give sqrt(26), about 5.1.
				m_NoiseIntensityStd = (float)Math.Sqrt(localSumSquared / localAreaCountCheck);
				m_NoiseIntensityAvg = (float)(localSum / localAreaCountCheck);
			}
			else if (imageAreaCount > 0)
			{
				double imageAreaCountCheck = imageAreaCount;
				m_NoiseIntensityStd = (float)Math.Sqrt(imageSumSquared / imageAreaCountCheck);

				m_NoiseIntensityAvg = (float)(imageSum / imageAreaCountCheck);
			}
			else
			{
				m_NoiseIntensityStd = 0;

				m_NoiseIntensityAvg = 0;
			}

			// keep it with the channel object
            channel.m_BackgroundIntensityStd = m_NoiseIntensityStd;
			channel.m_BackgroundIntensityAvg = m_NoiseIntensityAvg;

			return true;

		}


		//---------------------------------------------------------------------
		/// <summary>
		/// Detect number of unique truncated spot area values and build a histogram from them.
		/// The reason for this is that we want a reference point for array size.
		/// Also, this function collaborates in the view of the image as 
		/// labeled objects, autonomously checking the dot indices and truncating
		/// a label to its lower 20 bits.
		/// To save passes through (usu) large array of data, perform this function too.
		/// </summary>
		private unsafe bool FillSpotAreaHist(int* areaHist, int spotCountMax, int* labelData, int pixelCount)
		{
			bool flagSpotIndexError = false;
			int i = 0;

			// run through the label data for all indices for sanity,
			// flagging a spot index that exceeds the upper bound.
			while (i < pixelCount)
			{
				int dataValue = *(labelData+i);
				// Only the lower 20 bits form the label, and the masked value is written back into
				// the label image.
				int sanity = dataValue & 0x000fffff;

				if (sanity < spotCountMax)
				{
					(*(areaHist+sanity))++;
				}
				else
				{
					// An out-of-range label does not stop the pass; the whole image is masked
					// before false is returned.
					flagSpotIndexError = true;
				}
				*(labelData+i) = sanity;
				i++;
			}


			if (flagSpotIndexError)
			{
				this.m_Error = TalviTo.Utilities.NanoFormat.ErrorMessage(
										MethodInfo.GetCurrentMethod(),
										"Illegal spot label");

				return false;
			}
			return true;
		}

		/// <summary>
		/// Take our label values from above and stuff it into equivalent arrays
		/// for calculation purposes laters
		/// </summary>
		private unsafe void FillPixelLists(List<int>[] pixelIndexLists, int* labelData, int pixelCount)
		{
			int pixelIndex = 0;
			// Pixels are visited in ascending order, so each list comes out sorted. Labels never
			// exceed spotCount, so label - 1 is a valid list index.
			while (pixelIndex < pixelCount)
			{
				int labelValue = *labelData;
				labelData++;
				if (labelValue > 0)
				{
					pixelIndexLists[labelValue - 1].Add(pixelIndex);
				}
				pixelIndex ++;
			}
		}


		/// <summary>
		/// Dump spot stats to terminal
		/// </summary>
		private bool PrintSpotStats(ArrayList spots, int spotsToPrint)
		{
			// for all spot stats
			for (int iS = 0; iS < Math.Min(spots.Count, 1); iS++)
			{
				NipSpot s = (NipSpot)spots[iS];


				Console.WriteLine("NanoSpotFinder::ListSpots:");

				Console.WriteLine(">> spot ID =  {0} of {1}", iS + 1, spots.Count);

				Console.WriteLine(">> area = {0}", s.GetArea());

				Console.WriteLine(">> pixel indices = ");

				List<int> pixelList = s.GetPixelIndices();

				for (int iP = 0; iP < s.GetArea(); iP++)
				{
					Console.Write("{0}, ", pixelList[iP]);
				}

				Console.WriteLine();

				Console.WriteLine(">> centroid = ({0}, {1})", s.GetCentroidX(), s.GetCentroidY());
			}
			return true;
		}


		/// <summary>   
		/// Look at the provided spot area pixel elements and
		/// refine the dot centroid against a point spread function.
		/// </summary>
		unsafe bool RefineDotCentroid(NipSpot spot)
		{
			int npx;
			float[] qx, qz, qp, gxl, gyl;
			float xhat;
			float yhat;
			int ilx;

			List<int> spotList = spot.GetPixelIndices();

			npx = spotList.Count;
			gxl = new float[npx];
			gyl = new float[npx];
			qz = new float[npx];
			qp = new float[npx];
			qx = new float[npx];

			// spotAboveBG equals the spot's minimum pixel (Intensity minus IntensityBS), so qz
			// holds each pixel's value above that minimum.
			float localSpotBG = spot.GetIntensityBS();
			float spotAboveBG = spot.GetIntensity() - localSpotBG;
			ushort* imageDataPtr = (ushort*)m_ImageGrayScale.ImageDataPtr;
			int channelCols = m_ChannelCols;
			float sumQj = 0;

			// Fill gxl/gyl with the appropriate indexes
			ilx = npx;
			while (ilx-- > 0)
			{
				int ipx = spotList[ilx];
				int row = ipx / channelCols;
				gxl[ilx] = ipx - row * channelCols;
				gyl[ilx] = row;
				qz[ilx] = (float)((double)*(imageDataPtr + ipx) - spotAboveBG);
				sumQj += qz[ilx];
			}

			// 3 cycles of central calc for given gx/gy list
			int im;
			// Three fixed passes, each starting from the centroid the previous pass wrote.
			im = 3;
			while (im > 0)
			{
				im--;
				float amplitude = spot.GetIntensityBS();
				xhat = spot.GetCentroidX();
				yhat = spot.GetCentroidY();
				float sumGxhQj = 0;
				float sumGyhQj = 0;

				CalcNormalizedPSF(xhat, yhat, gxl, gyl, qp);

				float sumQa = 0;
				ilx = npx;

				// Iterate over all valid indices
				while (ilx-- > 0)
				{
					// Residual of the PSF scaled to amplitude IntensityBS against the measured
					// values.
					qx[ilx] = qp[ilx] * amplitude - qz[ilx];
					sumQa = qx[ilx] * qp[ilx] + sumQa;
				}

				float sumQj95 = (float)(sumQj - sumQa * 0.95f);

				ilx = npx;
				while (ilx-- > 0)
				{
					float pxi = gxl[ilx];
					float pyi = gyl[ilx];

					float qi = qz[ilx];
					float qj = qp[ilx] * 0.95f * qx[ilx];
					// The weights sum to exactly 1, because their numerators total sumQj - 0.95 *
					// sumQa, which is sumQj95.
					float pho = (qi - qj) / sumQj95;

					sumGxhQj = pho * pxi + sumGxhQj;
					sumGyhQj = pho * pyi + sumGyhQj;
				}

				spot.SetCentroidX(sumGxhQj);
				spot.SetCentroidY(sumGyhQj);
			}

            return true;
		}


		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	} // end class NanoSpotFinder
}
