using System;
using System.Linq;
using TalviTo.NanoCore;
using TalviTo.NanoIO;


namespace TalviTo.NanoScout.StringCalling {
	/// <summary>
	/// Segments a masked image in place. Each 32-bit pixel is rewritten so the top 12 bits hold
	/// control flags (spot, removed, peak) and the low 20 bits hold a segment label. Labels
	/// therefore run up to 1,048,575, well above LABEL_LIMIT.
	/// </summary>
	internal class NanoImageSegmentor {

		#region Hardcoded Control Values
		//
		// We could make these hooked up to settings variables, but I'm not sure the spot counting algorithm
		// really needs to change these individually
		//

		// The label used to mark a spot 
		static public int CTRL_SPOT			= 0x40000000;
		// The label used to mark a spot that failed due to being too small
		static public int CTRL_REMOVED		= 0x20000000;
		// The label used to mark a peak
		static public int CTRL_PEAK			= 0x10000000;

		// Mask of 1111 1111 1111 0000 0000 0000 0000 0000
		static public int MASK_CTRL 		= unchecked((int)0xFFF00000);
		// Mask that removes control portion of data...ie the complement of MASK_CTRL
		static public int MASK_LABEL		= 0x000FFFFF;
		// The maximum number of labels allowed in an image
		static public int LABEL_LIMIT		= 0x00012C00; // 76,800 = 320 x 240
		#endregion // Hardcoded Control Values
       
        #region Fields

        string m_Error;
		/// <summary>
		/// Points into the pixel buffer of the image passed to Segment. Segment overwrites that
		/// image's pixels, so the caller's image holds the labels afterwards.
		/// </summary>
		unsafe int *m_TopoData;
		int m_H;
		int m_W;
		/// <summary>
		/// Number of pixels with a value above zero, set by GetSortedPixels. It is also the number
		/// of filled entries in the sorted arrays.
		/// </summary>
		int m_SegmentCount;
		int m_LabelCount;
		int m_CounterNew;
		int m_CounterExtend;
		int m_CounterRemove;
		int m_CounterEquiHeight;
		#endregion // Fields

        #region Constructors
        unsafe public NanoImageSegmentor() {
			m_Error = null;
			m_TopoData = null;
			m_H = 0;
			m_W = 0;
			m_SegmentCount = 0;
			m_LabelCount = 0;
			m_CounterNew = 0;
			m_CounterExtend = 0;
			m_CounterRemove = 0;
			m_CounterEquiHeight = 0;
		}

        #endregion // Constructors






        #region Public Members

		public string Error {
			get { return m_Error; }
		}

		/// <summary>
		/// Gets the number of pixels in the image that did not qualify as part of the mask.
		/// </summary>
		public int BackgroundArea {
			// Only meaningful after Segment. For example, a 320 x 240 image with 1,000 positive
			// pixels gives 76,800 - 1,000 = 75,800.
			get { return m_W*m_H - m_SegmentCount; }
		}

		public int LabelCount {
			get { return m_LabelCount; }
		}

		/// <param name="maskedTopo">A single channel template background subtracted image.</param>


