using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using TalviTo.IO;
using TalviTo.IO.ConfigIP;
using TalviTo.IO.Constants;
using System.Text.RegularExpressions;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.NanoIO.Constants;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.Utilities;

namespace TalviTo.NanoScout.StringCalling
{
	/// <summary>
	/// NanoImageProcessor implementation class
	/// </summary>
	public partial class NanoImageProcessor : IDisposable
	{
		/// <summary>
		/// Static constructor
		/// </summary>
		static NanoImageProcessor()
		{
			// One bank is shared by every instance, so leases from all processors draw on it.
			m_MemoryBank = new NanoMemoryBank();
			// The 100 MB floor applies to the whole shared bank, not to one processor.
			m_MemoryBank.MinFreeMB = 100;
		}
		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="options"></param>
		public NanoImageProcessor(NanoAlgorithmOptions options)
		{
			// Defaults run first because InitializeDefaults nulls m_AlgorithmOptions; assigning
			// the options earlier would be lost.
			InitializeDefaults();
			m_AlgorithmOptions = options;
		}
		/// <summary>
		/// Generic constructor
		/// </summary>
		public NanoImageProcessor()
		{
			// With no options, ReadRegistry and ApplyAlgorithmOptions fail until Process supplies
			// a clone from its args.
			InitializeDefaults();
		}