		/// <summary>
		/// Masked laplacian's segmentation breaks the  'masked laplacian' into 'segments'
		///   - A 'segment' is collection of 'significant pixels' that are
		///      connected to one another in a 3-8 neighborhood.  The 'singificance'
		///      of each pixel is based upon the masking of the 'topo' laplacian.
		///
		/// This function only covers the first 2 steps of segmentation.  It assumes that
		/// the 'mask' has already been applied in order to remove background noise (based upon the
		/// known statistics of the noise).
		///
		/// Segmentation works like this:
		///  1) it first finds all 'peaks' in the laplacian.   These are points in the laplacian with
		///     higher values are peaks (local maximums in the image's surface).  Every peak starts
		///     a new 'segment'.  We use the union of 3-8 neighborhoods to grow 'segments'.
		///
		///  2) the remaining unsegmented points in the laplacian - by themselves - are not large enough
		///      to be spots (given our relatively weak signal with relatively strong noise).  However, they
		///      grow segments.  These points are segmented by running iteratively, from the highest point
		///      to the lowest point, fitting them into the 3-8 neighborhood of 'segments'.
		///      
		///   3) all the segments are removed that do not meet a 'min segment size' ... later in the algorithm
		///       chain (we later 'label' the segments)
		/// </summary>
		unsafe public void Segment(NanoImage maskedTopo) {

			// The buffer is read as 32-bit signed ints, so the image must store one int per pixel.
			SafeIplImage image = maskedTopo.IplImagePtr;
			m_TopoData = (int *)image.imageData;
			m_H = image.height;
			m_W = image.width;

			// Built an array of the 'topo' pixel values that are greater than zero... sorted in ascending order
			// we traverse this from the largest to the smallest values
			// Note that this may not be very efficient for large images : ~ 320x240
			int [] sortedIndices;
			int [] sortedVals;

			// Counted with the same "> 0" test that GetSortedPixels uses, so the arrays are sized
			// exactly to the entries it writes.
			int spotPixelCount = this.GetMaskedCount();
			sortedIndices = new int[ spotPixelCount ];
			sortedVals = new int[ spotPixelCount ];
			GetSortedPixels(sortedVals, sortedIndices);

			// Get prepared for a lot of array math....
			// we are going to walk through the sortedVals/Indices as arrays
			int j;
			int index;
			int val;
			int segment_id;
			int found_same;
			int found_other;
			int nbr_value;
			int nbr_count;
			int nbr_this;
			int nbr_label;

			int segment_count = 0;
			// The arrays are sorted ascending, so starting at the last entry walks pixels from the
			// highest value down.
			int i_segmentID = m_SegmentCount-1;

			NanoHood neighborhood = new NanoHood(m_H, m_W);
			int [] nbr_order = new int[4];

			// Holds at most one equal-valued neighbor waiting to be processed. -1 means none, and
			// it can never equal a sorted value because all of those are above zero.
			int next_index = -1;
			int next_value = -1;
			
			while( i_segmentID >= 0 ) {
				index = sortedIndices[i_segmentID];
				val = sortedVals[i_segmentID];

				// PHASE 1 : segments the peaks !
				// a queued neighbor with the same value is handled first, already segmented pixels are skipped
				if (val != next_value) {
					// A value different from the queued one is taken straight from the sorted list
					// and that entry is consumed.
					--i_segmentID;
				} else {
					// A queued neighbor goes first. The sorted entry is not consumed, so the same
					// entry is looked at again on the next pass.
					if (next_index >= 0) {
						index = next_index;
						next_index = -1;
					} else {
						// A control flag here means the pixel was already labeled as a queued
						// neighbor, so its own sorted entry is skipped.
						if( ( m_TopoData[ index ] & MASK_CTRL) > 0 ) {
							--i_segmentID;
							continue;
						}
					}
				}
				// it walks the neighbors and marks the same value and then queues the watershed values
				nbr_count = neighborhood.GetNeighborsOrdered(index, nbr_order);
				found_same = 0;
				found_other = 0;
				segment_id = 0;
				j = 0;
				for( ; j < nbr_count; ++j ) {
					nbr_this = nbr_order[j];
					nbr_value = m_TopoData[nbr_this];

					// For a pixel not yet labeled, the low 20 bits are its raw value. That is why
					// comparing it with val finds equal-height neighbors.
					nbr_label = nbr_value & MASK_LABEL;
					if ((nbr_value & CTRL_SPOT) > 0) {
						// Segment ids start at 1, so the initial 0 never matches a real label.
						// Consecutive neighbors with the same label count once.
						if (nbr_label!=segment_id) {
							segment_id = nbr_label;
							++found_same;
						}
					} else if (nbr_label == val && next_index<0) {
						// it's a 'maybe' -- it may be a peak as well ( so queue it up for processing)
						next_index = nbr_this;
						// Only the first equal-valued neighbor is queued. Later ones wait for
						// their own sorted entries.
						next_value = nbr_label;
					}
				}

				// With 3-8 connected neighborhood...we can have either 0, 1, or 2(but never 3+) pixels with the neighborhood
				if (found_same==1) {
					// assign to the single neighboring segment
					m_TopoData[index] = segment_id | CTRL_SPOT;
					
				} else if (found_same>1) {
					// do not segment, found some other's neighborhood's , change this to a ridge
					m_TopoData[index] = CTRL_REMOVED;

				} else {
					// found nothing! create a new peak
					if (segment_count < LABEL_LIMIT) {

						// A pixel touching a segment only diagonally is made a ridge rather than a
						// new peak, which keeps neighboring segments apart.
						found_other = 0;
						int[] diagonalNeighborhood = neighborhood.GetDiagonalNeighbors(index);
						j = 0;
						for( ; j < 4; ++j ) {
							nbr_this = diagonalNeighborhood[ j ];
							// A negative index marks a diagonal position outside the image.
							if( nbr_this <= -1 )
								continue;
							nbr_value = m_TopoData[nbr_this];
							if( ( nbr_value & CTRL_SPOT ) > 0 ) {
								++found_other;
							}
						}

						if (found_other==0) {
							// DEFINITELY create a new segment
		
							++segment_count;
							// Labels are 1-based; 0 is kept as the "no segment" value in the
							// neighbor scan.
							m_TopoData[index] = segment_count | CTRL_SPOT | CTRL_PEAK; // mark as spot and as peak
						} else {
							// a diagonal neighbor already belongs to a segment
							m_TopoData[index] = CTRL_REMOVED;
						}

					} else {
						// Once LABEL_LIMIT (76,800) segments exist, further peaks are marked
						// removed instead of labeled.
						m_TopoData[index] = CTRL_REMOVED;
					}
				}
			}
		
			m_LabelCount = segment_count;

		} // Segment