        protected virtual void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Managed cleanup only; with disposing false nothing happens.
                ReleaseResources();
            }
        }

        private void ReleaseResources()
        {
            // The FOV is disposed only if its type implements IDisposable.
            IDisposable fov = this.m_NipFov as IDisposable;
            if (fov != null)
            {
                fov.Dispose();
            }
            NanoMemoryLease lease = this.m_MemoryLease;
            if (lease != null)
            {
                // Hands the lease back to the shared bank. Clearing the field stops a second
                // cancel.
                m_MemoryBank.Cancel(lease);
                this.m_MemoryLease = null;
            }            
        }

        /// <summary>
        /// Gets a measure of the focus quality in the field of view
        /// </summary>
		public double FocusQuality
		{ 
            get 
            { 
                return (double)m_Settings.m_FocusQuality; 
            } 
        }
        /// <summary>
        /// Gets a Boolean value that indicates whether the
        /// field of vies is successfully registered
        /// </summary>
        public bool Registered
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Valid only after InitializeFOV has created m_NipFov.
                return m_NipFov.Registered;
            }
        }
        /// <summary>
        /// Gets a Boolean value that indicates whether the method is
        /// currently waiting for memory allocation
        /// </summary>
        public static bool IsWaitingForMemory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Static: it reports the shared bank, not a particular instance.
                return m_MemoryBank.IsWaitingForMemory;
            }
        }
		/// <summary>
		/// Retrieves error message
		/// </summary>
		/// <returns></returns>
		public string GetError()
		{
			return m_Error;
		}
        /// <summary>
        /// Sets error message
        /// </summary>
        /// <param name="value"></param>
        public void SetError(string value)
        {
            m_Error = value;
        }
        /// <summary>
        /// Exports the field of view 
        /// </summary>
        /// <returns></returns>
		public NanoFOV GetFOV()
		{ // NanoFOV
			// Built once and cached in m_NanoFov; later calls return the same object.
			if( null == m_NanoFov )
			{ // !m_NanoFov
				m_NanoFov = new NanoFOV();
                // initialize FOV registration status
                m_NanoFov.SetRegistered(m_NipFov.Registered);
                // initialize FOV classification
                m_NanoFov.SetClassID(m_NipFov.ClassID);
				// add channel placeholders
				foreach( NipChannel ch in m_NipFov.Channels )
				{ // ch
					NanoChannel temp = new NanoChannel();
					m_NanoFov.AddChannel( temp );
				} // ch
				// copy reporters
				foreach( NipRep rep in m_NipFov.Reporters )
				{ // rep
					NanoReporter nanoRep = new NanoReporter();
					nanoRep.SetClassID( rep.GetClassID() );
					nanoRep.SetCode( rep.GetCode() );
					nanoRep.SetID( rep.GetID() );
					// add the spots
                    System.Collections.Generic.List<NipSpot> spots = rep.GetSpots();
                    NipSpot prev = null;
                    for (int j = 0; j < spots.Count; j++ )
                    { // j
                        NipSpot spot = spots[j];
						NanoSpot nanoSpot = new NanoSpot();
						nanoSpot.SetArea( spot.GetArea() );
						nanoSpot.SetCentroidX( spot.GetCentroidX() );
						nanoSpot.SetCentroidY( spot.GetCentroidY() );
						nanoSpot.SetChannelID( spot.GetChannelID() );
						// CodeIndex is the spot's position inside its reporter.
						nanoSpot.SetCodeIndex( j );
						nanoSpot.SetID( spot.GetID() );
						nanoSpot.SetIntensity( spot.GetIntensity() );
						nanoSpot.SetIntensityBS( spot.GetIntensityBS() );
						nanoSpot.SetReporterID( spot.GetReporterID() );
						// add spot to reporter
						nanoRep.AddSpot( nanoSpot );
                        // initialize centroids used for QC report
                        if (m_Settings.m_RestorePreRegCentroidsPreExport)
                        {
                            // When enabled, this replaces the registered centroid set above with
                            // the pre-registration one.
                            nanoSpot.SetCentroidX(spot.GetPreRegCentroidX());
                            nanoSpot.SetCentroidY(spot.GetPreRegCentroidY());
                        }
                        // calc distance from last spot
                        float dist = 0f;
                        // The first spot of each reporter gets distance 0; each later spot gets
                        // its distance to the previous spot in the list.
                        if (null != prev)
                        {
                            dist = (float)Math.Sqrt(spot.GetDistanceSquared(prev));
                        }
                        nanoSpot.SetDistance2Spot(dist);
                        // initialize previous spot
                        prev = spot;
					} // j
					// add the reporter
					m_NanoFov.AddReporter( nanoRep );
				} // rep
			} // !m_NanoFov
			return m_NanoFov;
		} // NanoFOV
        /// <summary>
        /// Gets the executing software version number
        /// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            return m_Version;
        }
        /// <summary>
        /// Sets the calling software version number
        /// </summary>
        /// <param name="value"></param>
        public void SetVersion(string value)
        {
            m_Version = value;
        }
        /// <summary>
        /// Stretchs the contrast of an image
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
		public static SafeIplImage AdjustImageContrast(SafeIplImage image)
		{
			return null;
		}
        /// <summary>
        /// Creates a new image object
        /// </summary>
        /// <param name="h">Image height</param>
        /// <param name="w">Image width</param>
        /// <param name="depth">Pixel bit-depth</param>
        /// <param name="channels">Pixel channels</param>
        /// <returns></returns>
        public static NanoImage CreateImage(int h, int w, NanoImageBitFormat depth, int channels)
		{
			// CreateNew takes width before height, the reverse of this method's (h, w) order.
			SafeIplImage img = SafeIplImage.CreateNew(w, h, (int) depth, channels);
			return new NanoImage( img );
		}

        /// <summary>
        /// Cdecl imports from the native highgui library, used only by DisplayImage.
        /// </summary>
        [DllImport("highgui100.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int cvNamedWindow(sbyte* name, int flags);

        [DllImport("highgui100.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void cvShowImage(sbyte* name, void* image);

        [DllImport("highgui100.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void cvResizeWindow(sbyte* name, int width, int height);

        /// <summary>
        /// Displays a processed image for debugging purposes
        /// </summary>
        /// <param name="image"></param>
        /// <param name="windowTitle"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool DisplayImage(SafeIplImage image, sbyte* windowTitle)
		{
			// Flag 0 creates a window that is not auto-sized, so the resize below takes effect.
			cvNamedWindow( windowTitle, 0 );
			cvShowImage( windowTitle, (void*)image.ToPointer() );
			// Returns true without checking for any native error.
			cvResizeWindow( windowTitle, 1024, 768 );
			return true;
		}
        /// <summary>
        /// Gets the maximum squared distance between any two spots
        /// </summary>
        /// <param name="spots"></param>
        /// <param name="preReg"></param>
        /// <returns></returns>
        public static float GetMaxSpotDistanceSquared(NipSpot[] spots, [MarshalAs(UnmanagedType.U1)] bool preReg)
        {
            // Pairs include i == j, which adds 0, so an empty or single-spot array returns 0. Cost
            // grows with the square of the spot count.
            int count = spots.Length;
            float dist = 0f;
            for (int i = 0; i < count; i++)
            { // i
				float x1, y1;
				if( preReg )
				{ // preReg
					x1 = spots[i].GetPreRegCentroidX();
					y1 = spots[i].GetPreRegCentroidY();
				} // preReg
				else
				{ // !preReg
					x1 = spots[i].GetCentroidX();
					y1 = spots[i].GetCentroidY();
				} // !preReg
                // Starting j at i visits each unordered pair once.
                for (int j = i; j < count; j++)
                { // j
					float x2, y2;
					if( preReg )
					{ // preReg
						x2 = (float)(x1 - spots[j].GetPreRegCentroidX());
						y2 = (float)(y1 - spots[j].GetPreRegCentroidY());
					} // preReg
					else
					{ // !preReg
						x2 = (float)(x1 - spots[j].GetCentroidX());
						y2 = (float)(y1 - spots[j].GetCentroidY());
					} // !preReg
                    // Stays squared; callers take the square root when they need a distance.
                    float dist2 = (float)(x2 * x2 + y2 * y2);
                    if (dist2 > dist)
                    {
                        dist = dist2;
                    }
                } // j
            } // i
            return dist;
        }
        /// <summary>
        /// Gets the maximum squared distance between any two spots
        /// </summary>
        /// <param name="spots"></param>
        /// <returns></returns>
        public static float GetMaxSpotDistanceSquared(NipSpot[] spots)
        {
            // Uses the registered centroids.
            return GetMaxSpotDistanceSquared(spots, false);
        }
        /// <summary>
        /// Gets the maximum distance between consecutive spots
        /// </summary>
        /// <param name="spots"></param>
        /// <returns></returns>
        public static float GetMaxSpotToSpotDistance(NipSpot[] spots)
        {
            // Only neighbours in array order are compared; walking from the end gives the same
            // maximum.
            int i;
            float dist = 0f;
            int count = spots.Length;
            // Fewer than two spots returns 0.
            if (count > 1)
            {
                i = count - 1;
                NipSpot prev = spots[i];
                while (i > 0)
                {
                    i--;
                    NipSpot current = spots[i];
                    float d2 = (float)(current.GetDistanceSquared(prev));
                    if (d2 > dist)
                    {
                        dist = d2;
                    }
                    prev = current;
                }
            }
            // One square root at the end suffices because the square root keeps order.
            return (float)Math.Sqrt(dist);
        }
        /// <summary>
        /// Performs Laplacian transform on an image
        /// </summary>
        /// <param name="image"></param>
        /// <param name="apertureSize"></param>
        /// <returns></returns>
		public static SafeIplImage GetNegatedLaplacian(SafeIplImage image, int apertureSize)
		{
			// The aperture must be odd and at least 3. Anything else returns null instead of
			// throwing, so callers must check for null.
			if( apertureSize % 2 == 0 )
			{ // odd number
				return null;
			}
			if( apertureSize < 3 )
			{ // too narrow
				return null;
			}
			SafeIplImage dft = SafeIplImage.CreateNew(image, 32, 1);
			SafeIplImage rtn = SafeIplImage.CreateNew(image, 32, 1);
			// Scale -1 with shift 0 negates while converting to 32-bit float. The float depth
			// keeps the negative values.
			NanoCxCore.ConvertScale( image, dft, -1, 0 );
			NanoCV.Laplace( dft, rtn, apertureSize );
			// Only the intermediate is released; the caller owns and must close the returned
			// image.
			dft.Close();
			return rtn;
		}
        /// <summary>
        /// Performs Laplacian transform on an image
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static SafeIplImage GetNegatedLaplacian(SafeIplImage image)
		{
			// Default aperture is 5.
			return GetNegatedLaplacian( image, 5 );
		}
        /// <summary>
        /// Reports unique reporter index as a function of code string
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
		public static int GetUniqueRepIndex(string code)
		{
			// Reads the code as a base-4 number with the last letter least significant: B=0, G=1,
			// Y=2, R=3. Example: "GR" gives 1*4 + 3 = 7. Any other letter returns -1. Leading B's
			// add nothing, so "B", "BB" and "" all give 0. Exact for codes up to 15 letters.
			int index = 0;
			int shift = 0;
			for (int i = code.Length - 1; i >= 0; i--)
			{ // i
				switch (code[i])
				{ // clr switch
					case 'B':
						// Adds 0, but the case lets 'B' through instead of returning -1.
						index += 0 << shift;
						break;
					case 'G':
						index += 1 << shift;
						break;
					case 'Y':
						index += 2 << shift;
						break;
					case 'R':
						index += 3 << shift;
						break;
					default:
						return -1;
				} // clr switch
				shift += 2;
			} // i
			return index;
		}
		/// <summary>
        /// Reports unique reporter index as a function code colors
        /// </summary>
        /// <param name="rep"></param>
        /// <returns></returns>
		public static int GetUniqueRepIndex(NipRep rep)
		{
			int index = 0;
			int shift = 0;
            System.Collections.Generic.List<NipSpot> spots = rep.GetSpots();
			for (int i = spots.Count - 1; i >= 0; i--)
			{ // i
                // Matches the string overload only when m_ChannelIndex runs 0..3 in the same B, G,
                // Y, R order.
                index += ((int)spots[i].m_ChannelIndex) << shift;
				shift += 2;
			} // i
			return index;
		}
        /// <summary>
        /// Reports unique reporter index as a function code colors
        /// </summary>
        /// <param name="codeSpots"></param>
        /// <returns></returns>
        public static int GetUniqueRepIndex(System.Collections.Generic.List<NipSpot> codeSpots)
        {
			int index = 0;
			int shift = 0;
			for (int i = codeSpots.Count - 1; i >= 0; i--)
			{ // i
                // Same encoding as the NipRep overload. The channel index is not range-checked, so
                // a value above 3 spills into the next digit.
                index += ((int)codeSpots[i].m_ChannelIndex) << shift;
				shift += 2;
			} // i
			return index;
		}

        /// <summary>
        /// Tests whether a spot lies within a tolerance of a point
        /// </summary>
        /// <param name="spot"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsSpotLocalTo(NipSpot spot, float x, float y, float tolerance)
		{
			// Strict comparison: a spot exactly at the tolerance distance is not local. Squared
			// values avoid a square root.
			float dx = (float)(x - spot.GetCentroidX());
			float dy = (float)(y - spot.GetCentroidY());
            float dist2 = (float)(dx * dx + dy * dy);
			return (dist2 < tolerance * tolerance);
		}
        /// <summary>
        /// Reverses a string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Reverse(string str)
        {
            int i, j;
            // The builder starts as a copy so it already has the right length; every position is
            // then overwritten. Example: "BGR" becomes "RGB".
            StringBuilder sb = new StringBuilder(str);

            i = str.Length;
            j = 0;
            // i walks down from the last index while j walks up from the first.
            while (i-- > 0)
            { // i
                sb[i] = str[j++];
            } // i

            return sb.ToString();
        }
        /// <summary>
        /// Calls NanoCxCore.SaveImage()
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="image"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveIplImage(string filename, SafeIplImage image)
		{
			try
			{ // image save
				NanoCxCore.SaveImage( filename, image );
			}
			catch( Exception )
			{ // failure
				return true;
			} // failure
			return true;
		}

        /// <summary>
        /// Crops and rescales a channel raw image to visually enhance spot contrast
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private unsafe NanoImage GetFlattenedCopyOfRawImage(NipChannel channel)
        {
            // Builds a contrast-flattened 16-bit copy of the raw plane on a grid of 16 x 16
            // blocks; block counts round down. Any exception stores its message in m_Error and
            // returns null, so callers must check.
            try
            {
                int nxBlock = 16;
                // nyBlock counts block rows and nxBlock2 block columns. nxBlock is the block side
                // in both directions.
                int nyBlock = channel.Height / nxBlock;
                int nxBlock2 = channel.Width / nxBlock;
                // Indexed [column, row].
                int[,] minDiscs = new int[nxBlock2, nyBlock];

                unsafe
                {
                    // Raw pixels are read as 16-bit. pRaw is only advanced later, in the output
                    // loop.
                    ushort* pRaw = (ushort*)channel.ImageOriginal.IplImagePtr.imageData;
                    // calc 16 x 16 disc minimums
                    for (int i = 0; i < nyBlock; i++)
                    { // i
                        for (int j = 0; j < nxBlock2; j++)
                        { // j
                            // get global minimum (ish)
                            int vw = 4096; // base count is 12 bits maximum
                            // Each block is sampled along one 16-pixel run through its middle row,
                            // not over the whole block. Example: width 1024, block row 1, column
                            // 2: (1024*1 + 2)*16 + 1024*8 = 24608, which is row 24, columns
                            // 32..47.
                            int offset = (channel.Width * i + j) * nxBlock;
                            offset = channel.Width * (nxBlock / 2) + offset;
                            // vw starts above any 12-bit sample, so the first sample replaces it.
                            for (int y = 0; y < nxBlock; y++)
                            { // y
                                int v = pRaw[y + offset];
                                if (v < vw)
                                {
                                    vw = v;
                                }
                            } // y
                            minDiscs[j, i] = vw;
                        } // j
                    } // i
                    // perform a round of median filter
                    { // median
                        // filter interior
                        int[] group = new int[5];
                        // Interior median of the block and its four diagonal neighbours. The
                        // filter runs in place, so blocks to the left and above are already
                        // filtered when read.
                        for (int i = 1; i < nyBlock - 1; i++)
                        { // i
                            for (int j = 1; j < nxBlock2 - 1; j++)
                            { // j
                                int k = i - 1;
                                int l = j - 1;
                                group[0] = minDiscs[l, k];
                                int k2 = i + 1;
                                group[1] = minDiscs[l, k2];
                                group[2] = minDiscs[j, i];
                                int l2 = j + 1;
                                group[3] = minDiscs[l2, k];
                                group[4] = minDiscs[l2, k2];
                                // Five values, so group[2] after sorting is the median.
                                Array.Sort(group);
                                minDiscs[j, i] = group[2];
                            } // j
                        } // i
                        // filter first and last cols
                        group = new int[3];
                        // Step nxBlock2 - 1 visits just the first and last block columns.
                        for (int j = 0; j < nxBlock2; j += nxBlock2 - 1)
                        { // j
                            // A 3-point vertical median along each edge column; group[1] is the
                            // median.
                            for (int i = 1; i < nyBlock - 1; i++)
                            { // i
                                int j2 = i + 1;
                                group[0] = minDiscs[j, j2];
                                group[1] = minDiscs[j, i];
                                int k = i - 1;
                                group[2] = minDiscs[j, k];
                                Array.Sort(group);
                                minDiscs[j, i] = group[1];
                            } // i
                        } // j
                        // filter first and last rows
                        for (int i = 0; i < nyBlock; i += nyBlock - 1)
                        { // i
                            // Rows 0 and nyBlock - 1 only, with a 3-point horizontal median. The
                            // four corner blocks are never filtered.
                            for (int j = 1; j < nxBlock2 - 1; j++)
                            { // j
                                int j2 = j + 1;
                                group[0] = minDiscs[j2, i];
                                group[1] = minDiscs[j, i];
                                int k = j - 1;
                                group[2] = minDiscs[k, i];
                                Array.Sort(group);
                                minDiscs[j, i] = group[1];
                            } // j
                        } // i
                    } // median
                    // calc row means: median row mean is the output background
                    int[] rowMean = new int[nyBlock];
                    // Integer mean of each block row; the division truncates.
                    for (int i = 0; i < nyBlock; i++)
                    { // i
                        int sum = 0;
                        for (int j = 0; j < nxBlock2; j++)
                        { // j
                            sum += minDiscs[j, i];
                        } // j
                        rowMean[i] = sum / nxBlock2;
                    } // i
                    // After sorting, the middle entry is the median row mean.
                    Array.Sort(rowMean);
                    // A fixed offset subtracted from both the raw value and the local floor when
                    // computing the gain.
                    const float background = 42f;
                    // create NanoImage to convert to 8bit
                    NanoImage image = new NanoImage(channel.Height, channel.Width);
                    // Written through a ushort pointer, so this image must be 16-bit. Both
                    // pointers advance one pixel per step, which assumes rows without padding.
                    ushort* pFlat = (ushort*)image.IplImagePtr.imageData;
                    // nbkg, the median row mean, is the flat level every output pixel is shifted
                    // to.
                    unsafe
                    {
                        // interpolate minimums
                        int nbkg = rowMean[nyBlock / 2];
                        // step is added to every block floor and is also the smallest divisor
                        // allowed for the gain.
                        float step = 5f;
                        for (int y = 0; y < channel.Height; y++)
                        { // y
                            int vHeightOffset = y / nxBlock;
                            int yOffset = y - vHeightOffset * nxBlock;
                            for (int x = 0; x < channel.Width; x++)
                            { // x
                                int vWidthOffset = x / nxBlock;
                                int xOffset = x - vWidthOffset * nxBlock;
                                // pRaw walks the raw image in step with pFlat; the block pass used
                                // index arithmetic and did not move it.
                                ushort raw = *pRaw++;
                                // The default floor is the block's own minimum, used unchanged in
                                // the four corner blocks.
                                float vMin = minDiscs[vWidthOffset,vHeightOffset] + step;
                                // Interior blocks blend their four edge neighbours by the pixel's
                                // offset inside the block.
                                if (vHeightOffset >= 1 && vWidthOffset >= 1
                                    && vHeightOffset < nyBlock - 1 && vWidthOffset < nxBlock2 - 1)
                                { // bilinear interpolation
                                    float mAv = minDiscs[vWidthOffset, vHeightOffset - 1] + step;
                                    float mAc = minDiscs[vWidthOffset + 1, vHeightOffset] + step;
                                    float mAz = minDiscs[vWidthOffset, vHeightOffset + 1] + step;
                                    float mAs = minDiscs[vWidthOffset - 1, vHeightOffset] + step;
                                    float disc = (float)nxBlock;
                                    float dX = (float)xOffset / disc;
                                    float dY = (float)yOffset / disc;
                                    // mTop mixes left and right by dX, mBot mixes up and down by
                                    // dY, and the floor is their average. Example: dX 0.25, left
                                    // 100, right 120 gives mTop 105.
                                    float mTop = (float)((1d - dX) * (double)mAs + dX * (double)mAc);
                                    float mBot = (float)((1d - dY) * (double)mAv + dY * (double)mAz);
                                    vMin = (float)(0.5d * ((double)mBot + (double)mTop));
                                }
                                else
                                if (((vWidthOffset == 0) || (vWidthOffset == nxBlock2 - 1))
                                    && ((vHeightOffset >= 1) && (vHeightOffset < nyBlock - 1)))
                                { // east = west edge
                                    // Left and right edge columns blend only vertically, between
                                    // the blocks above and below.
                                    float mtm = minDiscs[vWidthOffset, vHeightOffset - 1] + step;
                                    float mbt = minDiscs[vWidthOffset, vHeightOffset + 1] + step;
                                    float dY = (float)((double)yOffset / (double)nxBlock);
                                    vMin = (float)((1d - dY) * mtm + dY * mbt);
                                }
                                else
                                if (((vHeightOffset == 0) || (vHeightOffset == nyBlock - 1))
                                    && ((vWidthOffset >= 1) && (vWidthOffset < nxBlock2 - 1)))
                                { // north = south edge
                                    // Top and bottom edge rows blend only horizontally; dY here
                                    // holds the x fraction.
                                    float msz = minDiscs[vWidthOffset + 1, vHeightOffset] + step;
                                    float mox = minDiscs[vWidthOffset - 1, vHeightOffset] + step;
                                    float dY = (float)((double)xOffset / (double)nxBlock);
                                    vMin = (float)((1d - dY) * mox + dY * msz);
                                }
                                // calc response
                                float meanDisc = (float)((double)vMin - background);
                                // A floor near the fixed offset would blow up the gain, so the
                                // divisor never drops below step.
                                float scale = (step > meanDisc) ? step : meanDisc;
                                float response = (float)(((double)raw - background) / scale);
                                // Example: raw 300, floor 140 gives scale 98, response 258/98 ≈
                                // 2.63 and output 160*2.63 + nbkg ≈ 421 + nbkg.
                                float a = (float)(((double)raw - (double)vMin) * response + nbkg);
                                *pFlat++ = (ushort)(int)a;
                            } // x
                        } // y
                    }
                    return image;
                } // unsafe
            }
            catch (Exception e)
            {
                // unpack exception
                m_Error = e.Message;
                // punt
                return null;
            }
        } // GetFlattenedCopyOfRawImage

        /// <summary>
        /// Replaces environment default processing flags, e.g. debug testing
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
		private bool ApplyAlgorithmFlags()
		{ // ApplyAlgorithmFlags
			// create path
			string pathfile = null;
			try
			{ // path validation
				// The INI is looked up beside the executing assembly, not in the working
				// directory.
				pathfile = GetAssemblyDirectory() + "\\" + "NanoImageProcessor.ini";
			} // path validation
			catch( Exception e )
			{ // path failure
				m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), e.Message );
				return false;
			} // path failure
			// check file exists
			FileInfo fi = new FileInfo( pathfile );
			// A missing file is not an error; the defaults stay in force.
			if( !fi.Exists )
			{ // !fileExists
				return true;
			} // !fileExists
			// extract key word-value pairs
			SortedList nipIniControls = new SortedList();
			StreamReader sr = new StreamReader( pathfile );
			string line = sr.ReadLine();
			while( null != line )
			{ // while
				// The key is word characters only, and the value is everything after the first
				// '='. Blank lines, comments, a space before '=' or an empty value all fail to
				// match and are skipped.
				Regex rx = new Regex( @"^(\w+)=(.+)$" );
				Match m = rx.Match( line );
				if( m.Success )
				{ // matched
					string key = m.Groups[1].Value;
					// check key
					if( nipIniControls.ContainsKey(key) )
					{ // redundant keys
						// A repeated key fails the whole file, not just the later entry.
						m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), "Duplicate NIP-INI key" );
						return false;
					} // redundant keys
					string value = m.Groups[2].Value;
					nipIniControls.Add( key, value );
				} // matched
				line = sr.ReadLine();
			} // while
            // Everything below is gated on ResearchMode: without a non-zero value, every other key
            // in the file is ignored.
            try
            {
                // boolean controls
				if (!IsNipIniControlOn("ResearchMode", nipIniControls))
				{
					return true;
				}
				m_Settings.m_ResearchMode = true;
				object temp = null;
				int value = 0;
                // Several diagnostic switches also force m_SaveLogFile so their output reaches
                // DataLog.csv.
                if (IsNipIniControlOn("ApplyAllColorBoundary", nipIniControls))
                {
                    m_Settings.m_ApplyAllColorBoundary = true;
                    m_Settings.m_SaveLogFile = true;
                }
                // The SortedList indexer returns null for a missing key, so an absent key leaves
                // the default untouched.
                temp = nipIniControls["AutoContrastColorOverlay"];
                if (null != temp)
                {
                    // Expects an integer, where non-zero means true. Non-numeric text throws and
                    // aborts the remaining keys.
                    m_Settings.m_AutoContrastColorOverlay = Convert.ToBoolean(Convert.ToInt32(temp));
                }
                temp = nipIniControls["ColorOverlayContrastMultiplier"];
                if (null != temp)
                {
                    m_Settings.m_ColorOverlayContrastMultiplier = Convert.ToSingle(temp);
                }
                temp = nipIniControls["ColorOverlayMinFilterWidth"];
                if (null != temp)
                {
                    m_Settings.m_ColorOverlayMinFilterWidth = Convert.ToInt32(temp);
                }
                if (IsNipIniControlOn("EvaluateFocusQuality", nipIniControls))
                {
                    m_Settings.m_EvaluateFocusQuality = true;
                }
                if (IsNipIniControlOn("FidItrDampenTransformUpdates", nipIniControls))
                {
                    m_Settings.m_FidItrDampenTransformUpdates = true;
                }
                temp = nipIniControls["FidItrReqStepReductionInError"];
                if (null != temp)
                {
                    m_Settings.m_FidItrReqStepReductionInError = Convert.ToSingle(temp);
                }
                temp = nipIniControls["FidItrTerminationTolerance"];
                if (null != temp)
                {
                    m_Settings.m_FidItrTerminationTolerance = Convert.ToSingle(temp);
                }
                // Records that the user set this explicitly, even to 0, so a later PEPMS metric
                // does not override it.
                if (nipIniControls.Contains("FilterFiducialIntensityRatios"))
                {
                    m_Settings.m_FilterFiducialIntensityRatiosUserDefined = true;
                    m_Settings.m_FilterFiducialIntensityRatios = IsNipIniControlOn("FilterFiducialIntensityRatios", nipIniControls);
                }
                temp = nipIniControls["FocusQualityMethod"];
                if (null != temp)
                {
                    m_Settings.m_FocusQualityMethod = Convert.ToInt32(temp);
                }
                temp = nipIniControls["FocusQualityRoiCount"];
                if (null != temp)
                {
                    m_Settings.m_FocusQualityRoiCount = Convert.ToInt32(temp);
                }
                temp = nipIniControls["FocusQualityRoiWidth"];
                if (null != temp)
                {
                    m_Settings.m_FocusQualityRoiWidth = Convert.ToInt32(temp);
                }
                if (IsNipIniControlOn("InvalidateFailedFidSpots", nipIniControls))
                {
                    m_Settings.m_InvalidateFailedFidSpots = true;
                }
                if (IsNipIniControlOn("LogBackgroundIntensityStats", nipIniControls))
                {
                    m_Settings.m_LogBackgroundIntensityStats = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogBldThrStats", nipIniControls))
                {
                    m_Settings.m_LogBldThrStats = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogFocusScoreData", nipIniControls))
                {
                    m_Settings.m_LogFocusScoreData = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogInitializationEvents", nipIniControls))
                {
                    m_Settings.m_LogInitializationEvents = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogNonLinearReps", nipIniControls))
                {
                    m_Settings.m_LogNonLinearReps = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogLargeAngleReps", nipIniControls))
                {
                    m_Settings.m_LogLargeAngleReps = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogTimeEvents", nipIniControls))
                {
                    m_Settings.m_LogTimeEvents = true;
                    m_Settings.m_SaveLogFile = true;
                }
                if (IsNipIniControlOn("LogTransforms", nipIniControls))
                {
                    m_Settings.m_LogTransforms = true;
                    m_Settings.m_SaveLogFile = true;
                }
                temp = nipIniControls["MinChannelMemoryMB"];
                if (null != temp)
                {
                    m_Settings.m_MinChannelMemoryMB = Convert.ToInt32(temp);
                }
                temp = nipIniControls["MinStartingMemoryMB"];
                if (null != temp)
                {
                    m_Settings.m_MinStartingMemoryMB = Convert.ToInt32(temp);
                }
                temp = nipIniControls["MixtureModelInclusionRadius"];
                if (null != temp)
                {
                    // These three go straight onto the FOV, which must already exist;
                    // InitializeFOV creates it first.
                    m_NipFov.m_MixureModelInclusionRadius = Convert.ToInt32(temp);
                }
                temp = nipIniControls["MixtureModelIterations"];
                if (null != temp)
                {
                    m_NipFov.m_MixureModelIterations = Convert.ToInt32(temp);
                }
                temp = nipIniControls["MixtureModelVersion"];
                if (null != temp)
                {
                    m_NipFov.m_MixureModelVersion = Convert.ToInt32(temp);
                }
                temp = nipIniControls["MMF_SplitDistanceThres"];
                if (null != temp)
                {
                    // Stored squared so comparisons can use squared distances. Example: 3 becomes
                    // 9.
                    float fTemp = Convert.ToSingle(temp);
					m_Settings.m_SplitDistanceThresSqr = fTemp;
					m_Settings.m_SplitDistanceThresSqr *= m_Settings.m_SplitDistanceThresSqr;
                }
                temp = nipIniControls["MMF_SplitResidualThres"];
                if (null != temp)
                {
					m_Settings.m_SplitResidualThres = Convert.ToSingle(temp);
                }
                if (IsNipIniControlOn("OverrideBackgroundLaplacianStds", nipIniControls))
                {
                    m_Settings.m_OverrideBackgroundLaplacianStds = true;
                    foreach(NipChannel ch in m_NipFov.Channels)
                    { // ch
                        // The per-channel key is this prefix followed by ch.Code as formatted.
                        string name = string.Format("BackgroundLaplacianStd{0}", ch.Code);
                        temp = nipIniControls[name];
                        if (null != temp)
                        {
                            ch.m_BackgroundLaplacianStd = Convert.ToSingle(temp);
                        }
                    } // ch
                }
                if (IsNipIniControlOn("PurgeValidsFromColorOverlay", nipIniControls))
                {
                    m_Settings.m_PurgeValidsFromColorOverlay = true;
                }
                // Tri-state: 1 turns the option on, 0 turns it off, and a missing key or any other
                // number keeps the default.
                value = GetNipIniControlState("RefineCentroidsDuringConcatenation", nipIniControls);
                if (0 != value)
                {
                    // GetNipIniControlState returns -1 for an INI value of 0, so value == 1
                    // separates on from off.
                    m_Settings.m_RefineCentroidsDuringConcatenation = (value == 1) ? true : false;
                }
                value = GetNipIniControlState("RefineCentroidsDuringDetection", nipIniControls);
                if (0 != value)
                {
                    m_Settings.m_RefineCentroidsDuringDetection = (value == 1) ? true : false;
                }
                if (IsNipIniControlOn("RegisterColorOverlay", nipIniControls))
                {
                    m_Settings.m_RegisterColorOverlay = true;
                }
                temp = nipIniControls["ReporterStretchingMethod"];
                if (null != temp)
                {
                    m_Settings.m_ReporterStretchingMethod = Convert.ToInt32(temp);
                }
                if (IsNipIniControlOn("RestorePreRegCentroidsPreExport", nipIniControls))
                {
                    m_Settings.m_RestorePreRegCentroidsPreExport = true;
                }
                // ReverseRlfCodes
                if (IsNipIniControlOn("ReverseRlfCodes", nipIniControls))
                {
                    m_Settings.m_ReverseRlfCodes = true;
                }
                if (IsNipIniControlOn("SaveColorOverlayBackgrounds", nipIniControls))
                {
                    m_Settings.m_SaveColorOverlayBackgrounds = true;
                }
                if (IsNipIniControlOn("SaveSeparateChannelImages", nipIniControls))
                {
                    m_Settings.m_SaveSeparateChannelImages = true;
                }
                temp = nipIniControls["SpotPurgeRadiusMultiplier"];
                if (null != temp)
                {
					m_Settings.m_SpotPurgeRadiusMultiplier = Convert.ToSingle(temp);
                }
                temp = nipIniControls["SubtractGreenFromYellow"];
                if (null != temp)
                {
                    m_Settings.m_SubtractGreenFromYellow = Convert.ToInt32(temp);
                }
                temp = nipIniControls["SubtractGreenFromYellowSaveCentroids"];
                if (null != temp)
                {
                    m_Settings.m_SubtractGreenFromYellowSaveCentroids = Convert.ToInt32(temp);
                }
                temp = nipIniControls["SubtractGreenFromYellowSaveCorrMatrix"];
                if (null != temp)
                {
                    m_Settings.m_SubtractGreenFromYellowSaveCorrMatrix = Convert.ToInt32(temp);
                }
                temp = nipIniControls["SubtractGreenFromYellowCustomCentroids"];
                if (null != temp)
                {
                    m_Settings.m_SubtractGreenFromYellowCustomCentroids = Convert.ToInt32(temp);
                }
                temp = nipIniControls["SubtractGreenFromYellowCustomX"];
                if (null != temp)
                {
                    m_Settings.m_SubtractGreenFromYellowCustomX = Convert.ToSingle(temp);
                }
                temp = nipIniControls["SubtractGreenFromYellowCustomY"];
                if (null != temp)
                {
                    m_Settings.m_SubtractGreenFromYellowCustomY = Convert.ToSingle(temp);
                }
                if (IsNipIniControlOn("ValidateAllRecoveries", nipIniControls))
                {
                    m_Settings.m_ValidateAllRecoveries = true;
                }
                // ValidateAndGroupAllSpots
                if (IsNipIniControlOn("ValidateAndGroupAllSpots", nipIniControls))
                {
                    m_Settings.m_ValidateAndGroupAllSpots = true;
                }
            }
            catch (Exception e)
            {
                // punt
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                // Settings read before the bad value stay applied.
                return false;
            }
			return true;
		} // ApplyAlgorithmFlags

        /// <summary>
        /// Applies algorithm overrides from NanoAlgorithmOptions to initialized nanoscout parameters
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
		private bool ApplyAlgorithmOptions()
		{ // ApplyAlgorithmOptions
			// The INI flags run first, so the options below override the INI for any setting both
			// touch, such as FocusQualityMethod.
			bool bReturn = ApplyAlgorithmFlags();
			if (!bReturn)
			{
                // punt
				return false;
			}
			// Checked only after the INI pass, which does not use options.
			if( null == m_AlgorithmOptions )
			{ // null options
				m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), "Null NanoAlgorithmOptions object" );
				return false;
			} // null options
			// apply algorithm options overrides
            try
			{ // assign controls
				// Writes straight into m_Settings, so a failure part-way leaves the earlier
				// assignments in effect.
				m_Settings.m_ApplyBleedThroughFilter = Convert.ToBoolean( m_AlgorithmOptions.GetFilterBleedThrough() );
				m_Settings.m_MaxSegPerCh = m_AlgorithmOptions.GetMaxSegPerCh();
				m_Settings.m_SpotToSpotMin = m_AlgorithmOptions.GetSpotToSpotMin();
				m_Settings.m_SpotToSpotMax = m_AlgorithmOptions.GetSpotToSpotMax();
				m_Settings.m_UsePredefinedChannelTransforms = Convert.ToBoolean( m_AlgorithmOptions.GetUsePredefinedChannelTransforms() );
				// Keys are the base name plus ch.Code, and values go into arrays indexed by ch.ID.
				// ch.ID must fit those arrays.
				foreach( NipChannel ch  in m_NipFov.Channels )
				{ // ch
                    NanoParameter param;
					string mId = string.Format( "FiducialIntensityMin{0}", ch.Code );
					param = m_AlgorithmOptions.GetUserParameter( mId );
					if( null != param )
					{ // input control
						m_Settings.m_FiducialIntensityMin[ch.ID] = Convert.ToSingle( param.Value );
					} // input control
				} // ch
				foreach( NipChannel ch  in m_NipFov.Channels )
				{ // ch
                    NanoParameter param;
					string mId = string.Format( "FiducialIntensityMax{0}", ch.Code );
					param = m_AlgorithmOptions.GetUserParameter( mId );
					if( null != param )
					{ // input control
						m_Settings.m_FiducialIntensityMax[ch.ID] = Convert.ToSingle( param.Value );
					} // input control
				} // ch
                foreach (NipChannel ch in m_NipFov.Channels)
                { // ch
                    NanoParameter param;
                    string mId = string.Format("SpotIntensityMin{0}", ch.Code);
                    param = m_AlgorithmOptions.GetUserParameter(mId);
                    if (null != param)
                    { // input control
                        m_Settings.m_SpotIntensityMin[ch.ID] = Convert.ToSingle(param.Value);
                    } // input control
                } // ch
                float[,] bleedMap = m_AlgorithmOptions.GetBleedThroughMap();
                // Diagonal entries keep their defaults. bleedMap must be at least 4 x 4.
                for( int i  =0; i < 4; i++ )
				{ // i
					for( int j  =0; j < 4; j++ )
					{ // j
						if( i != j )
						{ // != diag
							m_Settings.m_BleedThroughMap[i,j] = bleedMap[i,j];
						} // != diag
					} // j
				} // i
				NIPParameterTags ptag;
				{ // reporter library path
					// reporter library filepath
					ptag = NIPParameterTags.ReporterLibraryFilepath; //..."ReporterLibraryPath"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{
						// An empty value clears the path instead of keeping the previous one.
						if (string.IsNullOrEmpty(val.Value))
						{
							m_Settings.m_ReporterLibraryFilePath = "";
						}
						else
						{
		                    m_Settings.m_ReporterLibraryFilePath = val.Value;
						}
					}
				} // reporter library path
				{ // color overlay extension
					// color overlay image format
					ptag = NIPParameterTags.ColorOverlayExtension; //..."ColorOverlayExtension"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{
	                    // True selects jpg, false png, for every overlay, dots and groups image
	                    // saved later.
	                    if (Convert.ToBoolean(val.Value))
	                    {
	                        m_Settings.m_ColorOverlayExtension = "jpg";
	                    }
	                    else
	                    {
	                        m_Settings.m_ColorOverlayExtension = "png";
	                    }
					}
				} // color overlay extension
				{ // filterfiduciallabels
					ptag = NIPParameterTags.FilterFiducialLabels; //..."FilterFiducialStrings"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_FilterFiducialStrings = Convert.ToBoolean( val.Value );
					} // val exists
				} // filterfiduciallabels
				{ // spot acceleration min
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						NanoParameter param;
						string mId = string.Format( "SpotAccelerationMin{0}", ch.Code );
						param = m_AlgorithmOptions.GetUserParameter( mId );
						if( null != param )
						{ // input control
							m_Settings.m_SpotAccelerationMins[ch.ID] = Convert.ToSingle( param.Value );
						} // input control
					} // ch
				} // spot acceleration min
				{ // add invalid spots im dots
					ptag = NIPParameterTags.AddInvalidSpotsToDotsImage; //..."AddInvalidSpotsToDotsImage";
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_AddInvalidSpotsToDotsImage = Convert.ToBoolean( val.Value );
					} // val exists
				} // add invalid spots im dots
				{ // spot intensity expected
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						NanoParameter param;
						string mId = string.Format( "SpotIntensityExpected{0}", ch.Code );
						param = m_AlgorithmOptions.GetUserParameter( mId );
						if( null != param )
						{ // input control
							m_Settings.m_SpotIntensityExpected[ch.ID] = Convert.ToSingle( param.Value );
						} // input control
					} // ch
				} // spot intensity expected
				{ // purge invalids from overlay
					ptag = NIPParameterTags.PurgeInvalidsFromColorOverlay; //..."PurgeInvalidsFromColorOverlay";
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_PurgeInvalidsFromColorOverlay = Convert.ToBoolean( val.Value );
					} // val exists
				} // purge invalids from overlay
				{ // add invalid reps to groups image
					ptag = NIPParameterTags.AddInvalidRepsToGroupsImage; //..."AddInvalidRepsToGroupsImage"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_AddInvalidRepsToGroupsImage = Convert.ToBoolean( val.Value );
					} // val exists
				} // add invalid reps to groups image
				{ // second degree rlf recovery
					ptag = NIPParameterTags.Apply2ndDegreeRlfRecovery; //..."Apply2ndDegreeRlfRecovery"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_Apply2ndDegreeRlfRecovery = Convert.ToBoolean(val.Value);
					} // val exists
				} // second degree rlf recovery
				{ // bridge adjacent dim spots
					ptag = NIPParameterTags.BridgeDimSpots; //..."BridgeDimSpots"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_BridgeDimSpots = Convert.ToBoolean( val.Value );
					} // val exists
				} // bridge adjacent dim spots
				{ // pull apart elongated reps
					ptag = NIPParameterTags.FavorWellStretchedReps; //..."FavorWellStretchedReps"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_FavorWellStretchedReps = Convert.ToBoolean( val.Value );
					} // val exists
				} // pull apart elongated reps
				{ // field of view orientation
					ptag = NIPParameterTags.FieldOfViewOrientation; // "FieldOfViewOrientation"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						// Truncates to an integer, wraps with % 360, then snaps to a multiple of
						// 90. Examples: 44 → 0, 45 → 90, 314 → 270, 315 → 0. A negative angle
						// stays negative after % and maps to 0.
						long vi = (int)(double)Convert.ToSingle( val.Value ) % 360;
						if (vi < 45)
						{
							m_Settings.m_ReporterOrientationBasic = 0;
						}
						else if (vi < 135)
						{
							m_Settings.m_ReporterOrientationBasic = 90;
						}
						else if (vi < 225)
						{
							m_Settings.m_ReporterOrientationBasic = 180;
						}
						else if (vi < 315)
						{
							m_Settings.m_ReporterOrientationBasic = 270;
						}
						else
						{
							m_Settings.m_ReporterOrientationBasic = 0;
						}
					} // val exists
				} // field of view orientation
				{ // 12-bit mode
					ptag = NIPParameterTags.OperateIn12bitMode; //..."OperateIn12bitMode"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						// When set, InitializeFOV rescales every pixel through
						// DownSample16to12bit.
						m_Settings.m_DownSample16to12bit = Convert.ToBoolean( val.Value );
					} // val exists
				} // 12-bit mode
				{ // dc filter
					ptag = NIPParameterTags.RemovalDCFilter; //..."RemovalDCFilter"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						// This DC value, times 16, is added before DownSample16to12bit divides by
						// 16.
						m_Settings.m_DownSampleFinalDC = Convert.ToSingle( val.Value );
					} // val exists
				} // dc filter
				{ // background intensity min
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						string mId = string.Format( "BackgroundIntensityAvg_Min{0}", ch.Code );
						NanoParameter val = m_AlgorithmOptions.GetUserParameter( mId );
						if( null != val )
						{ // dump it
	                        m_Settings.m_BackgroundIntensityMin[ch.ID] = Convert.ToSingle(val.Value);
						} // dump it
					} // ch
				} // background intensity min
				{ // background intensity max
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						string mId = string.Format( "BackgroundIntensityAvg_Max{0}", ch.Code );
						NanoParameter val = m_AlgorithmOptions.GetUserParameter( mId );
						if( null != val )
						{ // dump it
						    m_Settings.m_BackgroundIntensityMax[ch.ID] = Convert.ToSingle(val.Value);
						} // dump it
					} // ch
				} // background intensity max
				{ // electrons per intensity
					ptag = NIPParameterTags.ElectronsPerIntensity; // "ElectronsPerIntensity"
					NanoParameter val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // dump it
						m_Settings.m_ElectronsPerADU = Convert.ToSingle( val.Value );
					} // dump it
				} // electrons per intensity
				{ // arbitrary illumination max
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						string mId = string.Format( "ArbitraryIlluminationMultiplier{0}", ch.Code );
						NanoParameter val = m_AlgorithmOptions.GetUserParameter( mId );
						if( null != val )
						{ // dump it
	                        m_Settings.m_ArbitraryIlluminationMultiplier[ch.ID] = Convert.ToSingle(val.Value);
						} // dump it
					} // ch
				} // arbitrary illumination max
				{ // focusaction
					// get FocusActions
					string fatag = ScanInputTags.FocusAction.ToString();
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						NanoParameter ipm;
						// The focus action comes from each channel's image metadata, not from the
						// options.
						ipm = NanoParameter.GetParameter( fatag, (ArrayList)ch.ImageOriginal.MetaData.NanoParameters );
						if (ipm != null)
						{ // focus action
							ch.m_FocusAction = (NanoFocusAction)Convert.ToInt32( ipm.Value );
						} // focus action
					} // ch
				} // focusaction
				{ // exposuretime
					string fatag = ScanInputTags.ChannelExposureTime.ToString();
					// bExpose stays true only if every channel's metadata carries an exposure
					// time.
					bool bExpose = true;
					try
					{ // exposure query
						foreach( NipChannel ch  in m_NipFov.Channels )
						{ // ch
							NanoParameter ipm = NanoParameter.GetParameter( fatag, (ArrayList)ch.ImageOriginal.MetaData.NanoParameters );
							// Times already copied for earlier channels stay; the user values
							// below then replace all of them.
							if( null == ipm )
							{ // incomplete set
								bExpose = false;
								break;
							} // incomplete set
							int index = ch.ID;
							m_Settings.m_ExposureTime[index] = Convert.ToSingle( ipm.Value );
						} // ch
					} // exposure query
					catch( Exception )
					{ // punt
						bExpose = false;
					} // punt
					ptag = NIPParameterTags.ApplyUserExposureTimes; // "ApplyUserExposureTimes"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_ApplyUserExposureTimes = Convert.ToBoolean( val.Value );
					} // val exists
					// parse parameter's exposure value into a stack
					if( m_Settings.m_ApplyUserExposureTimes || !bExpose )
					{ // CONSTANT exposure time: use for all images
						// User exposure times are required when requested or when any metadata
						// time is missing. A missing ExposureTime key fails initialisation.
						foreach( NipChannel ch  in m_NipFov.Channels )
						{ // ch
							string mId = string.Format( "ExposureTime{0}", ch.Code );
							val = m_AlgorithmOptions.GetUserParameter( mId );
							if( null == val )
							{ // incomplete column
								m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), "Incomplete set of Exposure Times Acquired" );
								return false;
							} // incomplete column
							int index = ch.ID;
							m_Settings.m_ExposureTime[index] = Convert.ToSingle( val.Value );
						} // ch
					} // CONSTANT exposure time: use for all images
				} // exposuretime
				{ // focus ff E intensity
					foreach( NipChannel ch  in m_NipFov.Channels )
					{ // ch
						NanoParameter val;
						string mId = string.Format( "FiducialIntensityExpected{0}", ch.Code );
						val = m_AlgorithmOptions.GetUserParameter( mId );
						if( null != val )
						{
							int index = ch.ID;
							m_Settings.m_FiducialIntensityAvg[index] = Convert.ToSingle( val.Value );
						} // val null
					} // ch
				} // focus ff E intensity
				{ // fiduciaIntensityMinRelation
					ptag = NIPParameterTags.FiduciaIntensityMinRelation; // "FiduciaIntensityMinRelation"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						// An unparsable value is swallowed and the previous relation stays.
						try
						{ // convert
							m_Settings.m_FiducialIntensityMinRelation = (NIPIntensityRelation)Convert.ToInt32( val.Value );
						} // convert
						catch( Exception )
						{ // keep prior relation
						} // keep prior relation
					} // val exists
				} // fiduciaIntensityMinRelation
				{ // fiduciaIntensityMaxRelation
					ptag = NIPParameterTags.FiduciaIntensityMaxRelation; // "FiduciaIntensityMaxRelation"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						try
						{ // convert
							m_Settings.m_FiducialIntensityMaxRelation = (NIPIntensityRelation)Convert.ToInt32( val.Value );
						} // convert
						catch( Exception )
						{ // keep prior relation
						} // keep prior relation
					} // val exists
				} // fiduciaIntensityMaxRelation
				{ // fiduciaIntensityExpectedMetric
					ptag = NIPParameterTags.FiduciaIntensityExpectedMetric; // "FiduciaIntensityExpectedMetric"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						try
						{ // converttry
	                        m_Settings.m_FiducialIntensityExpectedMetric = (NIPIntensityMetric)Convert.ToInt32(val.Value);
							// default to ratiometric test if metric = pepms and user has not overriden
							if (m_Settings.m_FiducialIntensityExpectedMetric == NIPIntensityMetric.PEPMS
								&& !m_Settings.m_FilterFiducialIntensityRatiosUserDefined)
							{
								// PEPMS turns the ratio test on unless
								// FilterFiducialIntensityRatios was given in the INI.
								m_Settings.m_FilterFiducialIntensityRatios = true;
							}
						} // converttry
						catch( Exception )
						{ // keep prior metric
						} // keep prior metric
					} // val exists
				} // fiduciaIntensityExpectedMetric
				{ // SpotIntensityMinRelation
					ptag = NIPParameterTags.SpotIntensityMinRelation; // "SpotIntensityMinRelation"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						try
						{ // converttry
							m_Settings.m_SpotIntensityMinRelation = (NIPIntensityRelation)Convert.ToInt32( val.Value );
						} // converttry
						catch( Exception )
						{ // keep prior relation
						} // keep prior relation
					} // val exists
				} // SpotIntensityMinRelation
				{ // SpotIntensityMaxRelation
					ptag = NIPParameterTags.SpotIntensityMaxRelation; // "SpotIntensityMaxRelation"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						try
						{ // converttry
							m_Settings.m_SpotIntensityMaxRelation = (NIPIntensityRelation)Convert.ToInt32( val.Value );
						} // converttry
						catch( Exception )
						{ // keep prior relation
						} // keep prior relation
					} // val exists
				} // SpotIntensityMaxRelation
				{ // SpotIntensityExpectedMetric
					ptag = NIPParameterTags.SpotIntensityExpectedMetric; // "SpotIntensityExpectedMetric"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						try
						{ // converttry
							m_Settings.m_SpotIntensityExpectedMetric = (NIPIntensityMetric)Convert.ToInt32( val.Value );
						} // converttry
						catch( Exception )
						{ // keep prior metric
						} // keep prior metric
					} // val exists
				} // SpotIntensityExpectedMetric
				{ // fid localization homogeneity thresh
					ptag = NIPParameterTags.FidLocalizationPopAvgThres; // "FidLocalizationPopAvgThres"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_FidLocalizationPopAvgThres = Convert.ToSingle( val.Value );
					} // val exists
				} // fid localization homogeneity thresh
				{ // fid NIR Pct Avg homogeneity thresh
					ptag = NIPParameterTags.FidNIRPctAvgDevThres; // "FidNIRPctAvgDevThres"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_FidNIRPctAvgDevThres = Convert.ToSingle( val.Value );
					} // val exists
				} // fid NIR Pct Avg homogeneity thresh
				{ // fid NIR Pct Std homogeneity thresh
					ptag = NIPParameterTags.FidNIRPctStdDevThres; // "FidNIRPctStdDevThres"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_FidNIRPctStdDevThres = Convert.ToSingle( val.Value );
					} // val exists
				} // fid NIR Pct Std homogeneity thresh
				{ // focus quality method
					ptag = NIPParameterTags.FocusQualityMethod; // "FocusQualityMethod"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_FocusQualityMethod = Convert.ToInt32( val.Value );
					} // val exists
				} // focus quality method
				{ // unstretched stretched thresh
					ptag = NIPParameterTags.UnstretchedThres; // "UnstretchedThres"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_UnstretchedThres = Convert.ToSingle( val.Value );
					} // val exists
				} // unstretched stretched thresh
				{ // understretched spot to spot dist thresh
					ptag = NIPParameterTags.UnderstretchedThresh; // "UnderstretchedThresh"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_UnderstretchedThres = Convert.ToSingle( val.Value );
					} // val exists
				} // understretched spot to spot dist thresh
				{ // expected spot to spot dist
					ptag = NIPParameterTags.SpotToSpotExp; // "SpotToSpotExp"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_SpotToSpotExp = Convert.ToSingle( val.Value );
					} // val exists
				} // expected spot to spot dist
				{ // SubtractGreenFromYellowScale
					ptag = NIPParameterTags.SubtractGreenFromYellowScale; // "SubtractGreenFromYellowScale"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
						m_Settings.m_SubtractGreenFromYellowScale = Convert.ToSingle( val.Value );
					} // val exists
				} // SubtractGreenFromYellowScale
	            { // areaminthresh
	                foreach (NipChannel ch in m_NipFov.Channels)
	                { // ch
	                    string mId = string.Format("SpotAreaMin{0}", ch.Code);
	                    NanoParameter val = m_AlgorithmOptions.GetUserParameter(mId);
	                    if (val != null)
	                    { // val exists
	                        m_Settings.m_SpotAreaMin[ch.ID] = Convert.ToInt32(val.Value);
	                    } // val exists
	                } // ch
	            } // areaminthresh
				{ // FidFubarRadius
					ptag = NIPParameterTags.FidFubarRadius; // "FidFubarRadius"
					NanoParameter val;
					val = m_AlgorithmOptions.GetUserParameter( ptag.ToString() );
					if( null != val )
					{ // val exists
                        m_Settings.m_FidFubarRadius = Convert.ToSingle(val.Value);
					} // val exists
				} // FidFubarRadius
	            { // classify unionized reps
	                ptag = NIPParameterTags.ClassifyAngledGroups; // "ClassifyAngledGroups"
	                NanoParameter val;
	                val = m_AlgorithmOptions.GetUserParameter(ptag.ToString());
	                if (null != val)
	                { // val exists
	                    bool on = Convert.ToBoolean(val.Value);
	                    // Stored as an int flag, 1 or 0.
	                    m_Settings.m_ClassifyAngledGroups = (on) ? 1 : 0;
	                } // val exists
	            } // classify unionized reps
				// Logged after all overrides, so the log shows the values actually in effect.
				if (m_Settings.m_LogInitializationEvents)
				{
					object[] arr = new object[] { };
					LogString(string.Format("Initialization values:", arr));
					LogString(string.Format("SpotToSpotMin={0}", m_Settings.m_SpotToSpotMin));
					LogString(string.Format("SpotToSpotMax={0}", m_Settings.m_SpotToSpotMax));
					LogString(string.Format("MaxSegPerCh={0}", m_Settings.m_MaxSegPerCh));
					LogString(string.Format("ReporterLibraryFilePath={0}", m_Settings.m_ReporterLibraryFilePath));
					LogString(string.Format("NSpotType={0}", m_Settings.m_NSpotType));
					LogString(string.Format("ReporterOrientation={0}", m_Settings.m_ReporterOrientation));
					LogString(string.Format("ReporterOrientationBasic={0}", m_Settings.m_ReporterOrientationBasic));
					LogString(string.Format("FocusQualityMethod={0}", m_Settings.m_FocusQualityMethod));
				}
			} // assign controls
			catch( Exception e )
			{ // punt
				m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), e.Message );
				return false;
			} // punt
			// apply relations
			return ApplyAlgorithmOptionRelationships();
		} // ApplyAlgorithmOptions

        /// <summary>
        /// Applies relative intensity relations to the initialized nanoscout parameters
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
		private bool ApplyAlgorithmOptionRelationships()
		{ // ApplyAlgorithmOptionRelationships
            // Rewrites several settings in place (EPMS conversion, percent to absolute), so
            // running it twice on the same settings would scale them again. m_RegistrationKey must
            // already be set by ReadRegistry.
            float correction = (float)m_RegistrationKey.FocusFieldIntensityMultiplier;
            // A negative multiplier becomes 0, which zeroes the expected intensity of
            // focus-reference channels below.
            float enhance = (correction >= 0d) ? correction : 0f;
            // do not split merged spots for this segmentation setting
            if( 42 == m_Settings.m_MaxSegPerCh )
            { // algo
                // This segmentation setting turns off merged-spot splitting.
                m_Settings.m_SplitMergedSpots = false;
            } // algo
			// convert ADU to EPMs
			if (m_Settings.m_FiducialIntensityExpectedMetric == NIPIntensityMetric.PEPMS)
			{
				// value = multiplier * exposure * value / electrons-per-ADU, per channel. Example:
				// 1 * 100 * 500 / 2 = 25000. The multiplier and exposure arrays must be at least
				// as long as data.
				float[] data = m_Settings.m_FiducialIntensityAvg;
				int nData = data.Length;
				while( nData != 0 )
				{ // ADU 2 EPMS
					nData--;
					data[nData] = (float)( m_Settings.m_ArbitraryIlluminationMultiplier[nData] *
						m_Settings.m_ExposureTime[nData] * data[nData] / m_Settings.m_ElectronsPerADU );
				} // ADU 2 EPMS
			}
			if (m_Settings.m_SpotIntensityExpectedMetric == NIPIntensityMetric.PEPMS)
			{
				float[] data = m_Settings.m_SpotIntensityExpected;
				int nData = data.Length;
				while( nData != 0 )
				{ // ADU 2 EPMS
					nData--;
					data[nData] = (float)(m_Settings.m_ArbitraryIlluminationMultiplier[nData] *
						m_Settings.m_ExposureTime[nData] * data[nData] / m_Settings.m_ElectronsPerADU );
				} // ADU 2 EPMS
			}
			// increment the expected fid intensities for focused images
			foreach (NipChannel ch in m_NipFov.Channels)
			{
				// Any non-zero focus action scales that channel's expected fiducial intensity by
				// enhance.
				if (0 != (int)ch.m_FocusAction)
				{ // focus reference
                    m_Settings.m_FiducialIntensityAvg[ch.ID] *= enhance;
				} // focus reference
			}
			// Apply Fid Intensity Relation: Min
            NipSettings settings = m_Settings;

			// Percent min is a fraction below the expected value, floored at 0. Example: expected
			// 1000, min 0.3 gives 700; a fraction above 1 gives 0.
			if (settings.m_FiducialIntensityMinRelation == NIPIntensityRelation.Percent)
			{ // fid min value relativity
				float[] min = settings.m_FiducialIntensityMin;
				int count = min.Length;
				if( 0 != count )
				{ // set min values
					float[] fidExp = settings.m_FiducialIntensityAvg;
					while( 0 != count )
					{ // set min values
						count--;
						float fidValue = fidExp[count];
						double scalar = (1d - min[count]) * fidValue;
						scalar = ( 0d < scalar ) ? scalar : 0d;
						min[count] = (float)scalar;
					} // set min values
				} // set min values
			} // fid min value relativity
			// Apply Fid Intensity Relation: Max
			NIPIntensityRelation intensityRelation = settings.m_FiducialIntensityMaxRelation;
			// Percent max is a fraction above the expected value, capped at 4095. Example:
			// expected 1000, max 0.5 gives 1500.
			if ( intensityRelation == NIPIntensityRelation.Percent )
			{ // fid max value relativity
				float[] max = settings.m_FiducialIntensityMax;
				int count = max.Length;
				if( 0 != count )
				{ // set max values
					float[] fidExp = settings.m_FiducialIntensityAvg;
					while( 0 != count )
					{ // set max values
						count--;
						float fidValue = fidExp[count];
						double scalar = (1d + max[count]) * (double)fidValue;
						scalar = ( 4095d > scalar ) ? scalar : 4095d;
						max[count] = (float)scalar;
					} // set max values
				} // set max values
			} // fid max value relativity
			else if ( intensityRelation != NIPIntensityRelation.StandardDeviations )
			{ // absolute values
				// Absolute limits follow the same focus scaling as the expected value.
				// StandardDeviations limits are left as given.
				foreach(NipChannel ch  in m_NipFov.Channels )
				{ // ch
					if( 0 != (int)ch.m_FocusAction )
					{ // focus reference
                        m_Settings.m_FiducialIntensityMin[ch.ID] *= enhance;
                        m_Settings.m_FiducialIntensityMax[ch.ID] *= enhance;
					} // focus reference
				} // ch
			} // absolute values
			// Apply Spot Intensity
			settings = m_Settings;
			// Spot limits are taken relative to the expected fiducial intensity, not to
			// SpotIntensityExpected.
			if (settings.m_SpotIntensityMinRelation == NIPIntensityRelation.Percent)
			{ // spot min value relativity
				float[] min = settings.m_SpotIntensityMin;
				int count = min.Length;
				if( 0 != count )
				{ // set min values
					float[] fidExp = settings.m_FiducialIntensityAvg;
					while( 0 != count )
					{ // set min values
						count--;
						float fidValue = fidExp[count];
						double scalar = (1d - min[count]) * (double)fidValue;
						scalar = ( 0d < scalar ) ? scalar : 0d;
						min[count] = (float)scalar;
					} // set min values
				} // set min values
			} // spot min value relativity
			NIPIntensityRelation spotMax = settings.m_SpotIntensityMaxRelation;
			// Same rule as the fiducial max, capped at 4095.
			if (spotMax == NIPIntensityRelation.Percent)
			{ // spot max value relativity
				int count = settings.m_SpotIntensityMin.Length;
				if (0 != count)
				{ // set max values
					float[] fidExp = settings.m_FiducialIntensityAvg;
					float[] max = settings.m_SpotIntensityMax;
					while (0 != count)
					{ // set max values
						count--;
						float fidValue = fidExp[count];
						float imgVal = max[count];
						double scalar = (1 + (double)imgVal) * (double)fidValue;
						scalar = ( 4095d > scalar ) ? scalar : 4095d;
						max[count] = (float)scalar;
					} // set max values
				} // set max values
			} // spot max value relativity
			return true;
		} // ApplyAlgorithmOptionRelationships

        /// <summary>
        /// Applies a separable minimum filter to a 16-bit image and
        /// replicates the filtered values into the margins
        /// </summary>
        /// <param name="image"></param>
        /// <param name="filterWidth"></param>
        /// <returns></returns>
        private unsafe SafeIplImage ApplyMinFilter(SafeIplImage image, int filterWidth)
		{
			// A separable square min filter: a vertical pass, then a horizontal pass, each over
			// 2*filterWidth+1 pixels. Example: filterWidth 2 gives the minimum of a 5 x 5 window.
			// Expects a 16-bit single-channel image larger than 2*filterWidth in both directions.
			// The caller owns the result.
			SafeIplImage dstImg = SafeIplImage.CreateNew(image, image.depth, 1);
			// A one-row scratch lets the horizontal pass read unmodified values while writing back
			// into the same row.
			SafeIplImage rowImg = SafeIplImage.CreateNew(image.width, 1, image.depth, 1);
			int nData = image.height;
			int w = image.width;
			//
			ushort* pImg = (ushort*)image.imageData;
			ushort* pDst = (ushort*)dstImg.imageData;
			ushort* pRowImg = (ushort*)rowImg.imageData;
			// along columns
			int numRows = nData - filterWidth * 2;
			// Only rows whose full vertical window fits are filtered. Example: height 100,
			// filterWidth 3 gives rows 3..96.
			for( int width  = 0; width < w; width++)
			{ // width
				// for the current pixel (x, y) output the minimum of (x, y - filterWidth) to (x, y + filterWidth)
				for( int height = filterWidth; height < filterWidth + numRows; height++)
				{ // filtered rows
					// Starts at the 16-bit maximum so any sample replaces it.
					ushort wVal = 65535;
					for( int count = -filterWidth; count <= filterWidth; ++count)
					{ // count
						ushort temp = pImg[(height + count) * w + width];
						// keep minimum in scan
						wVal = ( temp < wVal ) ? temp : wVal;
					} // count
					pDst[height * w + width] = wVal;
				} // filtered rows
			} // width
			// replicate first and last filtered rows into the margins
			for( int margin = 0; margin < filterWidth; margin++)
			{ // margin
				for( int x = 0; x < w; x++)
				{ // x
					// Top margin rows copy the first fully filtered row, so no row is left unset.
					pDst[margin * w + x] = pDst[filterWidth * w + x];
				} // x
			} // margin
			for( int margin = 0; margin < filterWidth; margin++)
			{ // margin
				int lastRow = filterWidth + numRows - 1;
				for( int x = 0; x < w; x++)
				{ // x
					// Bottom margin rows copy the last fully filtered row.
					pDst[(filterWidth + numRows + margin) * w + x] = pDst[lastRow * w + x];
				} // x
			} // margin
			// across rows
			int iRow1 = w - filterWidth * 2;
			// The horizontal pass runs after the margins are filled, so margin rows are filtered
			// horizontally too.
			for( int height = 0; height < nData; height++)
			{ // height
				ushort* pRow = pDst + height * w;
				for( int x = filterWidth; x < filterWidth + iRow1; x++)
				{ // x
					ushort wVal = 65535;
					for( int count = -filterWidth; count <= filterWidth; ++count)
					{ // count
						ushort temp = pRow[x + count];
						// for this index, maintain minimum
						wVal = ( temp < wVal ) ? temp : wVal;
					} // count
					// Results are staged in pRowImg because pRow is still being read.
					pRowImg[x] = wVal;
				} // x
				// copy leading margin
				for( int x = 0; x < filterWidth; x++)
				{ // x
					// Edge columns copy the nearest fully filtered column, matching the vertical
					// margins.
					pRow[x] = pRowImg[filterWidth];
				} // x
				// copy band
				for( int x = filterWidth; x < filterWidth + iRow1; x++)
				{ // x
					pRow[x] = pRowImg[x];
				} // x
				// copy trailing margin
				ushort last = pRowImg[filterWidth + iRow1 - 1];
				for( int x = 0; x < filterWidth; x++)
				{ // x
					pRow[filterWidth + iRow1 + x] = last;
				} // x
			} // height
			rowImg.Close();
			return dstImg;
		} // ApplyMinFilter

        /// <summary>
        /// Checks that the normalized fiducial spot intensities are within
        /// tolerance of the expected ratios
        /// </summary>
        /// <param name="fidSpots"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool AssertFiducialIntensityRatios(NipSpot[] fidSpots, float tolerance)
        {
            float sum = 0f;
            // Reads exactly four spots, so fidSpots must hold at least four.
            for (int i = 0; i < 4; i++)
            { // i
                sum = (float)((double)(float)fidSpots[i].GetIntensityBS() + (double)sum);
            } // i
            // A zero or negative total fails here instead of being divided by.
            if (sum < float.Epsilon)
            {
                return false;
            }
            for (int i = 0; i < 4; i++)
            { // i
                float ratio = (float)((double)(float)fidSpots[i].GetIntensityBS() / (double)sum);
                float expected = m_Settings.m_FiducialIntensityRatio[i];
                // Each spot's share of the total must be within ±tolerance of its expected ratio.
                // Example: expected 0.25, tolerance 0.05 accepts 0.20..0.30.
                if (ratio > (double)expected + (double)tolerance || ratio < (double)expected - (double)tolerance)
                {
                    return false;
                }
            } // i
            return true;
        }

        /// <summary>
        /// Determines the output directory and file prefix from the image name
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
		private bool DetermineOutputFilepath(NanoAnalysisArgs args)
		{
			try
			{ // standard expressions
				Match rt;
                // The name must be 8 digits, '_', text without underscores, '_L' and digits, '_F'
                // and digits, in any case. Example: "12345678_Run1_L2_F17" gives
                // <ResultsPath>\12345678\Run1_L2 and the prefix "...\12345678_Run1_L2_F17_".
                rt = Regex.Match(args.ImageName, @"^(\d{8})_([^_]+_L\d+)_F(\d+)$", RegexOptions.IgnoreCase);
				if( rt.Success )
				{ // Standard
					string resDir = string.Format("{0}\\{1}\\{2}", args.ResultsPath, rt.Groups[1].Value, rt.Groups[2].Value);
					DirectoryInfo di = new DirectoryInfo(resDir);
					if (!di.Exists)
					{ // !exists
						// Also creates any missing parent directories.
						di.Create();
					} // !exists
					// create csv name
					m_Settings.m_OutputPathFilePrefix = string.Format("{0}\\{1}_", resDir, args.ImageName);
					return true;
				} // Standard
				m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), "Invalid image-name format" );
				return false;
			} // standard expressions
			catch( Exception e )
			{ // format
				m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), e.Message );
				return false;
			} // format
		} // DetermineOutputFilepath
        /// <summary>
        /// Tag an FOV that exhibits an epi-illumination intensity that compromises
        /// the feasibility of tag detection
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
		private bool EvaluateAimObserved(NipFOV fov)
		{
			// fiducial and channel counts
			int nFid = fov.Fiducials.Count;
			// Recomputes per-channel fiducial statistics, AIM ratios, initial pixel shifts and
			// localisation spreads. With no fiducials the per-channel values stay at the zeros set
			// below.
			int nCh = fov.Channels.Count;
			IncStat[] dist = new IncStat[nCh];
			IncStat preDist = new IncStat();
			IncStat intDist = new IncStat();
			IncStat ratDist = new IncStat();
			IncStat irDist = new IncStat();
			float[][] distrib = new float[nCh][];
			float[] avg = new float[nCh];
			float[] median = new float[nCh];
			for(int j = 0; j < nCh; j++)
			{ // nCh
				// Reset first so an FOV without fiducials reports zeros rather than values left
				// from an earlier FOV.
				m_Settings.m_AIMObserved[j] = 0;
				dist[j] = new IncStat();
				distrib[j] = new float[nFid];
                m_Settings.m_PixelShiftInitialDx[j] = 0f;
                m_Settings.m_PixelShiftInitialDy[j] = 0f;
			} // nCh
			if (nFid > 0)
			{ // there are fids to study
                float dist2;
				// re-extract spot data
				for( int fid = 0; fid < nFid; fid++)
				{ // fid
					// extract fid object
					NipFid nfid = (NipFid)m_NipFov.Fiducials[fid];
					// update spot-to-spot distance stats
                    dist2 = GetMaxSpotDistanceSquared(nfid.m_Spots, false);
					// The spread of one fiducial's spots after registration.
					nfid.m_MaxInterSpotDistSq = dist2;
					if (dist2 > 0f)
					{ // make sure we dont NaN
						intDist.Include(Math.Sqrt(dist2));
					}
					else
					{ // placeholder
						intDist.Include(0);
					} // placeholder
					// update defocus score
                    dist2 = GetMaxSpotDistanceSquared(nfid.m_Spots, true);
					if (dist2 > 0f)
					{ // make sure we dont NaN
						preDist.Include(Math.Sqrt(dist2));
					}
					else
					{ // placeholder
						preDist.Include(0);
					} // placeholder
					// extract initial pixel shifts
                    NanoCoordinate centroid = new NanoCoordinate();
                    // Each channel adds its spot's pre-registration position minus this centroid.
                    // The sums are divided by the fiducial count after the loop.
                    NipFidFinder.CalcCentroid(nfid, centroid, true);
					for( int ch = 0; ch < nCh; ch++)
					{ // ch
						// Fiducial spots are indexed by channel: one spot per channel.
						NipSpot spot = nfid.m_Spots[ch];
						// spot ibs
						float val = (float)spot.GetIntensityBS();
						dist[ch].Include(val);
						// populate sortable surrogate
						distrib[ch][fid] = val;
						// accumulate intial pixel shift
						double dx = m_Settings.m_PixelShiftInitialDx[ch];
                        double dist1 = spot.GetPreRegCentroidX();
						m_Settings.m_PixelShiftInitialDx[ch] = (float)(dist1 - (float)centroid.X + dx);
						double dy = m_Settings.m_PixelShiftInitialDy[ch];
                        double dist0 = spot.GetPreRegCentroidY();
						m_Settings.m_PixelShiftInitialDy[ch] = (float)(dist0 - (float)centroid.Y + dy);
					} // ch
					// study fiducial homogeneity
					ratDist.Include(nfid.m_NormIbsRatio_Avg - 1.0);
					// Squared here and averaged as a variance; the square root is taken after
					// averaging.
					double stdRatio = nfid.m_NormIbsRatio_Std;
					irDist.Include(stdRatio * stdRatio);
				} // end of fid
				// extract fid stats per channel
				for( int ch = 0; ch < nCh; ch++)
				{ // ch
					avg[ch] = (float)dist[ch].ToAvg();
					float std = (float)dist[ch].ToStd();
					// average initial pixel shifts
					m_Settings.m_PixelShiftInitialDx[ch] = (float)((double)m_Settings.m_PixelShiftInitialDx[ch] / (float)nFid);
					m_Settings.m_PixelShiftInitialDy[ch] = (float)((double)m_Settings.m_PixelShiftInitialDy[ch] / (float)nFid);
					m_Settings.m_FiducialIntensityAvgObs[ch] = avg[ch];
					m_Settings.m_FiducialIntensityStdObs[ch] = std;
					// With more than five fiducials the median replaces the mean, so a few
					// outliers do not move AIM. Example: with 7 fiducials, the sorted element at
					// index 3.
					if( nFid > 5 )
					{ // sufficient support in distribution
						Array.Sort( distrib[ch] );
						median[ch] = distrib[ch][nFid / 2];
						m_Settings.m_AIMObserved[ch] = (float)((double)median[ch] / (double)m_Settings.m_FiducialIntensityAvg[ch]);
					} // sufficient support in distribution
					else
					{ // insufficient support
						m_Settings.m_AIMObserved[ch] = (float)( (double)avg[ch] / (double)m_Settings.m_FiducialIntensityAvg[ch] );
						median[ch] = avg[ch];
					} // insufficient support
					// median / exposure * electrons-per-ADU. Example: 500 / 100 * 2 = 10.
					m_Settings.m_FidEPMS[ch] = (float)((double)median[ch] / (double)m_Settings.m_ExposureTime[ch] * m_Settings.m_ElectronsPerADU);
				} // ch
				// calc intra-field variance
				m_Settings.m_FidPreLocalizationPopAvg = (float)preDist.ToAvg();
                NipSettings settings = m_Settings;
                float num = (float)intDist.ToAvg();
				settings.m_FidLocalizationPopAvg = num;
				// A large mean spread marks the FOV unregistered, unless predefined channel
				// transforms are in use.
				if( (num > settings.m_FidLocalizationPopAvgThres) && !settings.m_UsePredefinedChannelTransforms)
				{ // spots collapsed onto one another
					m_NipFov.Registered = false;
				} // spots collapsed onto one another
				m_Settings.m_FidNIRPctAvgDevPopAvg = (float)ratDist.ToAvg();
				float temp = (float)irDist.ToAvg();
				m_Settings.m_FidNIRPctStdDevPopAvg = temp;
				if ( temp > 0f)
				{ // std from variance
					m_Settings.m_FidNIRPctStdDevPopAvg = (float)Math.Sqrt(temp);
				}
			} // there are fids to study
			// The header and data lines are built in parallel so their columns line up.
			if (m_Settings.m_LogTransforms)
			{ // log initial pixel shifts
				object[] arrI = new object[] { };
				string temp = string.Format("FidInputPixelShift", arrI);
				string data = string.Copy(temp);
				for (int i = 0; i < nCh; i++)
				{ // i
					temp += string.Format(",dx{0}", (ChannelCode)i);
					data += string.Format(",{0}", m_Settings.m_PixelShiftInitialDx[i]);
				} // i
				for (int i = 0; i < nCh; i++)
				{ // i
					temp += string.Format("dy{0}", (ChannelCode)i);
					data += string.Format(",{0}", m_Settings.m_PixelShiftInitialDy[i]);
				} // i
				arrI = new object[] { };
				temp += string.Format(",FidPreLoc,FidLoc", arrI);
				NipSettings ipm = m_Settings;
				data += string.Format(",{0},{1}", ipm.m_FidPreLocalizationPopAvg, ipm.m_FidLocalizationPopAvg);
				// log data
				LogString(temp);
				LogString(data);
			} // log initial pixel shifts
			return true;
		} // EvaluateAimObserved

        /// <summary>
        /// Returns a path that refers to the code's invocation directory
        /// </summary>
        /// <returns></returns>
        private string GetAssemblyDirectory()
        {
            // The executing assembly's folder, so the INI is found beside the DLL whatever the
            // current directory is.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        /// <summary>
        /// Gets executing assembly version number
        /// </summary>
        /// <returns></returns>
        private Version GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
        /// <summary>
        /// Helper function to acquire image lease
        /// </summary>
        /// <returns></returns>
        private NanoMemoryLease GetMemoryLease()
        {
            int nMB = m_Settings.m_MinStartingMemoryMB;
            // Asks the shared bank for m_MinStartingMemoryMB. LocateSpots then reduces the lease
            // after each channel.
            return m_MemoryBank.GetLease(nMB, false, true);
        }
        /// <summary>
        /// Retrieves integer control state
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nipIniControls"></param>
        /// <returns></returns>
        private int GetNipIniControlState(string name, SortedList nipIniControls)
        {
            // Returns 1 for "1", -1 for "0", and 0 when absent or any other integer. Non-integer
            // text throws.
            if (nipIniControls.Contains(name))
            {
                int value = Convert.ToInt32((string)nipIniControls[name]);
                if (value == 1)
                {
                    return 1;
                }
                else if (value == 0)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Initialize member data
        /// </summary>
        private void InitializeDefaults()
        {
            m_AlgorithmOptions = null;
            m_ReporterCodes = null;
            m_NanoFov = null;
            m_NipFov = null;
            m_Grouper = null;
            m_Settings = new NipSettings();
            m_Error = "";
            // "v" followed by the four-part assembly version.
            m_Version = string.Format("v{0}", Assembly.GetExecutingAssembly().GetName().Version);
            m_NanoLogList = new ArrayList();
            m_ResearchValueNames = null;
            // Baseline for LogTimePeriod.
            m_PrevDateTime = DateTime.UtcNow;
            // assert cxcore configuration is complete
            if (!NanoCxCore.IsConfigured)
            {
                NanoCxCore.Configure();
            }
        }
        /// <summary>
        /// Initialize nanoscout field of view object
        /// </summary>
        /// <param name="channelImages"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool InitializeFOV(ArrayList channelImages)
        {
            if (null == channelImages)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Null channel list");
                return false;
            }
            // Exactly four images are required; code elsewhere indexes channels 0..3 directly,
            // with green at 1 and yellow at 2.
            if (channelImages.Count != 4)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Invalid channel count");
                return false;
            }
            // The FOV must exist before options are applied, since they read its channels and
            // write mixture-model settings onto it. Downsampling comes after, because the options
            // set its flag and DC offset.
            m_NipFov = new NipFOV(channelImages);
            // apply overrides
            if (!ApplyAlgorithmOptions())
            {
                return false;
            }
            // optionally emulate 12-bit data
            if (m_Settings.m_DownSample16to12bit && !DownSample16to12bit(m_NipFov))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sets a spot's ClassID to OVERPOPULATED to terminate tag detection
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool InvalidateSpots(NipChannel channel)
        {
            // Walks from the last spot to the first; an empty channel is left untouched.
            int i = channel.Spots.Count - 1;
            if (i >= 0)
            {
                do
                {
                    channel[i].m_ClassID = -1;
                    i--;
                } while (i >= 0);
            }
            return true;
        }
        /// <summary>
        /// Determines whether a control parameter has been placed
        /// into the NIP-INI text file
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nipIniControls"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsNipIniControlOn(string name, SortedList nipIniControls)
        {
            if (nipIniControls.Contains(name))
            {
                // Any non-zero integer counts as on. Non-integer text throws, and
                // ApplyAlgorithmFlags turns that into a failure.
                int value = Convert.ToInt32((string)nipIniControls[name]);
                if (value != 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Terminates tag detection in FOV that exhibts low-grade
        /// excitation which leads to unreliable reporter reads
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsFovOverPopulated()
        {
            int i;
            int numSpots = 0;
            NipChannel channel;
            // Field area in µm² is height * width * (µm per pixel)². Example: 1024 x 1024 at 0.5
            // µm/px gives 262144 µm². Spots from all channels are pooled against this one area.
            float area = (float)((float)m_NipFov.Height * (double)(float)m_NipFov.Width * ((double)m_Settings.m_UmPerPx * m_Settings.m_UmPerPx));

            for (i = 0; i < m_NipFov.Channels.Count; i++)
            {
                channel = m_NipFov.Channels[i];
                if (channel != null)
                {
                    numSpots += (int)channel.Spots.Count;
                }
            }
            // Strictly greater: a density exactly at the limit is not overpopulated.
            if ((float)numSpots / area > m_Settings.m_SpotCountSatPerUM2)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Locates tags, tooling constructs whose barcodes partially or fully
        /// self-assemble in the flow cell temporary vector
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool LocateReporters()
        {
            // The grouper is kept in m_Grouper so its error can be read after a failure.
            NanoSpotGrouper nanoSpotGrouper = new NanoSpotGrouper(this);
            m_Grouper = nanoSpotGrouper;
            bool flag = nanoSpotGrouper.GroupSpots();
            if (!flag)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), m_Grouper.GetError());
                return false;
            }
            else
            {
                ((IDisposable)m_Grouper).Dispose();
                // Recorded before FilterGroups runs.
                m_NipFov.m_InitialGroupCount = m_NipFov.Groups.Count;
                LogTimePoint("GroupSpots_)");
                NanoReporterFilter nanoReporterFilter = new NanoReporterFilter(this);
                flag = nanoReporterFilter.FilterGroups();
                ((IDisposable)nanoReporterFilter).Dispose();
                if (!flag)
                {
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), nanoReporterFilter.GetError());
                    return false;
                }
                else
                {
                    // ClassID 0 means nothing has classified the FOV yet. Negative classes set
                    // earlier, such as -1 from registration or -4 from density, are kept.
                    if (m_NipFov.ClassID == 0)
                    {
                        m_NipFov.ClassID = 1;
                    }
                    LogTimePoint("FilterGroups_)");
                    return true;
                }
            }
        }
        /// <summary>
        /// Locates tag/reporter bound capture beads
        /// </summary>
        /// <param name="nipChannel"></param>
        /// <param name="iCh"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool LocateSpots(NipChannel nipChannel, int iCh)
        {
            NanoSpotFinder nanoSpotFinder;
            // run background subtraction
            NanoChannelSegmentor nanoChannelSegmentor = new NanoChannelSegmentor(this);
            // Segmentation runs before the spot listing on the same channel.
            bool flag = nanoChannelSegmentor.GetLabeledImage(nipChannel);
            ((IDisposable)nanoChannelSegmentor).Dispose();
            if (!flag)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), nanoChannelSegmentor.GetError());
                return false;
            }
            // segment tags from background
            nanoSpotFinder = new NanoSpotFinder(this);
            flag = nanoSpotFinder.ListSpots(nipChannel);
            ((IDisposable)nanoSpotFinder).Dispose();
            if (!flag)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), nanoSpotFinder.GetError());
                return false;
            }
            // Only the first negative channel class is copied up, and only while the FOV is still
            // unclassified.
            if (nipChannel.ClassID < 0 && m_NipFov.ClassID == 0)
            {
                m_NipFov.ClassID = nipChannel.ClassID;
            }
            // The density count covers only the channels segmented so far. Once tripped, the FOV
            // stays at -4.
            if (m_Settings.m_EnableSpotSaturationCutoff && IsFovOverPopulated())
            {
                m_Settings.m_SpotCountSatDetected = true;
                m_NipFov.ClassID = -4;
            }
            LogTimePoint(string.Format("SegmentChannel{0}_)", iCh));
            return true;
        }
        /// <summary>
        /// Serially locates tag/reporter bound capture beads
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool LocateSpots()
        {
            // Channels run in index order, and the lease shrinks after each one. Needs a lease
            // from AssertMemoryRequirements.
            for (int i = 0; i < m_NipFov.Channels.Count; i++)
            {
                NipChannel nipChannel = m_NipFov.Channels[i];
                if (!LocateSpots(nipChannel, i))
                {
                    return false;
                }
                // reduce lease
                m_MemoryLease.ReduceRequirementBy(m_Settings.m_MinChannelMemoryMB);
            }
            // invalidate detected tags for remainder of tool
            if (m_Settings.m_SpotCountSatDetected)
            {
                // Invalidation waits until every channel is done, so the density check has already
                // seen all spots.
                for (int i = 0; i < m_NipFov.Channels.Count; i++)
                {
                    NipChannel channel = m_NipFov.Channels[i];
                    InvalidateSpots(channel);
                }
            }
            return true;
        }
        /// <summary>
        /// Locates yellow fiducial spots that were obscured by
        /// green-to-yellow bleed through
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool FindNewYellowFidSpots()
        {
            NipFidFinder nipFidFinder = new NipFidFinder(this);
            // The acceptance radius comes from the cleanup key, and the window is that radius
            // rounded up. Example: 2.3 gives 3 pixels each way.
            float acceptance = (float)m_RegistrationKey.SearchRadiusCleanup;
            float increment = (float)System.Math.Ceiling(acceptance);
            nipFidFinder.m_AcceptanceRadius = acceptance;
            int i = (int)increment;
            nipFidFinder.m_SearchRadiusEW = i;
            nipFidFinder.m_SearchRadiusNS = i;
            if (!nipFidFinder.FindNewYellowSpots(m_NipFov.Fiducials))
            {
                m_Error = nipFidFinder.GetError();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Dumps Fid intensity ratios to the log file
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool LogFiducialIntensityRatios(NipFOV fov)
        {
            string str;
            // One log line per fiducial: raw ratios, then normalised ratios.
            foreach (NipFid fid in m_NipFov.Fiducials)
            {
                object[] arr = new object[] { };
                str = string.Format("Fid_IR,raw", arr);
                for (int i = 0; i < fid.m_IntensityRatios.Length; i++)
                {
                    str += string.Format(",{0}", fid.m_IntensityRatios[i]);
                }
                str += ",norm";
                for (int i = 0; i < fid.m_IntensityRatios.Length; i++)
                {
                    str += string.Format(",{0}", fid.m_IntensityRatiosNormalized[i]);
                }
                LogString(str);
            }
            return true;
        }
        /// <summary>
        /// Emulates 12-bit operation mode
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool DownSample16to12bit(NipFOV fov)
        {
            // min is the DC offset scaled to 16 bits, added before the divide by 16. Example: DC 2
            // and pixel 1600 give (32 + 1600) / 16 = 102. The sum is computed in int, so it cannot
            // overflow a ushort first. The original images are rewritten in place.
            ushort min = (ushort)(((uint)(double)m_Settings.m_DownSampleFinalDC & 0xffff) * 16U);
            foreach (NipChannel ch in fov.Channels)
            {
                // image pixel count
                int nOrdinates = ch.Height * ch.Width;
                // working read pointer
                ushort* pData = (ushort*)ch.ImageOriginal.ImageDataPtr;
                int n = nOrdinates;
                while (0 < n)
                { // rescale pixel
                    n--;
                    *pData = (ushort)((min + *pData) / 16);
                    pData++;
                } // rescale pixel
            }
            return true;
        }
        /// <summary>
        /// Assign display min and max values to intensity minima
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool OptimizeScalingParameters(NipFOV fov)
        {
            // acquire channel references
            int count = fov.Channels.Count;
            // Auto contrast needs at least three valid reporters. Channels with fewer than three
            // such spots keep their previous scale.
            int n = 0;
            // unload all signal corrections
            double[] zBkgSigns = new double[count];
            double[] dbCount = new double[count];
            double[] dbInExc = new double[count];
            // unload all reporter codes
            foreach (NipRep rep in fov.Reporters)
            { // code
                if (rep.GetClassID() > 0)
                { // valid
                    n++;
                    // record bkg-subtracted
                    System.Collections.Generic.List<NipSpot> spots = rep.GetSpots();
                    int n0 = spots.Count;
                    while (0 != n0--)
                    { // per spot
                        NipSpot spot = spots[n0];
                        double dInt = (double)spot.GetIntensity();
                        double dBSD = (double)spot.GetIntensityBS();
                        int nCh = spot.m_ChannelIndex;
                        // Intensity minus background-subtracted intensity is the spot's
                        // background, summed per channel.
                        dbInExc[nCh] += dInt - dBSD;
                        dbCount[nCh] += 1;
                        zBkgSigns[nCh] += dBSD;
                    } // per spot
                } // valid
            } // code
            // iff # valid reps is sufficient: scale per bkg-sub data
            double dWeakestChBkgValue = 3f;
            double min = 50D;
            if ( (n >= 3) && (m_Settings.m_AutoContrastColorOverlay) )
            { // enough 
                for (int c = 0; c < count; c++)
                { // reporter support
                    double val = dbCount[c];
                    if (val >= dWeakestChBkgValue)
                    { // fit colors
                        double mean = zBkgSigns[c] / val;
                        double inExc = dbInExc[c] / val;
                        // The span is the mean background-subtracted intensity divided by the
                        // multiplier, at least 50. Example: mean 400, multiplier 2 gives min =
                        // mean background and max = min + 200.
                        double tempMax = mean / m_Settings.m_ColorOverlayContrastMultiplier;
                        double mmax = ( tempMax > min) ? tempMax : min;
                        fov.m_ScaleMins[c] = (float)inExc;
                        double max64 = mmax + inExc;
                        fov.m_ScaleMaxs[c] = (float)(max64);
                    } // fit colors
                } // reporter support
                // quit
                return true;
            } // enough 
            // Naive solution for now: 
            // use average background intensity for min
            // and min plus SpotIntensityExpected for max
            foreach (NipChannel ch  in fov.Channels )
			{ // ch
				// Fallback: min is the average background, and max adds the expected spot
				// intensity to it.
				fov.m_ScaleMins[ch.ID] = ch.m_BackgroundIntensityAvg;
                float val = (float)((double)m_Settings.m_SpotIntensityExpected[ch.ID] + (double)ch.m_BackgroundIntensityAvg);
				fov.m_ScaleMaxs[ch.ID] = val;
			} // ch
            return true;
        }
        /// <summary>
        /// Prints distributions of unique reporters observed
        /// </summary>
        /// <param name="groups"></param>
        /// <param name="maxRecordedSize"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool PrintGroupHist(ArrayList groups, int maxRecordedSize)
        {
            int nClr;
            // Bin n counts reporters with n + 1 spots. Only n from 1 to maxRecordedSize - 1 is
            // counted, so the size-1 line always prints 0.
            int[] groupCnt = new int[maxRecordedSize];
            // populate histogram
            foreach (NipRep rep in groups)
            { // rep
                if (rep.GetClassID() > 0)
                { // valid
                    int n = rep.GetSpotCount() - 1;
                    if (n > 0 && n < maxRecordedSize)
                    { // count support
                        groupCnt[n]++;
                    } // count support
                } // valid
            } // rep
            for (nClr = 0; nClr < maxRecordedSize; nClr++)
            { // nClr
                int nSingle = nClr + 1;
                Console.WriteLine(">> size: {0} = count: {1}", nSingle, groupCnt[nClr]);
            } // nClr
            return true;
        }
        /// <summary>
        /// Trims tag representations from the color overlay image
        /// </summary>
        /// <param name="image"></param>
        /// <param name="chInd"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool PurgeColorOverlay(SafeIplImage image, int chInd)
        {
            // Subtracts a model of each purged spot from a 25 x 25 window around it, in place on a
            // 16-bit image. The result is floored at the window's minimum.
            int cols, rows, j, index;
            const int halfWidthX = 12;
            const int halfWidthY = 12;
            const float sigmaMargin = 0.1f;
            ushort min;
            int height = image.height;
            int width = image.width;
            NipChannel channel = m_NipFov.Channels[chInd];
            // working read image pointer
            ushort* pImg = (ushort*)image.imageData;
            // unpack representations to purge
            foreach (NipRep rep in m_NipFov.Reporters)
            { // rep
                if (((m_Settings.m_PurgeInvalidsFromColorOverlay) && (rep.GetClassID() <= 0))
                    || ((m_Settings.m_PurgeValidsFromColorOverlay) && (rep.GetClassID() > 0)))
                { // purge
                    for (j = 0; j < rep.GetSpotCount(); j++)
                    { // tags in reporter
                        NipSpot spot = rep.GetSpot(j);
                        if (spot.m_ChannelIndex == chInd)
                        { // spots of this channel
                            // convert from float to integer and permit margin
                            float cx = spot.GetCentroidX();
                            float cy = spot.GetCentroidY();

                            int xInt = (int)cx;
                            int x1 = xInt - halfWidthX;
                            int x2 = xInt + halfWidthX;

                            int yInt = (int)cy;
                            int y1 = yInt - halfWidthY;
                            int y2 = yInt + halfWidthY;
                            // establish bounds
                            x1 = (x1 >= 0) ? x1 : 0;
                            x2 = (x2 <= width - 1) ? x2 : width - 1;
                            y1 = (y1 >= 0) ? y1 : 0;
                            y2 = (y2 <= height - 1) ? y2 : height - 1;
                            // determine background
                            min = 65535;
                            // The floor is the window minimum taken before any subtraction in this
                            // window.
                            for (rows = y1; rows <= y2; rows++)
                            { // rows
                                for (cols = x1; cols <= x2; cols++)
                                { // cols
                                    ushort input = pImg[rows * width + cols];
                                    min = (input < min) ? input : min;
                                } // cols
                            } // rows
                            // assert Gaussian shape
                            float bsd = (float)spot.GetIntensityBS();
                            float area = (float)(m_Settings.m_SpotSigmaExpected[spot.m_ChannelIndex] + (double)sigmaMargin);
                            double areaPurge = area;
                            // Exponent factor -1/(2σ²), where σ is the expected sigma plus 0.1.
                            // Example: σ 1.4 becomes 1.5, giving about -0.222.
                            float sig = (float)(-0.5 / (areaPurge * areaPurge));
                            for (rows = y1; rows <= y2; rows++)
                            { // bkgd
                                for (cols = x1; cols <= x2; cols++)
                                { // cols
                                    double dy = (double)(float)rows - (double)cy;
                                    double dx = (double)(float)cols - (double)cx;
                                    float dist2 = (float)(dx * dx + dy * dy);
                                    double exp = (double)dist2 * (double)sig;
                                    // Adds a second Gaussian three times wider (exponent / 9) at 5
                                    // % of the amplitude, covering the spot's halo.
                                    float purge = (float)((double)(float)Math.Exp(exp) * (double)bsd);
                                    purge = (float)((float)Math.Exp(exp / 9.0) * (bsd * 0.05000000074505806) + purge);
                                    // calc mask
                                    index = rows * width + cols;
                                    double diff = (double)pImg[index] - (double)purge;
                                    float output = (min > diff) ? (float)min : (float)diff;
                                    // Truncated to an integer; the max with min keeps it
                                    // non-negative.
                                    pImg[index] = (ushort)((int)output & 0xffff);
                                } // cols
                            } // bkgd
                        } // spots of this channel
                    } // tags in reporter
                } // purge
            } // rep
            return true;
        }
        /// <summary>
        /// Creates a minimum-filtered background of a channel image into which
        /// the retained tag representations are copied back
        /// </summary>
        /// <param name="image"></param>
        /// <param name="chInd"></param>
        /// <param name="minWidth"></param>
        /// <param name="passWidth"></param>
        /// <returns></returns>
        private unsafe SafeIplImage PurgeColorOverlay(SafeIplImage image, int chInd, int minWidth, int passWidth)
        {
            // background subtractor
            SafeIplImage minIlluminationImage = ApplyMinFilter(image, minWidth);
            // Debug copy written to a fixed temp folder, named by channel and pass width; the
            // folder must already exist.
            if (m_Settings.m_SaveColorOverlayBackgrounds)
            {
                NanoImageFile nif = new NanoImageFile(string.Format(@"C:\temp\~MinFilter_{0}_{1}.tif", chInd, passWidth));
                NanoImage img = new NanoImage(minIlluminationImage);
                nif.AddPage(img);
                nif.Write();
            }
            // extract dimensions
            int rows = image.height;
            int cols = image.width;
            // working read image pointer
            ushort* pImg = (ushort*)image.imageData;
            ushort* pMin = (ushort*)minIlluminationImage.imageData;
            // unpack retained representations
            foreach (NipRep rep in m_NipFov.Reporters)
            { // rep
                // Skips negative-class reporters when purging invalids and positive-class ones
                // when purging valids. For the rest, original pixels are copied back over the
                // min-filtered background, and the caller owns the returned image.
                if (!m_Settings.m_PurgeInvalidsFromColorOverlay || rep.GetClassID() >= 0)
                { // not a purged invalid
                    if (!m_Settings.m_PurgeValidsFromColorOverlay || rep.GetClassID() <= 0)
                    { // not a purged valid
                        for (int j = 0; j < rep.GetSpotCount(); j++)
                        { // tags in retained reporter
                            NipSpot spot = rep.GetSpot(j);
                            if (spot.m_ChannelIndex == chInd)
                            { // spots of this channel
                                // convert from float to integer and permit margin
                                float cx = spot.GetCentroidX();
                                float cy = spot.GetCentroidY();
                                int xInt = (int)cx;
                                int x1 = xInt - passWidth;
                                int x2 = xInt + passWidth;

                                int yInt = (int)cy;
                                int y1 = yInt - passWidth;
                                int y2 = yInt + passWidth;
                                // establish bounds
                                x1 = (x1 >= 0) ? x1 : 0;
                                x2 = (x2 <= cols - 1) ? x2 : cols - 1;
                                y1 = (y1 >= 0) ? y1 : 0;
                                y2 = (y2 <= rows - 1) ? y2 : rows - 1;
                                float bsd = (float)spot.GetIntensityBS();
                                float area = (float)(m_Settings.m_SpotSigmaExpected[spot.m_ChannelIndex] + 0.20000000298023224);
                                double areaPurge = area;
                                float sig = (float)(-0.5/(areaPurge*areaPurge));
                                for (int i = y1; i <= y2; i++)
                                { // bkgd
                                    for (int k = x1; k <= x2; k++)
                                    { // cols
                                        double fcs = (double)(float)k - (double)cx;
                                        double exp = (double)(float)i - (double)cy;
                                        float dist = (float)(exp * exp + fcs * fcs);
                                        // Amplitude 1.1 x the spot intensity, with σ + 0.2. The
                                        // ratio below cancels the intensity, so the test depends
                                        // only on distance.
                                        float dim = (float)((float)Math.Exp((double)dist * (double)sig) * (bsd * 1.100000023841858));
                                        // check amplitude of purge ellipse
                                        int index = i * cols + k;
                                        float ampFactor = (float)((double)dim / (double)bsd);
                                        // Copies where 1.1·exp(-d²/2σ'²) > 0.15. Example: σ' 1.5
                                        // gives d below about 3.0 px. A zero spot intensity gives
                                        // NaN and copies nothing.
                                        if (ampFactor > 0.15f)
                                        {
                                            // copy original pixel into background
                                            pMin[index] = pImg[index];
                                        }
                                    } // cols
                                } // bkgd
                            } // spots of this channel
                        } // tags in retained reporter
                    } // not a purged valid
                } // not a purged invalid
            } // rep
            return minIlluminationImage;
        }
        /// <summary>
        /// Destroys tag representations in input FOVs before processing,
        /// e.g. multi-color collapse
        /// </summary>
        /// <param name="inputChannels"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool PurgeColorOverlayInputs(ArrayList inputChannels)
        { // purge input spots
            int i, j;
            const int halfWidthY = 5;
            const int halfWidthX = 5;
            ushort noise;
            ushort* pImg;
            NipChannel vChannel;
            NanoImage image;
            int nCh = inputChannels.Count;
            // Input images pair with FOV channels by index and are changed in place.
            if (nCh != m_NipFov.Channels.Count)
            { // incomplete output channel surrogates
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Invalid input set");
                return false;
            } // incomplete output channel surrogates
            // iterate images
            for (i = nCh; 0 != i--; )
            { // input image
                vChannel = m_NipFov.Channels[i];
                image = (NanoImage)inputChannels[i];
                int height = vChannel.Height;
                int width = vChannel.Width;
                // The floor here is the channel's background mode, not a local minimum.
                noise = (ushort)vChannel.m_BackgroundMode;
                // working read image pointer
                pImg = (ushort*)image.ImageDataPtr;
                // unpack representations to purge
                foreach (NipRep rep in m_NipFov.Reporters)
                { // rep
                    if (((m_Settings.m_PurgeInvalidsFromColorOverlay) && (rep.GetClassID() <= 0))
                        || ((m_Settings.m_PurgeValidsFromColorOverlay) && (rep.GetClassID() > 0)))
                    { // purge
                        for (j = 0; j < rep.GetSpotCount(); j++)
                        { // tags in reporter
                            NipSpot spot = rep.GetSpot(j);
                            // convert from float to integer and permit margin
                            float cx = spot.GetCentroidX();
                            float cy = spot.GetCentroidY();
                            int xInt = (int)cx;
                            int x1 = xInt - halfWidthX;
                            int x2 = xInt + halfWidthX;

                            int yInt = (int)cy;
                            int y1 = yInt - halfWidthY;
                            int y2 = yInt + halfWidthY;
                            // establish bounds
                            x1 = (x1 >= 0) ? x1 : 0;
                            x2 = (x2 <= width - 1) ? x2 : width - 1;
                            y1 = (y1 >= 0) ? y1 : 0;
                            y2 = (y2 <= height - 1) ? y2 : height - 1;
                            // assert gaussian
                            float bsd = (float)spot.GetIntensityBS();
                            float area = m_Settings.m_SpotSigmaExpected[spot.m_ChannelIndex];
                            double areaP = area;
                            float sig = (float)(-0.5/(areaP*areaP));
                            for (int p = y1; p <= y2; p++)
                            { // bkgd
                                for (int o = x1; o <= x2; o++)
                                { // cols
                                    float purgeGaussian = (float)(m_Settings.m_SpotPurgeRadiusMultiplier * ((double)(float)p - (double)cy) * ((double)(float)o - (double)cx));
                                    double exp = purgeGaussian;
                                    float purge = (float)((double)(float)Math.Exp(exp * exp * sig) * (double)bsd);
                                    // calc mask
                                    int index = p * width + o;
                                    double diff = (double)pImg[index] - (double)purge;
                                    float output = (noise > diff) ? (float)noise : (float)diff;
                                    pImg[index] = (ushort)((int)output & 0xffff);
                                } // cols
                            } // bkgd
                        } // tags in reporter
                    } // purge
                } // rep
            } // input image
            return true;
        }
        /// <summary>
        /// Sets intensity scan and chip vendor registry configuration
        /// overrides to NIP object
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool ReadRegistry()
        {
            if( null != m_AlgorithmOptions )
            {
                // ProcessFOV calls this first, so m_RegistrationKey exists before options and
                // registration use it.
                m_ICCCKey = m_AlgorithmOptions.ICCC;
                m_RegistrationKey = m_AlgorithmOptions.Registration;
                SpotDensityLimitKey densityLimit = m_AlgorithmOptions.SpotDensityLimit;
                m_SpotDensityLimitKey = densityLimit;
                m_Settings.m_EnableSpotSaturationCutoff = densityLimit.Enable;
                m_Settings.m_SpotCountSatSkipChannels = m_SpotDensityLimitKey.SkipRemainingChannels;
                m_Settings.m_SpotCountSatPerUM2 = (float)m_SpotDensityLimitKey.ValuePerSquareUM;
                return true;
            }
            m_Error = "No APF loaded to extract old reg values from.";
            return false;
        }
        /// <summary>
        /// Applies affine transforms to project fiducials from each
        /// image plane in the FOV onto its respective subpixel
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool RegisterChannels()
        {
            bool flag = true;
            NipFidFinder nipFidFinder = new NipFidFinder(this);
            for (int i = 0; i < m_NipFov.Channels.Count; i++)
            {
                NipSettings nipSettings = m_Settings;
                // Copied after ApplyAlgorithmOptionRelationships has run, so these are absolute
                // limits.
                nipFidFinder.m_IntensityMinBS[i] = nipSettings.m_FiducialIntensityMin[i];
                nipFidFinder.m_IntensityMaxBS[i] = nipSettings.m_FiducialIntensityMax[i];
                nipFidFinder.m_IntensityExpBS[i] = nipSettings.m_FiducialIntensityAvg[i];
            }
            float acceptance = (float)m_RegistrationKey.SearchRadiusInitial;
            nipFidFinder.m_AcceptanceRadius = acceptance;
            // The search window in whole pixels, rounded up from the acceptance radius.
            float view = (float)System.Math.Ceiling(acceptance);
            int radius = (int)view;
            nipFidFinder.m_SearchRadiusEW = radius;
            nipFidFinder.m_SearchRadiusNS = radius;

            ArrayList arrayList = nipFidFinder.FindFiducials(false);
            if (arrayList == null)
            {
                m_Error = nipFidFinder.GetError();
                return false;
            }
            m_NipFov.Fiducials.AddRange(arrayList);
            // Retried only with fewer than five fiducials, focus above 0.5 and research enabled in
            // the key. Fiducials from the retry are added to the first set.
            if (m_NipFov.Fiducials.Count < 5 &&
				m_Settings.m_FocusQuality > 0.5f)
            {
                RegistrationKey key = m_RegistrationKey;
                if (key.EnableResearch == flag)
                {
                    // retry with the maximum search radius
                    acceptance = (float)key.SearchRadiusMax;
                    nipFidFinder.m_AcceptanceRadius = acceptance;
                    int radiusMax = (int)System.Math.Ceiling(acceptance);
                    nipFidFinder.m_SearchRadiusEW = radiusMax;
                    nipFidFinder.m_SearchRadiusNS = radiusMax;
                    arrayList = nipFidFinder.FindFiducials(false);
                    if (arrayList == null)
                    {
                        m_Error = nipFidFinder.GetError();
                        return false;
                    }
                    m_NipFov.Fiducials.AddRange(arrayList);
                }
            }

            // Counted before the cleanup pass adds more fiducials.
            m_NipFov.m_InitialFiducialCount = m_NipFov.Fiducials.Count;
            NanoChannelRegisterer nanoChannelRegisterer = new NanoChannelRegisterer(this);
            flag = nanoChannelRegisterer.RegisterChannels();
            if (!flag)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), nanoChannelRegisterer.GetError());
                return false;
            }
            else
            {
                ((IDisposable)nanoChannelRegisterer).Dispose();
                // Cleanup pass after channel registration: acceptance comes from PassRadiusCleanup
                // and the window from SearchRadiusCleanup.
                acceptance = (float)m_RegistrationKey.PassRadiusCleanup;
                nipFidFinder.m_AcceptanceRadius = acceptance;
                int radiusCleanup = (int)System.Math.Ceiling(m_RegistrationKey.SearchRadiusCleanup);
                nipFidFinder.m_SearchRadiusEW = radiusCleanup;
                nipFidFinder.m_SearchRadiusNS = radiusCleanup;
                arrayList = nipFidFinder.FindFiducials(true);
                if (arrayList == null)
                {
                    m_Error = nipFidFinder.GetError();
                    return false;
                }
                else
                {
                    m_NipFov.Fiducials.AddRange(arrayList);
                    if (m_Settings.m_LogTimeEvents)
                    {
                        int elapsed = nipFidFinder.TimeElapsed;
                        LogString(string.Format("FidFinder,{0},RegTime", elapsed));
                    }
                    if (m_Settings.m_LogTransforms)
                    {
                        LogFiducialIntensityRatios(m_NipFov);
                    }
                    // The statistics need the full fiducial set, so they follow the cleanup pass.
                    flag = EvaluateAimObserved(m_NipFov);
                    if (!flag)
                    {
                        return false;
                    }
                    // EvaluateAimObserved may clear Registered; an unregistered FOV is classed -1.
                    if (!m_NipFov.Registered)
                    {
                        m_NipFov.ClassID = -1;
                    }
                    LogTimePoint("Registration_)");
                    return true;
                }
            }
        }
        /// <summary>
        /// Subtracts a shifted, high-passed copy of the green image plane
        /// from the yellow image plane
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool RemoveGreenFromYellow()
        {
            // Channel 1 is green and channel 2 yellow. Correlates their central 512 x 512 windows
            // over shifts -2..2, then subtracts 40 % of a high-passed, shifted green from yellow
            // in place. The image must be at least 516 pixels high and wide so the shifted windows
            // stay inside.
            double[,] orthScr = new double[5, 5];
            SafeIplImage imgGrnRef = m_NipFov.Channels[1].ImageOriginal.IplImagePtr;
            SafeIplImage imgOrgYel = m_NipFov.Channels[2].ImageOriginal.IplImagePtr;
            ushort* pGreenBSRef = (ushort*)imgGrnRef.imageData;
            ushort* pYelImgOrg = (ushort*)imgOrgYel.imageData;
            int cols = m_NipFov.Width;
            double maxScore = 0d;
            int iCorrRo = 0, iCorrCo = 0;
            int rowStart = m_NipFov.Height / 2 - 256;
            int colStart = cols / 2 - 256;
            // correlate central 512 x 512 windows over +/- 2 pixel shifts
            for (int y = -2; y <= 2; y++)
            { // y
                for (int x = -2; x <= 2; x++)
                { // x
                    double score = 0;
                    for (int k = 0; k < 512; k++)
                    { // k
                        ushort* pGrn = pGreenBSRef + (y + rowStart + k) * cols + colStart + x;
                        ushort* pYel = pYelImgOrg + (rowStart + k) * cols + colStart;
                        for (int n = 0; n < 512; n++)
                        { // n : correlate
                            score = (double)pGrn[n] * (double)pYel[n] + score;
                        } // n
                    } // k
                    if (y == 0 && x == 0)
                    { // overlap
                        score = (orthScr[1, 2] + (orthScr[3, 1] + (orthScr[2, 1] + orthScr[1, 1]))) * 0.25;
                    } // overlap
                    // orthScr is indexed [x + 2, y + 2].
                    orthScr[x + 2, y + 2] = score;
                    // retain indices at global max correlation value
                    if (score > maxScore)
                    {
                        iCorrCo = x;
                        iCorrRo = y;
                        maxScore = score;
                    }
                } // x
            } // y
            // minimum around the peak
            double minScore = double.MaxValue;
            // Minimum over the 3 x 3 neighbourhood of the peak, clipped at the table edge.
            // Subtracting it makes the weights non-negative.
            for (int y = -2; y <= 2; y++)
            { // y
                if (Math.Abs(iCorrRo - y) <= 1)
                {
                    for (int x = -2; x <= 2; x++)
                    { // x
                        if (Math.Abs(iCorrCo - x) <= 1)
                        {
                            double f = orthScr[x + 2, y + 2];
                            if (f < minScore)
                            {
                                minScore = f;
                            }
                        }
                    } // x
                }
            } // y
            // weighted centroid around the peak
            double delX = 0d;
            double delY = 0d;
            double sum = 0d;
            // A weighted centroid of that neighbourhood gives a sub-pixel shift.
            for (int y = -2; y <= 2; y++)
            { // y
                if (Math.Abs(iCorrRo - y) <= 1)
                {
                    for (int x = -2; x <= 2; x++)
                    { // x
                        if (Math.Abs(iCorrCo - x) <= 1)
                        {
                            double f = orthScr[x + 2, y + 2] - minScore;
                            sum = f + sum;
                            delX = x * f + delX;
                            delY = y * f + delY;
                        }
                    } // x
                }
            } // y
            // Negated so the warp samples green at the offset of best correlation, lining it up
            // with yellow.
            double norm = sum * -1.0;
            delX /= norm;
            delY /= norm;
            // high-pass the green plane
            SafeIplImage gauGreenImgRef = SafeIplImage.CreateNew(imgGrnRef, 32, 1);
            NanoCxCore.ConvertScale( imgGrnRef, gauGreenImgRef, 1, 0 );
            SafeIplImage gauGreenSmooth = SafeIplImage.CreateNew(imgGrnRef, 32, 1);
            // A 7 x 7 Gaussian blur (sigma 15) of green. Green minus the blur keeps the fine spot
            // detail, floored at 0.
            NanoCV.Smooth( gauGreenImgRef, gauGreenSmooth, 2, 7, 7, 15.0 );
            float* pSmooth = (float*)gauGreenSmooth.imageData;
            float* pGreen = (float*)gauGreenImgRef.imageData;
            int numPixs = m_NipFov.Height * cols;
            for (int p = 0; p < numPixs; p++)
            { // per pixel
                float val = (float)((double)pGreen[p] - (double)pSmooth[p]);
                if (val < 0f)
                { // 0.0 floor
                    val = 0f;
                } // 0.0 floor
                // The high-pass result overwrites the blurred buffer, which is then warped.
                pSmooth[p] = val;
            } // per pixel
            // shift the high-passed green plane
            SafeIplImage gauGreenShifted = SafeIplImage.CreateNew(imgGrnRef, 32, 1);
			// A 2 x 3 single-precision matrix holding a pure translation by (delX, delY).
			SafeCvMat transfMatrGray = SafeCvMat.CreateNew(2, 3, 5);
            transfMatrGray.SetDouble( 0, 0, 1.0 );
			transfMatrGray.SetDouble( 0, 2, delX );
			transfMatrGray.SetDouble( 1, 1, 1.0 );
			transfMatrGray.SetDouble( 1, 2, delY );
            // Flags 9 select linear interpolation with outlier fill; pixels shifted in from
            // outside become 0.
            NanoCV.WarpAffine(gauGreenSmooth, gauGreenShifted, transfMatrGray, 9, 0);
            // subtract from yellow
            float* pShifted = (float*)gauGreenShifted.imageData;
            for (int p = 0; p < numPixs; p++)
            { // per pixel
                // Subtracts 40 % of the shifted green, floored at 0, into the yellow original.
                float val = (float)((float)pYelImgOrg[p] - pShifted[p] * 0.4000000059604645);
                if (val < 0f)
                { // 0.0 floor
                    val = 0f;
                } // 0.0 floor
                pYelImgOrg[p] = (ushort)((int)(double)val & 0xffff);
            } // per pixel
            // Only the scratch images are freed; the channel images are not owned here.
            gauGreenSmooth.Close();
            gauGreenImgRef.Close();
            gauGreenShifted.Close();
            transfMatrGray.Close();
			return true;
		}
        /// <summary>
        /// Subtracts a shifted, background-subtracted copy of the green image
        /// plane from the yellow image plane
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool RemoveGreenFromYellow2()
        {
            // Same offset search as RemoveGreenFromYellow, but green is background-subtracted
            // first, the scale comes from settings and the offset can be overridden.
            int i, j;
            double[,] orthScr = new double[5, 5];
            float scalor = m_Settings.m_SubtractGreenFromYellowScale;
            NipChannel chRef = m_NipFov.Channels[1];
            NipChannel chOrg = m_NipFov.Channels[2];
            SafeIplImage imgGrnRef = chRef.ImageOriginal.IplImagePtr;
            SafeIplImage imgOrgYel = chOrg.ImageOriginal.IplImagePtr;
            ushort* pGreenBSRef = (ushort*)imgGrnRef.imageData;
            ushort* pYelImgOrg = (ushort*) imgOrgYel.imageData;
            int cols = m_NipFov.Width;
            int rows = m_NipFov.Height;
            double maxScore = 0d;
            int iCorrRo = 0, iCorrCo = 0;
            int rowStart = m_NipFov.Height / 2 - 256;
            int colStart = cols / 2 - 256;
            // correlate central 512 x 512 windows over +/- 2 pixel shifts
            for (int y = -2; y <= 2; y++)
            { // y
                for (int x = -2; x <= 2; x++)
                { // x
                    double score = 0;
                    for (int k = 0; k < 512; k++)
                    { // k
                        ushort* pGrn = pGreenBSRef + (y + rowStart + k) * cols + colStart + x;
                        ushort* pYel = pYelImgOrg + (rowStart + k) * cols + colStart;
                        for (int n = 0; n < 512; n++)
                        { // n : correlate
                            score = (double)pGrn[n] * (double)pYel[n] + score;
                        } // n
                    } // k
                    // overlap
                    if (y == 0 && x == 0)
                    {
                        score = (orthScr[1, 2] + (orthScr[3, 1] + (orthScr[2, 1] + orthScr[1, 1]))) * 0.25;
                    } // overlap
                    orthScr[x + 2, y + 2] = score;
                    // retain indices at global max correlation value
                    if( score > maxScore)
                    {
                        iCorrCo = x;
                        iCorrRo = y;
                        maxScore = score;
                    }
                } // x
            } // y
            if (m_Settings.m_SubtractGreenFromYellowSaveCorrMatrix != 0)
            {
                // Debug dump to a fixed folder. Each line is one y shift, with x across the line.
                string dir = "C:\\Temp\\NIP";
                if( !Directory.Exists( dir ) )
                {
                    Directory.CreateDirectory(dir);
                }
                StreamWriter sw = new StreamWriter( string.Format( "{0}\\CorrMatrix_F{1}.csv", dir, m_Settings.m_FovIndex), false );
                for( i = 0; i < 5; i++ )
                { // i
                    for( j = 0; j < 5; j++ )
                    { // j
                        sw.Write( string.Format("{0}, ", orthScr[j, i]) );
                    } // j
                    sw.WriteLine();
                } // i
                sw.Close();
            }
            // minimum around the peak
            double minScore = double.MaxValue;
            for (int y = -2; y <= 2; y++)
            { // y
                if (Math.Abs(iCorrRo - y) <= 1)
                {
                    for (int x = -2; x <= 2; x++)
                    { // x
                        if (Math.Abs(iCorrCo - x) <= 1)
                        {
                            double f = orthScr[x + 2, y + 2];
                            if (f < minScore)
                            {
                                minScore = f;
                            }
                        }
                    } // x
                }
            } // y
            // weighted centroid around the peak
            double delX = 0d;
            double delY = 0d;
            double sum = 0d;
            for (int y = -2; y <= 2; y++)
            { // y
                if (Math.Abs(iCorrRo - y) <= 1)
                {
                    for (int x = -2; x <= 2; x++)
                    { // x
                        if (Math.Abs(iCorrCo - x) <= 1)
                        {
                            double f = orthScr[x + 2, y + 2] - minScore;
                            sum = f + sum;
                            delX = x * f + delX;
                            delY = y * f + delY;
                        }
                    } // x
                }
            } // y
            double norm = sum * -1.0;
            delX /= norm;
            delY /= norm;
            NipSettings ipm = m_Settings;
            int sgfyOption = ipm.m_SubtractGreenFromYellowCustomCentroids;
            // Option 1 uses the custom INI offsets. Option 2 reuses the first two
            // BackgroundIntensityMin entries as x and y.
            if (sgfyOption == 1)
            {
                delX = (double)ipm.m_SubtractGreenFromYellowCustomX;
                delY = (double)ipm.m_SubtractGreenFromYellowCustomY;
            }
            else if (sgfyOption == 2)
            {
                float[] custom = ipm.m_BackgroundIntensityMin;
                delX = (double)custom[0];
                delY = (double)custom[1];
            }
            if (ipm.m_SubtractGreenFromYellowSaveCentroids != 0)
            {
                string dir = "C:\\Temp\\NIP";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                string filename = Path.GetFileNameWithoutExtension(m_Settings.m_OutputPathFilePrefix);
                // Opened for append, so one line accumulates per FOV.
                StreamWriter sw = new StreamWriter(dir + "\\CorrCentroids.csv", true);
                sw.WriteLine(string.Format("{0}, {1}, {2}, {3}",
                    DateTime.Now, filename, delX, delY));
                sw.Close();
            }
            // extract green background subtracted reference
            SafeIplImage gauGreenImgRef = SafeIplImage.CreateNew(imgGrnRef, 32, 1);
            NanoCxCore.ConvertScale(imgGrnRef, gauGreenImgRef, 1, 0);
            SafeIplImage gauYelImgOrg = SafeIplImage.CreateNew(imgGrnRef, 32, 1);
            float* pDouGauYelImgOrg = (float*)gauYelImgOrg.imageData;
            NanoCxCore.ConvertScale(gauGreenImgRef, gauYelImgOrg, 1, 0);
            // Green's label image is read as 32-bit ints; a positive label marks a spot pixel.
            int* pLabels = (int*)chRef.ImageBinary.IplImagePtr.imageData;
            // extrapolate over labeled spots
            for (int r = 1; r < rows - 1; r++)
            { // r
                // c runs 3..cols-3 so index-3 and index+2 stay in the row. The first and last rows
                // are skipped for the ±cols checks.
                for (int c = 3; c < cols - 2; c++)
                { // c
                    int index = r * cols + c;
                    if (pLabels[index + 1] > 0 || pLabels[index - 1] > 0 || pLabels[index] > 0
                        || pLabels[index + 2] > 0 || pLabels[index - 2] > 0
                        || pLabels[index - cols] > 0 || pLabels[index + cols] > 0)
                    { // at least one labeled neighbor
                        // Pixels on or beside a spot take the mean of the three pixels to their
                        // left. The scan runs left to right, so replaced values carry the
                        // background across the spot.
                        pDouGauYelImgOrg[index] = (float)((double)pDouGauYelImgOrg[index - 3]
                            + (double)pDouGauYelImgOrg[index - 2] + pDouGauYelImgOrg[index - 1]) / 3f;
                    } // at least one labeled neighbor
                } // c
            } // r
            // The smoothed patched image is the background estimate, and green minus it is the
            // background-subtracted green.
            NanoCV.Smooth(gauYelImgOrg, gauYelImgOrg, 2, 5, 5, 15.0);
            float* pGreen = (float*)gauGreenImgRef.imageData;
            int numPixs = m_NipFov.Height * cols;
            for (int p = 0; p < numPixs; p++)
            { // background subtract
                float val = (float)((double)pGreen[p] - (double)pDouGauYelImgOrg[p]);
                if (val < 0f)
                { // 0.0 floor
                    val = 0f;
                } // 0.0 floor
                pDouGauYelImgOrg[p] = val;
            } // background subtract
            SafeIplImage gauGreenShifted = SafeIplImage.CreateNew(imgGrnRef, 32, 1);
            SafeCvMat transfMatrGray = SafeCvMat.CreateNew(2, 3, 5);
            transfMatrGray.SetDouble(0, 0, 1.0);
            transfMatrGray.SetDouble(0, 1, 0);
            transfMatrGray.SetDouble(0, 2, delX);
            transfMatrGray.SetDouble(1, 0, 0.0);
            transfMatrGray.SetDouble(1, 1, 1.0);
            transfMatrGray.SetDouble(1, 2, delY);
            // gauYelImgOrg now holds the background-subtracted green, which is warped by the
            // offset.
            NanoCV.WarpAffine(gauYelImgOrg, gauGreenShifted, transfMatrGray, 9, 0);
            float* pShifted = (float*)gauGreenShifted.imageData;
            for (int p = 0; p < numPixs; p++)
            { // shift scale
                // Scaled by SubtractGreenFromYellowScale and floored at 0.
                float val = (float)((float)pYelImgOrg[p] - (double)pShifted[p] * (double)scalor);
                if (val < 0f)
                { // 0.0 floor
                    val = 0f;
                } // 0.0 floor
                pYelImgOrg[p] = (ushort)((int)(double)val & 0xffff);
            } // shift scale
            gauYelImgOrg.Close();
            gauGreenImgRef.Close();
            gauGreenShifted.Close();
            transfMatrGray.Close();
            return true;
        }

        /// <summary>
        /// Subtracts the registered, background-subtracted green plane from the
        /// yellow plane and re-detects the yellow spots
        /// </summary>
        /// <param name="imgGreenBkgSub"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool RemoveGreenFromYellow3(SafeIplImage imgGreenBkgSub)
        {
            int n;
            ushort* pBIB;
            float out2;
            float* ptrRefImg;
            SafeCvMat transform;
            SafeIplImage imgGreenGaussian, imgInOrg;
            float* ptrMatrix;
            float[] offset;
            int cols;
            ushort* ptrInOrg;
            // Aligns green with green's own registration transform instead of a correlation
            // search.
            float sgfyfScale = m_Settings.m_SubtractGreenFromYellowScale;
            imgInOrg = m_NipFov.Channels[1].ImageOriginal.IplImagePtr;
            SafeIplImage imgYellow = m_NipFov.Channels[2].ImageOriginal.IplImagePtr;
            // format yellow
            ptrInOrg = (ushort*)imgYellow.imageData;
            cols = m_NipFov.Width;
            // create transform matrix
            imgGreenGaussian = SafeIplImage.CreateNew(imgInOrg, 32, 1);
            transform = SafeCvMat.CreateNew(2, 3, 5);
            offset = m_NipFov.Channels[1].m_TransformVector;
            ptrMatrix = (float*)transform.data;
            n = 0;
            // Copies the six affine coefficients into the 2 x 3 float matrix, row-major.
            // m_TransformVector needs at least six entries.
            do
            {
                ptrMatrix[n] = offset[n];
                n++;
            }
            while (n < 6);
            // register green onto yellow
            NanoCV.WarpAffine(imgGreenBkgSub, imgGreenGaussian, transform, 9, 0);
            pBIB = ptrInOrg;
            ptrRefImg = (float*)imgGreenGaussian.imageData;
            n = m_NipFov.Height * cols;
            if (0 < n)
            { // image := image - ref.scalar
                do
                { // per pixel
                    out2 = (float)((float)(*pBIB) - (double)(*ptrRefImg) * (double)sgfyfScale);
                    ptrRefImg++;
                    if (out2 < 0f)
                    { // dont go < 0.0
                        out2 = 0f;
                    } // dont go < 0.0
                    *pBIB = (ushort)((int)(double)out2 & 0xffff);
                    pBIB++;
                    n--;
                }
                while (0 < n);
            } // image := image - ref.scalar
            // The caller's image is closed here and must not be used afterwards. Yellow spots are
            // then detected again on the cleaned plane, their pre-registration centroids
            // refreshed, and yellow fiducial spots searched again.
            imgGreenBkgSub.Close();
            imgGreenGaussian.Close();
            transform.Close();
            // re-extract yellow spots
            if (!LocateSpots(m_NipFov.Channels[2], 2))
            {
                return false;
            }
            // resync prereg centroids
            NanoChannelRegisterer.UpdatePreRegCentroids(m_NipFov.Channels[2].Spots);
            return FindNewYellowFidSpots();
        }

        /// <summary>
        /// Creates a background-subtracted copy of the pre-registration green image plane
        /// </summary>
        /// <returns></returns>
        private unsafe SafeIplImage GetPreRegBkgSubGreenImg()
        {
            // Same patch-and-smooth background as RemoveGreenFromYellow2, taken before
            // RegisterChannels. The caller owns the returned image; RemoveGreenFromYellow3 closes
            // it.
            SafeIplImage imgFild = m_NipFov.Channels[1].ImageOriginal.IplImagePtr;
            int cols = m_NipFov.Width;
            int rows = m_NipFov.Height;
            // format green
            SafeIplImage refFilt = SafeIplImage.CreateNew(imgFild, 32, 1);
            NanoCxCore.ConvertScale(imgFild, refFilt, 1, 0);
            SafeIplImage imgYelGainInput = SafeIplImage.CreateNew(imgFild, 32, 1);
            float* pDouYelImgInput = (float*)imgYelGainInput.imageData;
            NanoCxCore.ConvertScale(refFilt, imgYelGainInput, 1, 0);
            int* pLabels = (int*)m_NipFov.Channels[1].ImageBinary.IplImagePtr.imageData;
            // extrapolate over labeled spots
            for (int r = 1; r < rows - 1; r++)
            { // r
                for (int c = 3; c < cols - 2; c++)
                { // c
                    int index = r * cols + c;
                    if (pLabels[index + 1] > 0 || pLabels[index - 1] > 0 || pLabels[index] > 0
                        || pLabels[index + 2] > 0 || pLabels[index - 2] > 0
                        || pLabels[index - cols] > 0 || pLabels[index + cols] > 0)
                    { // extrapolate caches
                        pDouYelImgInput[index] = (float)((double)pDouYelImgInput[index - 3]
                            + (double)pDouYelImgInput[index - 2] + pDouYelImgInput[index - 1]) / 3f;
                    } // extrapolate caches
                } // c
            } // r
            // smooth the background estimate
            NanoCV.Smooth(imgYelGainInput, imgYelGainInput, 2, 5, 5, 15.0);
            float* pGreen = (float*)refFilt.imageData;
            int numPixs = rows * cols;
            for (int p = 0; p < numPixs; p++)
            { // per pixel
                float vFloGaussian = (float)((double)pGreen[p] - (double)pDouYelImgInput[p]);
                if (vFloGaussian < 0f)
                { // cap minimum
                    vFloGaussian = 0f;
                } // cap minimum
                pDouYelImgInput[p] = vFloGaussian;
            } // per pixel
            refFilt.Close();
            return imgYelGainInput;
        }
        /// <summary>
        /// Saves a NIP KPI log file
        /// </summary>
        /// <param name="pathfileprefix"></param>
        /// <param name="nipFov"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool SaveNipStats(string pathfileprefix, NipFOV nipFov)
        {
            NipSpot prev;
            int i;
            StreamWriter streamWriter = null;
            bool flag = true;
            // Each CSV line ends with a comma, and the Dist2Reg column is always written as 0.
            string nipStatsPathFile = pathfileprefix + "nipStats.csv";
            string outString = "String#,StringClass,Code,CodeIndex,Channel,Dot#,Intensity,IntensityBS,Area,X,Y,Dist2Prev,";
            outString += "Dist2Reg,MMF_Res,";
            try
            {
                streamWriter = new StreamWriter(nipStatsPathFile);
                streamWriter.WriteLine(outString);
                foreach (NipRep rep in nipFov.Reporters)
                {
                    // The distance resets per reporter, so each reporter's first spot shows 0.
                    prev = null;
                    for (i = 0; i < rep.GetSpotCount(); i++)
                    {
                        NipSpot spot = rep.GetSpot(i);
                        float dist = 0f;
                        if (null != prev)
                        {
                            dist = (float)System.Math.Sqrt(spot.GetDistanceSquared(prev));
                        }
                        prev = spot;
                        object[] arr = new object[] {
							rep.GetID(),
							rep.GetClassID(),
							rep.GetCode(),
							i,
							spot.GetChannelID(),
							spot.GetID(),
							spot.GetIntensity(),
							spot.GetIntensityBS(),
							spot.GetArea(),
							spot.GetCentroidX(),
							spot.GetCentroidY(),
							dist
						};
                        outString = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},", arr);
                        outString += string.Format("{0},{1},", 0f, spot.m_MMFNormalizedResidual);
                        streamWriter.WriteLine(outString);
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                flag = false;
            }
            // Closed on both paths; if the constructor threw, streamWriter is still null.
            if (null != streamWriter)
            {
                streamWriter.Close();
            }
            return flag;
        }
        /// <summary>
        /// Instrumentation tool debugging aid
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="h"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool SaveRoi2Csv(int x, int y, int h, int w)
        {
            foreach (NipChannel vChannel in m_NipFov.Channels)
            { // vChannel
                ushort* pImg = (ushort*)vChannel.ImageOriginal.ImageDataPtr;
                int width = vChannel.Width;
                LogString(((ChannelCode)vChannel.Code).ToString());
                ushort iMin = 4095;
                ushort iMax = 0;
                int i;
                // The window is the h x w block ending at (x, y) inclusive, so x ≥ w - 1 and y ≥ h
                // - 1 are required.
                for (i = y - h + 1; i <= y; i++)
                { // i
                    for (int iOffset = x - w + 1; iOffset <= x; iOffset++)
                    { // iOffset
                        ushort pxVal = pImg[i * width + iOffset];
                        iMax = (pxVal > iMax) ? pxVal : iMax;
                        iMin = (pxVal < iMin) ? pxVal : iMin;
                    } // iOffset
                } // i
                for (i = y - h + 1; i <= y; i++)
                { // i
                    for (int baseIndex = x - w + 1; baseIndex <= x; baseIndex++)
                    { // baseIndex
                        float range = (float)(iMax - iMin);
                        ushort pxVal = pImg[i * width + baseIndex];
                        float f = (float)(((double)(float)pxVal - (double)iMin) / range);
                        LogString(string.Format("{0} {1} {2}", baseIndex, i, f));
                    }
                    LogString("");
                }
            } // vChannel
            return true;
        }
        /// <summary>
        /// Computes the DFT focus quality score of the first image plane
        /// </summary>
        /// <param name="fov"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool ScoreFocusQuality(NipFOV fov)
        {
            // Only channel 0 is scored, using 512-point DFT ROIs in the far-corner layout.
            NipChannel channel = fov.Channels[0];
            NanoImage vSrc = channel.ImageOriginal;
			TalviTo.NanoScout.NanoAlgorithms.NanoFocusAnalyzer nfq = new TalviTo.NanoScout.NanoAlgorithms.NanoFocusAnalyzer();
			nfq.ZScoreMethod = NanoZScoreMethod.DFTCylLogMagWc;
			nfq.ROILayout = NanoROIFocusLayout.FarCornerQuadrantSquares;
			nfq.QuadrantSize = NanoDFTSize._512;
			// save filter debugging info
			NipSettings settings = m_Settings;
			if (settings.m_LogFocusScoreData)
			{ // log rois
				// Debug files go under the output prefix, which is set only by
				// DetermineOutputFilepath.
				nfq.SaveDebugInfo(settings.m_OutputPathFilePrefix);
			}
			TalviTo.NanoScout.NanoAlgorithms.NanoDFTFocalScore fScore = 
				(TalviTo.NanoScout.NanoAlgorithms.NanoDFTFocalScore)nfq.ComputeZFocalScore(vSrc, 0.0);
			m_Settings.m_FocusQuality = (float)fScore.Score;
			if (settings.m_LogFocusScoreData)
			{ // log focus
				ArrayList list = fScore.ROIScores;
				for (int i = 0; i < list.Count; i++)
				{ // i
					TalviTo.NanoScout.NanoAlgorithms.NanoDFTFocalScore sc = 
						(TalviTo.NanoScout.NanoAlgorithms.NanoDFTFocalScore)list[i];
					LogString(string.Format("FocusQuality,{0},{1}", i, sc.Score));
				} // i
				LogString(string.Format("FocusQualityB,{0}", fScore.Score));
			} // log focus
            IDisposable disposable = nfq as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            return true;
		}
        /// <summary>
        /// Replaces pixels whose top-hat response is below the background
        /// threshold with the background mode
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool ThresholdBackgroundPixels(NipChannel channel, SafeIplImage src, SafeIplImage dst)
        {
            // Both images must be 16-bit, and the float top-hat image must be the same size.
            if (src.depth == 16 && dst.depth == 16)
            {
                ushort* pSrc = (ushort*)src.imageData;
                float* pTopHat1 = (float*)channel.ImageTopHat.IplImagePtr.imageData;
                ushort* pDst = (ushort*)dst.imageData;

                ushort backgroundMode = (ushort)channel.m_BackgroundMode;
                float threshold = channel.m_BackgroundLaplacianThreshold;
                int nOrdinates = src.height * src.width;
                while (0 != nOrdinates--)
                { // per pixel
                    double dVal = *pTopHat1;
                    double dThr = threshold;
                    pTopHat1++;
                    // Strictly less: a response equal to the threshold keeps its pixel.
                    if (dVal < dThr)
                    { // background
                        *pDst = backgroundMode;
                        pDst++;
                    } // background
                    else
                    { // not background: do a straight copy
                        *pDst = *pSrc;
                        pDst++;
                    } // not background
                    pSrc++;
                } // per pixel
                return true;
            }
            m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Invalid working image depth");
            return false;
        }
        /// <summary>
        /// Helper function that assembles the field of view into a NanoScout data object
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool TabulateFovResults(NanoAnalysisArgs args)
        {
            bool bReturn = true;
            try
            { // lock code list
                // The lane lock is held for the whole tabulation, and finally releases it even on
                // the early returns.
                args.Lane.Lock();
                NanoRCITabulator dict = new NanoRCITabulator(args.Lane.CodeList);
                dict.AssertValidCountsPerFovReady();
                dict.RecordValidCountsBefore();
                // extract data container
                ArrayList repArr = m_NipFov.Reporters;
                if (null == repArr)
                { // null reporters
                    m_Error = "No reporters to tabulate";
                    return false;
                } // null reporters
                // extract metric surrogate from container
                NanoFovMetrix fovStat = args.FovMetrics;
                if (null == fovStat)
                { // null stats
                    m_Error = "No fov metrics to tabulate";
                    return false;
                } // null stats
                // extract X, Y, Z coordinates
                NanoCoordinate nanoCoords = new NanoCoordinate();
                try
                {
                    // Stage coordinates come from channel 0's metadata; a missing X, Y or Z keeps
                    // its default.
                    ArrayList meta = (ArrayList)m_NipFov.Channels[0].ImageOriginal.MetaData.NanoParameters;
                    NanoParameter nanoPm = null;
                    nanoPm = NanoParameter.GetParameter("X", meta);
                    if (null != nanoPm)
                    {
                        nanoCoords.X = Convert.ToDouble(nanoPm.Value);
                    }
                    nanoPm = NanoParameter.GetParameter("Y", meta);
                    if (null != nanoPm)
                    {
                        nanoCoords.Y = Convert.ToDouble(nanoPm.Value);
                    }
                    nanoPm = NanoParameter.GetParameter("Z", meta);
                    if (null != nanoPm)
                    {
                        nanoCoords.Z = Convert.ToDouble(nanoPm.Value);
                    }
                }
                catch (Exception e)
                { // punt
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), string.Format("Error parsing XYZ MetaData - {0}", e.Message));
                    return false;
                } // punt
                // assign fov data values
                fovStat.ID = args.FovID;
                fovStat.FovClass = m_NipFov.ClassID;
                // Stored as 1 or 0.
                int nView = (m_NipFov.Registered == true) ? 1 : 0;
                fovStat.Registered = nView;
                fovStat.FiducialCount = m_NipFov.Fiducials.Count;
                fovStat.FocusQuality = m_Settings.m_FocusQuality;
                fovStat.FiducialLocalizationPopAvg = m_Settings.m_FidLocalizationPopAvg;
                fovStat.FiducialNIRPctAvgDevPopAvg = m_Settings.m_FidNIRPctAvgDevPopAvg;
                fovStat.FiducialNIRPctStdDevPopAvg = m_Settings.m_FidNIRPctStdDevPopAvg;
                fovStat.FiducialPreLocalizationPopAvg = m_Settings.m_FidPreLocalizationPopAvg;
                fovStat.Coords.X = nanoCoords.X;
                fovStat.Coords.Y = nanoCoords.Y;
                fovStat.Coords.Z = nanoCoords.Z;
                fovStat.ReporterLengthPopAvg = m_Settings.m_ReporterLengthAvgObs;
                fovStat.ReporterLengthPopStd = m_Settings.m_ReporterLengthStdObs;
                // tabulate focus compensation metrics
                NanoParameter fa = null;
                string faTagStr = ScanInputTags.FocusAction.ToString();
                fovStat.FocusAction = (NanoFocusAction)0;
                // The first channel with a non-zero focus action sets the FOV's action.
                for (int i = 0; i < m_NipFov.Channels.Count; i++)
                {
                    fa = NanoParameter.GetParameter(faTagStr, (ArrayList)m_NipFov.Channels[i].ImageOriginal.MetaData.NanoParameters);
                    if (null != fa)
                    {
                        NanoFocusAction value = (NanoFocusAction)Convert.ToInt32(fa.Value);
                        if (0 != (int)value)
						{
							fovStat.FocusAction = value;
							break;
						}
                    }
                }
                // unload per-image-plane metrics from NipFov into NanoFov
                for (int j = 0; j < m_NipFov.Channels.Count; j++)
                { // j
                    NipChannel channel = m_NipFov.Channels[j];
                    fovStat.BackgroundLaplacianStd[j] = channel.m_BackgroundLaplacianStd;
                    fovStat.BackgroundIntensityAvg[j] = channel.m_BackgroundIntensityAvg;
                    fovStat.BackgroundIntensityStd[j] = channel.m_BackgroundIntensityStd;
					fovStat.AIMObserved[j] = m_Settings.m_AIMObserved[j];
					fovStat.PixelShiftInitialX[j] = m_Settings.m_PixelShiftInitialDx[j];
					fovStat.PixelShiftInitialY[j] = m_Settings.m_PixelShiftInitialDy[j];
					fovStat.FiducialIntensityAvg[j] = m_Settings.m_FiducialIntensityAvgObs[j];
					fovStat.FiducialIntensityStd[j] = m_Settings.m_FiducialIntensityStdObs[j];
					fovStat.ReporterIntensityAvg[j] = m_Settings.m_ReporterIntensityAvgObs[j];
					fovStat.ReporterIntensityStd[j] = m_Settings.m_ReporterIntensityStdObs[j];
                    fovStat.FiducialEPMS[j] = m_Settings.m_FidEPMS[j];
                    fovStat.ChTForm1[j] = channel.m_TransformVector[0];
                    fovStat.ChTForm2[j] = channel.m_TransformVector[1];
                    fovStat.ChTForm3[j] = channel.m_TransformVector[2];
                    fovStat.ChTForm4[j] = channel.m_TransformVector[3];
                    fovStat.ChTForm5[j] = channel.m_TransformVector[4];
                    fovStat.ChTForm6[j] = channel.m_TransformVector[5];
					// When saturation was detected the spots were invalidated, so the initial
					// count is reported instead.
					if (m_Settings.m_SpotCountSatDetected)
            		{ // record initial density
	                    fovStat.SpotCounts[j] = channel.m_InitialDotCount;
            		} // record initial density
					else
					{ // record tag density
	                    fovStat.SpotCounts[j] = channel.m_SpotCountFinal;
					} // record tag density
                } // j
                // iterate against the combination of accepted and rejected
                //	codes and bucketize by classid
                bool bWaterfallOn = (m_NipFov.ClassID > 0) ? true : false;
                // Per-class counts are kept for every FOV, but valid counts only accrue when the
                // FOV class is positive. ClassCountList must already hold each class ID that
                // occurs.
                foreach (NipRep rep in repArr)
                { // rep
                    int classID = rep.GetClassID();
                    int count = (int)fovStat.ClassCountList[classID];
                    fovStat.ClassCountList[classID] = count + 1;
                    string code = rep.GetCode();
                    SortedList lst = args.Lane.CodeList;
                    // skip nullspots
                    if (string.IsNullOrEmpty(code))
                    { // no code
                        continue;
                    } // no code
                    // verify that code is configured to lot
                    NanoCode nano = (NanoCode)lst[code];
                    // Codes not configured for the lane count only in the FOV totals above.
                    if (null == nano)
                    { // not found
                        continue;
                    } // not found
                    int count1 = (int)nano.ClassCountList[classID];
                    nano.ClassCountList[classID] = count1 + 1;
                    // gate valid count
                    if (classID == 1 && bWaterfallOn)
                    { // valid
                        nano.ValidCount = nano.ValidCount + 1;
                        fovStat.ValidCount = fovStat.ValidCount + 1;
                    } // valid
                } // rep
                // copy counts to resident records
                dict.CalculateAndApplyIncrements(args.FovID);
                ((IDisposable)dict).Dispose();
            } // lock code list
            catch (Exception e)
            { // punt
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                return false;
            } // punt
            finally
            { // unlock
                args.Lane.UnLock();
            } // unlock

            return bReturn;
        }
        /// <summary>
        /// Top-level file exporter
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool WriteResults(NanoAnalysisArgs args)
        {
            const bool flag = true;
            try
            { // eval save option
                // dotStats.csv is written first, then the legacy images and the code histogram.
                if (flag == args.WriteResults)
                { // write results
                    if (!WriteResultsFile(args))
                    { // results
                        return false;
                    } // results
                    if (!SaveLegacyFiles(m_Settings.m_OutputPathFilePrefix))
                    { // legacy supporting objects
                        string msg = m_Error;
                        // Wraps the inner error with this method's name.
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), msg);
                        return false;
                    } // legacy supporting objects
                } // write results
            } // eval save option
            catch (Exception e)
            { // punt
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                return false;
            } // punt
            return true;
        }
        /// <summary>
        /// Fascilitates export of dotStats.csv file
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool WriteResultsFile(NanoAnalysisArgs args)
        {
            NanoResultsFile writer = null;
            NanoFOV fov = null;
            NanoResultsHeader rh = null;
            bool bReturn = false;
            try
            { // results writer
                fov = GetFOV();
                if (null != fov)
                { // valid FOV
                    // The ID is set before the header is built from it.
                    fov.SetID(args.FovID);
                    rh = GetResultsHeader(fov);
                    if (null != rh)
                    { // valid header
                        writer = new NanoResultsFile( string.Format("{0}dotStats.csv", m_Settings.m_OutputPathFilePrefix ) );
                        writer.SetHeader(rh);
                        writer.SetFOV(fov);
                        bool ok = writer.Write();
                        bReturn = ok;
                        if (!ok)
                        { // failed write
                            m_Error = writer.GetError();
                        } // failed write
                    } // valid header
                    else
                    { // null header
                        m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Invalid ResultsHeader");
                    } // null header
                } // valid FOV
                else
                { // null FOV
                    m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Invalid FOV");
                } // null FOV
            } // results writer
            catch (Exception e)
            { // punt
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
            } // punt
            finally
            { // cleanup
                if (null != fov)
                {
                    ((IDisposable)fov).Dispose();
                }
                if (null != writer)
                {
                    ((IDisposable)writer).Dispose();
                }
                if (null != rh)
                {
                    ((IDisposable)rh).Dispose();
                }
            } // cleanup
            return bReturn;
        }
        private NanoResultsHeader GetResultsHeader(NanoFOV fov)
        {
            string tagName;
            string section;
            ArrayList list;
            NanoParameter item;
            string value;
            NanoResultsHeader header = new NanoResultsHeader();
            // Stamps the version into the options before they are attached to the header.
            m_AlgorithmOptions.SetSoftwareVersion( m_Version );
            header.SetAlgorithmOptions(m_AlgorithmOptions);
            list = header.AlgorithmOutputs;
            section = ConfigSectionTags.AlgImaging.ToString();
            // ID
            tagName = NIPOutputTags.fov.ToString();
            value = fov.GetID().ToString();
            item = new NanoParameter(ParameterType.nInt, section, tagName, tagName, value, "0", "0", "0", false);
            list.Add(item);
            // Registered
            tagName = NIPOutputTags.registered.ToString();
			bool bRegistered = m_NipFov.Registered;
            value = bRegistered.ToString();
            item = new NanoParameter(ParameterType.nInt, section, tagName, tagName, value, "0", "0", "0", false);
            list.Add(item);

            // FidCount
            tagName = NIPOutputTags.fiducialCount.ToString();
            value = m_NipFov.Fiducials.Count.ToString();
            item = new NanoParameter(ParameterType.nInt, section, tagName, tagName, value, "0", "0", "0", false);
            list.Add(item);
            // Class
            tagName = NIPOutputTags.FovClass.ToString();
            value = m_NipFov.ClassID.ToString();
            item = new NanoParameter(ParameterType.nInt, section, tagName, tagName, value, "0", "0", "0", false);
            list.Add(item);
            foreach (NipChannel ch in m_NipFov.Channels)
            { // record per-channel elements
                // One entry per channel, named by the base plus the ChannelCode name.
                tagName = "BackgroundLaplacianStd" + ((ChannelCode)ch.Code).ToString();
                float dValue = ch.m_BackgroundLaplacianStd;
                value = dValue.ToString();
                item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
                list.Add(item);
            }
            foreach (NipChannel ch in m_NipFov.Channels)
            { // record per-channel elements
                tagName = "BackgroundIntensityAvg" + ((ChannelCode)ch.Code).ToString();
                float dValue = ch.m_BackgroundIntensityAvg;
                value = dValue.ToString();
                item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
                list.Add(item);
            }
            foreach (NipChannel ch in m_NipFov.Channels)
            { // record per-channel elements
                tagName = "BackgroundIntensityStd" + ((ChannelCode)ch.Code).ToString();
                float dValue = ch.m_BackgroundIntensityStd;
                value = dValue.ToString();
                item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
                list.Add(item);
            }
            foreach (NipChannel ch in m_NipFov.Channels)
            { // record per-channel elements
                tagName = "AIMObserved" + ((ChannelCode)ch.Code).ToString();
                float dValue = m_Settings.m_AIMObserved[ch.ID];
                value = dValue.ToString();
                item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
                list.Add(item);
            }
            foreach (NipChannel ch in m_NipFov.Channels)
            { // record per-channel elements
                tagName = "PixelShiftInitialX" + ((ChannelCode)ch.Code).ToString();
                float dValue = m_Settings.m_PixelShiftInitialDx[ch.ID];
                value = dValue.ToString();
                item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
                list.Add(item);
            }
            foreach (NipChannel ch in m_NipFov.Channels)
            { // record per-channel elements
                tagName = "PixelShiftInitialY" + ((ChannelCode)ch.Code).ToString();
                float dValue = m_Settings.m_PixelShiftInitialDy[ch.ID];
                value = dValue.ToString();
                item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
                list.Add(item);
            }
			{ // record fid pre-localization avg
				tagName = "FiducialPreLocalizationPopAvg";
				float dValue = m_Settings.m_FidPreLocalizationPopAvg;
				value = dValue.ToString();
				item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
				list.Add(item);
			} // record fid pre-localization avg
			{ // record fid localization avg
				tagName = NIPOutputTags.FiducialLocalizationPopAvg.ToString();
				float dValue = m_Settings.m_FidLocalizationPopAvg;
				value = dValue.ToString();
				item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
				list.Add(item);
			} // record fid localization avg
			{ // record fid NIR pct avg dev
				tagName = NIPOutputTags.FiducialNIRPctAvgDevPopAvg.ToString();
				float dValue = m_Settings.m_FidNIRPctAvgDevPopAvg;
				value = dValue.ToString();
				item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
				list.Add(item);
			} // record fid NIR pct avg dev
			{ // record fid NIR pct std dev
				tagName = NIPOutputTags.FiducialNIRPctStdDevPopAvg.ToString();
				float dValue = m_Settings.m_FidNIRPctStdDevPopAvg;
				value = dValue.ToString();
				item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
				list.Add(item);
			} // record fid NIR pct std dev
			{ // focusQuality
				tagName = NIPOutputTags.FocusQuality.ToString();
				float dValue = m_Settings.m_FocusQuality;
				value = dValue.ToString();
				item = new NanoParameter(ParameterType.nDouble, section, tagName, tagName, value, "0", "0", "0", false);
				list.Add(item);
			} // focusQuality
            return header;
        }

        /// <summary>
        /// Acquires a memory lease if none is held
        /// </summary>
        public void AssertMemoryRequirements()
        {
            // A lease already held is kept. Process returns it in finally.
            if (null == m_MemoryLease)
            {
                m_MemoryLease = GetMemoryLease();
            }
        }
        /// <summary>
        /// Computes NanoDFT focus quality number for an FOV
        /// </summary>
        /// <param name="channelImages"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool AssessFocus(ArrayList channelImages)
        {
            // Initialisation and focus scoring only, with no detection.
            if (!InitializeFOV(channelImages))
            {
                return false;
            }
            if (!ScoreFocusQuality(m_NipFov))
            {
                return false;
            }
            // Here Registered means focus above 0.5, not channel registration.
            if (m_Settings.m_FocusQuality > 0.5f )
            {
                m_NipFov.Registered = true;
            }
            else
            {
                m_NipFov.Registered = false;
            }
            return true;
        }
        /// <summary>
        /// Tag an FOV that is populated with tags subject to a secondary dispersive alignment phenomenon
        /// </summary>
        /// <param name="spots"></param>
        /// <param name="bFidObjs"></param>
        /// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
        public bool FilterBesselNodes(ArrayList spots, [MarshalAs(UnmanagedType.U1)] bool bFidObjs)
        {
            // validate FOV
            if (null == spots)
            { // err
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Null fiducial list");
                return false;
            } // err
            // A radius below 2 turns the filter off and reports success.
            float max = m_Settings.m_FidFubarRadius;
            // bypass saturation filter
            if (max < 2.0D)
            {
                return true;
            }
            // allocate walker
            int wid = (int)System.Math.Ceiling(max);
            // One walker is reused for every spot; its ROI is reset per spot.
            NanoImageWalker walker = new NanoImageWalker(wid, wid);
            // iterate all FOV objects, looking for saturated spot
            int count = spots.Count;
            while (count-- > 0)
            { // count
                // Fiducial entries hold four spots each. Otherwise each entry is itself a list of
                // spots.
                if (bFidObjs)
                { // fid
                    int j;
                    NipFid fid = (NipFid)spots[count];
                    for (j = 4; j-- > 0; )
                    { // j
                        NipSpot spot = fid.m_Spots[j];
                        if (!FilterBesselNodes(walker, spot, wid, max))
                        { // error
                            return false;
                        } // error
                    } // j
                } // fid
                else
                { // blobs
                    System.Collections.ArrayList blobs = (System.Collections.ArrayList)spots[count];
                    int subcount = 0;
                    while ( subcount < blobs.Count )
                    { // subcount
                        NipSpot spot = (NipSpot)blobs[subcount];
                        if (!FilterBesselNodes(walker, spot, wid, max))
                        { // error
                            return false;
                        } // error
                        subcount++;
                    } // subcount
                } // blobs
            } // count
            // successful FOV validation and decongestion
            return true;
        }
        /// <summary>
        /// Removes small dim objects that lie close to a bright spot
        /// </summary>
        /// <param name="walker"></param>
        /// <param name="spot"></param>
        /// <param name="radiusX"></param>
        /// <param name="distMax"></param>
        /// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool FilterBesselNodes(NanoImageWalker walker, NipSpot spot, int radiusX, float distMax)
        {
            // Label values in the channel's binary image are 1-based spot indices, and 0 is
            // background.
            NipChannel ch = m_NipFov.Channels[spot.m_ChannelIndex];
            if ( !walker.SetNanoImage( ch.ImageBinary ) )
            {
                // punt
                return false;
            }
            // A false SetROI counts as nothing to check, not as an error.
            if ( !walker.SetROI( spot, radiusX, radiusX ) )
            { // interior object
                return true;
            } // interior object
            if ( !walker.FillDataArray() )
            { // failed walk
                // punt
                return false;
            } // failed walk
            int[] data = walker.Data;
            int iBSD = (int)spot.GetIntensityBS();
            int cnt = walker.DataCnt;
            while( cnt-- > 0)
            { // neighbor walk
                int tw = data[cnt];
                if( tw == 0 )
                {
                    continue;
                }
                // Label tw maps to spot tw - 1 in the channel.
                NipSpot spot2 = ch[tw - 1];
                const int DIMMER = 15;
                // Spots already marked -6, -2 or -4 are skipped.
                int cid = spot2.m_ClassID;
                // leave previously decongested spots alone
                if (cid == -6 || cid == -2 || cid == -4)
                { // removed
                    continue;
                } // removed
                // only dimmer objects are candidates
                int iBS2 = (int)spot2.GetIntensityBS();
                if (iBS2 >= iBSD)
                { // not dimmer
                    continue;
                } // not dimmer
                if (spot2.GetArea() > DIMMER)
                { // blob too large
                    continue;
                } // blob too large
                // filter out sufficiently distant objects
                float xDist = spot.GetDistanceSquared(spot2);
                // Compared squared. Example: radius 3 gives 9.
                double hiDist = (double)distMax * distMax;
                if (xDist >= hiDist)
                { // too far away
                    continue;
                } // too far away
                // Removal needs all of these: dimmer, area at most 15, within distMax, and below
                // 20 % of the reference. Example: reference 1000 removes a spot at 150 but keeps
                // one at 250. The reference itself fails the dimmer test.
                float tol = (float)iBS2 / (float)iBSD;
                float hi = 0.2f;
                if (tol >= hi)
                { // too bright
                    continue;
                } // too bright
                // remove the object
                spot2.m_ClassID = -6;
            } // neighbor walk
            return true;
        }
        /// <summary>
        /// Generates combinatorial code-based histogram with the code sequence as the key
        /// </summary>
        /// <param name="priorHist"></param>
        /// <returns></returns>
        public ArrayList GetCodeHistogram(ArrayList priorHist)
        {
            int i, j, k;
            ArrayList history;
            IndexedKeyValuePair kvp;
            // unload currently tracked code strings
            ArrayList reporters = m_NipFov.Reporters;
            // Counts valid reporters by code, with the count as key and the code as value. With a
            // prior histogram, the counts are merged into it and it is returned instead.
            int count = reporters.Count;
            history = new ArrayList(count);
            for (i = 0; i < reporters.Count; i++)
            { // i
                NipRep rep = (NipRep)reporters[i];
                if (rep.GetClassID() > 0)
                { // valid
                    string code = rep.GetCode();
                    // A linear search per reporter, so the cost grows with distinct codes times
                    // reporters.
                    for (j = 0; j < history.Count; j++)
                    { // cnt++
                        IndexedKeyValuePair pair = (IndexedKeyValuePair)history[j];
                        string comp = (string)pair.GetValue();
                        if (string.Equals(code, comp))
                        { // merge
                            pair.m_Key++;
                            break;
                        } // merge
                    } // cnt++
                    if (j >= history.Count)
                    { // add
                        kvp = new IndexedKeyValuePair(1, code, history.Count - 1);
                        history.Add(kvp);
                    } // add
                } // valid
            } // i
            // The order comes from IndexedKeyValuePair's own comparison.
            history.Sort();
            if (null == priorHist)
            { // set is assembled
                return history;
            } // set is assembled
            k = history.Count;
            while (0 != k--)
            { // k
                kvp = (IndexedKeyValuePair)history[k];
                int cnt = kvp.m_Key;
                string code = (string)kvp.GetValue();
                for (j = 0; j < priorHist.Count; j++)
                { // ii
                    kvp = (IndexedKeyValuePair)priorHist[j];
                    string dup = (string)kvp.GetValue();
                    if (0 == string.Compare(code, dup))
                    { // found match
                        kvp.m_Key += cnt;
                        break;
                    } // found match
                } // ii
                if (j < priorHist.Count)
                { // found match
                    continue;
                } // found match
                kvp = new IndexedKeyValuePair(cnt, code, k);
                priorHist.Add(kvp);
            } // k
            priorHist.Sort();
            return priorHist;
        }
        /// <summary>
        /// Restarts the stopwatch metric
        /// </summary>
        public void LapseTimePeriod()
        {
            m_PrevDateTime = DateTime.UtcNow;
        }
        /// <summary>
        /// Logs a plain string in the NIP KPI log file
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LogString(string str)
        {
            // Lines are buffered in memory and written by WriteLog at the end of Process.
            if (m_NanoLogList == null)
            {
                m_NanoLogList = new ArrayList();
            }
            m_NanoLogList.Add(str);
            return true;
        }
        /// <summary>
        /// Logs a time metric in the NIP KPI log file
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LogTimePeriod(string comment)
        {
            bool bReturn = true;
            DateTime cTime = DateTime.UtcNow;
            if (m_Settings.m_LogTimeEvents)
            {
                // Ticks are 100 ns units, so 10,000,000 ticks is one second. The baseline moves
                // even with logging off.
                long times = (long)(cTime.Ticks - m_PrevDateTime.Ticks);
                bReturn = LogString(string.Format("TimePeriod,{0},{1}", times, comment));
            }
            m_PrevDateTime = cTime;
            return bReturn;
        }
        /// <summary>
        /// Logs a time metric in the NIP KPI log file
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LogTimePoint(string comment)
        {
            DateTime cTime = DateTime.UtcNow;
            if (m_Settings.m_LogTimeEvents)
            {
                // False means logging is off, not that an error occurred.
                return LogString(string.Format("TimePoint,{0},{1}", cTime.Ticks, comment));
            }
            return false;
        }
        /// <summary>
        /// Generic image interpretation driver
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Process(NanoAnalysisArgs args)
        {
            bool flag = true;
            try
            { // spot vision experience
                // FovID keys the debug file names written during processing.
                m_Settings.m_EmbeddedControlBranch = true;
                m_Settings.m_FovIndex = args.FovID;
                flag = DetermineOutputFilepath(args);
                if (!flag)
                {
                    return false;
                }
                // Cloned so the changes made during processing stay off the caller's parameters.
                m_AlgorithmOptions = (NanoAlgorithmOptions)args.Parameters.Clone();
                SortedList codeList = args.Lane.CodeList;
                m_ReporterCodes = codeList;
                if (null == codeList)
                { // null code list
                    m_Error = "null code list reference";
                    flag = false;
                    return false;
                } // null code list
                if (codeList.Count == 0)
                { // empty code list
                    m_Error = "empty code list";
                    flag = false;
                    return false;
                } // empty code list
                // The first code's length sets m_NSpotType, so every code in the list is taken to
                // share it.
                NanoCode nanoCode = (NanoCode)m_ReporterCodes.GetByIndex(0);
                if (null == nanoCode)
                { // null first code
                    m_Error = "null first code reference";
                    flag = false;
                    return false;
                } // null first code
                if (string.IsNullOrEmpty(nanoCode.Code))
                { // invalid first code
                    m_Error = "invalid first code object";
                    flag = false;
                    return false;
                } // invalid first code
                m_Settings.m_NSpotType = nanoCode.Code.Length;
                AssertMemoryRequirements();
                // Tabulation runs only after successful processing, and a write failure is ANDed
                // in.
                flag = ProcessFOV(args.ChannelImages);
                if (flag)
                {
                    flag = TabulateFovResults(args);
                    if (args.WriteResults)
                    { // write_results
                        flag = WriteResults(args) && flag;
                    } // write_results
                }
                NipSettings ipm = m_Settings;
                // The log is saved even when processing failed, as long as no exception escaped.
                if (ipm.m_SaveLogFile)
                {
                    WriteLog(ipm.m_OutputPathFilePrefix + "DataLog.csv");
                }
            } // spot vision experience
            catch ( Exception e )
            { // punt
                m_Error = NanoFormat.ErrorMessage( MethodInfo.GetCurrentMethod(), e.Message );
                return false;
            } // punt
            finally
            { // release bulk memory
                // The lease goes back to the shared bank on every path.
                if( null != m_MemoryLease )
                {
                    m_MemoryBank.Cancel( m_MemoryLease );
                    m_MemoryLease = null;
                }
            } // release bulk memory
            return flag;
        }
        /// <summary>
        /// High-level driver
        /// </summary>
        /// <param name="channelImages"></param>
        /// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
        public bool ProcessFOV(ArrayList channelImages)
        {
            // Order matters: registry keys before options (the relationships read
            // m_RegistrationKey), options before detection, detection before registration, and
            // registration before grouping.
            if (!ReadRegistry())
            {
                return false;
            }
            if (!InitializeFOV(channelImages))
            {
                return false;
            }
            LogTimePoint("InitializeFOV_)");
			// Focus is scored before detection only for method 3; the fiducial retry in
			// RegisterChannels reads the score.
			if (m_Settings.m_FocusQualityMethod == 3)
			{
	            if (!ScoreFocusQuality(m_NipFov))
	            {
	                return false;
	            }
	            LogTimePoint("FocusQuality_)");
			}
			if (!LocateSpots())
			{ // could not extract spots
				return false;
			}
            // The remaining lease is released once every channel has been detected.
            NanoMemoryLease lease = m_MemoryLease;
            if (null != lease)
            {
                lease.Cancel();
            }
            // save background-subtracted pre-registration green image for green-to-yellow subtraction
            SafeIplImage imgInWk = null;
            // Must be captured before RegisterChannels; it is consumed after registration.
            if (3 == m_Settings.m_SubtractGreenFromYellow)
            { // bkg-sub-green image
                imgInWk = GetPreRegBkgSubGreenImg();
            } // bkg-sub-green image
			if( !RegisterChannels() )
            {
                return false;
            }
            if (3 == m_Settings.m_SubtractGreenFromYellow)
            { // green-to-yellow removal
                if (!RemoveGreenFromYellow3(imgInWk))
                { // green-to-yellow removal
                    return false;
                } // green-to-yellow removal
            } // green-to-yellow removal
            // remove dim objects near bright fiducial spots
            if (!FilterBesselNodes(m_NipFov.Fiducials, true))
            { // filter fiducials
                return false;
            } // filter fiducials
            // remove dim objects near bright group spots
            if (!FilterBesselNodes(m_NipFov.Groups, false))
            { // filter groups
                return false;
            } // filter groups
            // map linked spots into unique code strings
            if (!LocateReporters())
            { // could not group reporters
                return false;
            }
            return true;
        }
        /// <summary>
        /// Saves a code histogram as a comma-delimited file
        /// </summary>
        /// <param name="hist"></param>
        /// <param name="pathfile"></param>
        /// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool SaveCodeHistogramToCSV(ArrayList hist, string pathfile)
        {
            int j;
            StreamWriter sw = null;
            bool bReturn = true;
            try
            { // write
                sw = new StreamWriter(pathfile);
                j = hist.Count;
                // Written from the end of the list, so lines appear in reverse sort order, each as
                // "code,count,".
                while (0 != j--)
                { // j
                    IndexedKeyValuePair kvp = (IndexedKeyValuePair)hist[j];
                    string sKey = (string)kvp.GetValue();
                    sw.WriteLine("{0},{1},", sKey, kvp.m_Key);
                } // j
            } // write
            catch (Exception e)
            { // punt
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                bReturn = false;
            } // punt
            if (null != sw)
            {
                sw.Close();
            }
            return bReturn;
        }
        /// <summary>
        /// Serializes color overlay
        /// </summary>
        /// <param name="pathfileprefix"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveColorOverlay(string pathfileprefix)
        {
            int iMax, iMin;
            bool bReturn = false;
            bool bScratch = false;
            ArrayList streams = new ArrayList();
            SafeIplImage sfImg, sfPurge = null;
            // eval run mode
            NipSettings ipm = m_Settings;
            // A 16-bit scratch image is needed whenever a purge or registration step replaces the
            // channel image.
            if (ipm.m_PurgeInvalidsFromColorOverlay
                || ipm.m_PurgeNoiseFromColorOverlay
                || ipm.m_PurgeValidsFromColorOverlay
                || (ipm.m_RegisterColorOverlay && m_NipFov.Registered))
            { // alloc scratch image
                bScratch = true;
                sfPurge = SafeIplImage.CreateNew(m_NipFov.Width, m_NipFov.Height, 16, 1);
            } // alloc scratch image
            // Scale limits are computed once, before any per-channel processing.
            bReturn = OptimizeScalingParameters(m_NipFov);
            foreach (NipChannel ch in m_NipFov.Channels)
            { // ch
                iMin = (int)(double)m_NipFov.m_ScaleMins[ch.ID];
                iMax = (int)(double)m_NipFov.m_ScaleMaxs[ch.ID];
                sfImg = ch.ImageOriginal.IplImagePtr;
                if (m_Settings.m_PurgeNoiseFromColorOverlay)
                { // no background drift
                    bReturn = ThresholdBackgroundPixels(ch, sfImg, sfPurge);
                    sfImg = sfPurge;
                } // no background drift
                if (m_Settings.m_RegisterColorOverlay && m_NipFov.Registered)
                { // preregister chips
                    // The registered copy replaces the scratch image, and the previous scratch is
                    // closed.
                    SafeIplImage sfInput = NanoChannelRegisterer.RegisterImage(sfImg, ch.m_TransformVector, ch.m_BackgroundIntensityAvg);
                    sfPurge.Close();
                    sfPurge = sfInput;
                    sfImg = sfInput;
                } // preregister chips
                ipm = m_Settings;
                if (ipm.m_PurgeInvalidsFromColorOverlay || ipm.m_PurgeValidsFromColorOverlay)
                { // toss purged codes
                    // Returns a new background image that replaces the scratch one; the pass width
                    // is 5.
                    SafeIplImage sfInput = PurgeColorOverlay(sfImg, ch.ID, ipm.m_ColorOverlayMinFilterWidth, 5);
                    sfPurge.Close();
                    sfPurge = sfInput;
                } // toss purged codes
                NanoImage flatImg = null;
                NanoImage src = ch.ImageOriginal;
                if (bScratch)
                { // use processed image
                    // When any processing ran, the scratch image is what gets scaled.
                    src = NipIO.ToNanoImage(sfPurge);
                } // use processed image
                if (m_Settings.m_FlattenColorOverlay)
                { // background and signal flatten
                    flatImg = GetFlattenedCopyOfRawImage(ch);
                    src = flatImg;
                } // background and signal flatten
                // Linear 8-bit scaling between the per-channel min and max from
                // OptimizeScalingParameters.
                NanoImage dst = src.ScaleImageTo8Bit(iMin, iMax);
                streams.Add(dst);
                if (m_Settings.m_FlattenColorOverlay && null != flatImg)
                { // free
                    ((IDisposable)flatImg).Dispose();
                } // free
            } // ch
            if (bScratch)
            { // purged
                sfPurge.Close();
            } // purged
            // export images
            NanoImage three = NanoImageFile.Convert8BitImagesTo24BitBGR(streams);
            SafeIplImage sfOutput = three.IplImagePtr;
            try
            { // save delegation
                bReturn = SaveIplImage(pathfileprefix + "ColorOverlay." + m_Settings.m_ColorOverlayExtension, sfOutput);
            } // save delegation
            catch (Exception e)
            { // punt
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), e.Message);
                bReturn = false;
            } // punt
            foreach (NanoImage stream in streams)
            { // release generations of images
                NanoImage nano = stream;
                if (null != nano)
                {
                    ((IDisposable)nano).Dispose();
                }
            } // release generations of images
            if (null != three)
            {
                ((IDisposable)three).Dispose();
            }
            return bReturn;
        }
        /// <summary>
        /// Saves file exports required for autocaller
        /// </summary>
        /// <param name="pathfileprefix"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveLegacyFiles(string pathfileprefix)
        {
            bool bReturn;
            string codeHistPathFile;
            bool bSaveChannelImages = m_Settings.m_SaveSeparateChannelImages;
            m_PrevDateTime = DateTime.UtcNow;
            // Images are saved only with m_SaveImages; the code histogram is always written.
            if (m_Settings.m_SaveImages)
            { // save images
                bReturn = SaveColorOverlay(pathfileprefix); // color image of channels 1-3
                if (!bReturn)
                {
                    return false;
                }
                bReturn = SaveDotsImage(pathfileprefix);
                if (!bReturn)
                {
                    return false;
                }
				if( bSaveChannelImages )
				{ // save images channel-by-channel
					bReturn = SaveDotsImagePerChannel( pathfileprefix );
					if( !bReturn )
					{ // save images channel-by-channel
						return false;
					} // save images channel-by-channel
				} // save images channel-by-channel
                bReturn = SaveGroupsImage(pathfileprefix);
                if (!bReturn)
                {
                    return false;
                }
            } // save images
            codeHistPathFile = pathfileprefix + "string_codes.csv";
            // A fresh histogram of this FOV only.
            ArrayList hist = GetCodeHistogram(null);
            bReturn = SaveCodeHistogramToCSV(hist, codeHistPathFile);
            hist = null;
            return bReturn;
        }
        /// <summary>
        /// Sets the listed pixel indices of a 16-bit single channel image to a value
        /// </summary>
        /// <param name="indices"></param>
        /// <param name="image"></param>
        /// <param name="value"></param>
        public unsafe void SetIndices16u(System.Collections.Generic.List<int> indices, SafeIplImage image, ushort value)
        {
            // Does nothing unless the image is 16-bit single-channel. Indices at or past the pixel
            // count are skipped.
            if ((image != null) && (image.depth == 16)
                && (image.nChannels == 1))
            {
                int maxIndex = image.height * image.width;
                ushort* buffer = (ushort*)image.imageData;
                foreach(int index in indices)
                {
                    // Used directly as a pixel offset, which assumes rows without padding.
                    if (index < maxIndex)
                    { // restrict indices
                        buffer[index] = value;
                    } // restrict indices
                }
            }
        }
        /// <summary>
        /// Sets the listed pixel indices of an 8-bit image to a color
        /// </summary>
        /// <param name="indices"></param>
        /// <param name="image"></param>
        /// <param name="color"></param>
        public unsafe void SetIndices8u(System.Collections.Generic.List<int> indices, SafeIplImage image, CvScalar* color)
        {
            if ((image != null) && (image.depth == 8))
            {
                // Writes one byte per image channel from the scalar. Example: 255.0 becomes 0xFF.
                int nOrdinates = image.nChannels;
                int maxIndex = image.height * image.width;
                double* pColor = (double*)color;
                foreach(int index in indices)
                {
                    if (index < maxIndex)
                    { // restrict indices
                        int n = nOrdinates;
                        sbyte* pChar = (sbyte*)image.imageData + index * nOrdinates;
                        while (n-- > 0)
                        { // n
                            pChar[n] = (sbyte)((uint)pColor[n] & 0xff);
                        } // n
                    } // restrict indices
                }
            }
        }
        /// <summary>
        /// Writes a NanoIO log file
        /// </summary>
        /// <param name="fullfilename">filename</param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteLog(string fullfilename)
        {
            NanoLogFile log = new NanoLogFile(fullfilename);
            // Create overwrites any existing log. Close runs even if Open failed.
            bool bReturn = log.Open(FileMode.Create);
            if (bReturn)
            {
                log.ColumnNames.Add("Name");
                log.ColumnNames.Add("Value");
                log.ColumnNames.Add("Comments");
                bReturn = log.Write(m_NanoLogList);
            }
            log.Close();
            return bReturn;
        }
        /// <summary>
        /// Returns the distance to a fixed debugging location when the point lies near it
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        internal double BreakAt(double x, double y)
        {
            double dist = 0;
            // Non-zero only inside a 6 x 12 box around (125.8, 56.7).
            if ((x > 122.8) && (x < 128.8) && (y > 50.7) && (y < 62.7))
            {
                double temp = y - 56.7;
                double temp2 = x - 125.8;
                dist = Math.Sqrt(temp2 * temp2 + temp * temp);
            }
            return dist;
        }
        /// <summary>
        /// Releases the field of view and the memory lease
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal ICCCKey m_ICCCKey;
		internal RegistrationKey m_RegistrationKey;
        internal SpotDensityLimitKey m_SpotDensityLimitKey;
        internal NanoFOV m_NanoFov;
        internal NanoSpotGrouper m_Grouper;
        internal NipFOV m_NipFov;
        internal NipSettings m_Settings;
        internal System.Collections.ArrayList m_NanoLogList;
        internal System.Collections.ArrayList m_ResearchValueNames;
        internal System.DateTime m_PrevDateTime;

        /// <summary>
        /// Replaced by a clone of args.Parameters on every Process call.
        /// </summary>
        public NanoAlgorithmOptions m_AlgorithmOptions;

        public System.Collections.SortedList m_ReporterCodes;

        /// <summary>
        /// Holds error string from last method exception
        /// </summary>
        private string m_Error;
        /// <summary>
        /// Holds version number
        /// </summary>
        private string m_Version;
        /// <summary>
        /// Static and shared by all instances; created in the static constructor.
        /// </summary>
        private static NanoMemoryBank m_MemoryBank;
        /// <summary>
        /// Held only while Process runs, and null otherwise.
        /// </summary>
        private NanoMemoryLease m_MemoryLease;
    }
}