		#endregion // Public Members

		#region Private Helper Methods

		/// <summary>
		/// Zero and negative pixels are background and are not counted.
		/// </summary>
		unsafe private int GetMaskedCount() {
			int i = 0;
			int spotPixelCount = 0;
			int totalPixels = m_W * m_H;

			int* inputData = m_TopoData;
			for (i = 0; i < totalPixels; ++i) {
				if (inputData[i] > 0) {
					spotPixelCount++;                
				}

			}
			return spotPixelCount;
		}

		/// <summary>
		/// Drops all control flags and keeps the 20-bit label, e.g. 0x40000005 becomes 5.
		/// </summary>
		unsafe private void EraseBoarderPixels() {
			int cnt = ( m_W * m_H );
			int * mask = m_TopoData;

			int val;
			for( ; cnt != 0; --cnt ) {
				val = *mask;
				*mask = ( val & MASK_LABEL );
				++mask;
			}
		}



		/// <summary>
		/// Walks the image from the last pixel to the first. aVals and aInds must each hold at
		/// least as many entries as there are positive pixels.
		/// </summary>
		unsafe private void GetSortedPixels(int [] aVals, int [] aInds) {
			int index = 0;                  // index for aVal[] and aInds[]
			int i;                          // index into image
			int val;                        // value at index
			
			// the image is the masked laplacian...

			int total = m_W * m_H;
			i = total;

			int *i_img = m_TopoData + total;
			for( ; i != 0; --i ) {
				i_img--;
				val = *i_img;
				if( val > 0 ) {
					aVals[ index ] = val;
					// i counts down from the pixel total, so the pixel index is i - 1.
					aInds[ index ] = i - 1;
					++index;
				}
			}
			// Segment starts its walk from this count, so it must be set before sorting is used.
			m_SegmentCount = index;

			// sort the array created above
			Array.Sort(aVals, aInds, 0, index );
		}

		#endregion // Private Helper Methods

















		#region Export
		/// <summary>
		/// This method morphs the default labeled image
		/// into one of the watershed variants
		///
		///
		/// NOTE: only one var at a time
		///  if you wish to get another variant, you must call this method again
		/// 
		/// </summary>
		unsafe static public NanoImage GetLabeledImageVariant(NanoImage labeledImage, int variant)
		{
			// Builds a new 16-bit image from a labeled one. The Spots variant keeps the label
			// modulo 256. The Flags variant encodes spot as 2, removed as 4 and peak as 8, so a
			// peak pixel becomes 8 | 2 = 10. Any other variant leaves the new image as
			// constructed.
			short * wsimg;
			int * imgdata;
			int total;
			int val;
			int ival;
			int is_ctrl;
			int is_peak;
			int is_spot;
			NanoImage watershedImg = new NanoImage(labeledImage.Height, labeledImage.Width);
			imgdata = (int *)labeledImage.ImageDataPtr;
			wsimg = (short *)watershedImg.ImageDataPtr;
			total = labeledImage.PixelCount;
			
			if (variant == (int)Constants.LabeledImageVariant.Spots) {
				for( ; total > 0; --total ) {
					val = *imgdata++;
					// The control bits are multiples of 256, so 0x40000105 % 256 = 5. Labels above
					// 255 wrap, e.g. 300 gives 44. A negative int gives a negative remainder in
					// C#, which is clamped to 0.
					ival = val % 256;
					if (ival<0) ival = 0;
					*wsimg = (short)ival;
					++wsimg;
				}
			} else if (variant == (int)Constants.LabeledImageVariant.Flags) { // flags
				for( ; total > 0; --total ) {
					val = *imgdata++;
					is_spot = val & CTRL_SPOT;
					is_spot = ( is_spot > 0 ) ? 2 : is_spot;
					is_ctrl = val & CTRL_REMOVED;
					is_ctrl = ( is_ctrl > 0 ) ? 4 : is_ctrl;
					is_peak = val & CTRL_PEAK;
					is_peak = ( is_peak > 0 ) ? 8 : is_peak;
					*wsimg = (short)( is_peak | is_ctrl | is_spot );
					++wsimg;
				}
			}
			return watershedImg;
		}
			
		/// <summary>
		/// Overwrites any existing file at filepath. Both the variant image and the file object are
		/// disposed before returning.
		/// </summary>
		static public bool SaveLabeledImage(NanoImage labeledImage, String filepath, int variant) {
			NanoImage imgToSave = GetLabeledImageVariant(labeledImage, variant);
			NanoImageFile file = new NanoImageFile(filepath);
			file.WriteMode = NanoIO.Constants.NanoImageFileWriteMode.Overwrite;
			file.AddPage(imgToSave);
			bool success = file.Write();
			imgToSave?.Dispose();
			file?.Dispose();
			return success;
		}
		#endregion
	}


}
