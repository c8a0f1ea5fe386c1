using System;
using System.Linq;
using System.Reflection;

using TalviTo.Utilities;
using TalviTo.NanoCore;

namespace TalviTo.NanoScout.StringCalling
{
	/// <summary>
	/// 
	/// This class segments the laplacian from the 'topo'.
	/// - It will first mask the laplacian with the laplacian threshold
	/// - Second it will segment the masked laplacian to create labeled/segmented images
	/// 
	/// </summary>
	internal partial class NanoChannelSegmentor: IDisposable
	{
		// ReSharper disable once FieldCanBeMadeReadOnly.Local
		NanoImageProcessor m_Nip;
		NipChannel m_Channel;
		bool m_SaveLaplacianPoints;
		bool m_SavePartialLaplacianImageToCsv;

		bool m_ValidState;
		int m_ChannelHeight;
		int m_ChannelWidth;
		string m_Error;

		public NanoChannelSegmentor( NanoImageProcessor nip ) {
            m_Nip = nip;
            m_Channel = null;
            m_SaveLaplacianPoints = false;
            m_SavePartialLaplacianImageToCsv = false;
            m_ChannelHeight = 0;
            m_ChannelWidth = 0;
            m_ValidState = this.ApplyAlgorithmOptions();
        }
		
		private void ReleaseReferences() {
			m_Nip = null;
			m_Channel = null;
		}

		public string GetError() {
			return m_Error;
		}

		// This is where the algorithm settings are set...
		
		private bool ApplyAlgorithmOptions() {
			NanoImageProcessor nip = m_Nip;
			if (nip==null) return false;

			if ( ! nip.m_Settings.m_ResearchMode ) {
				m_SaveLaplacianPoints = false;
			}

			return true;
		}

        // ---------------- Background Statistics - for the topo image - at the beginning of segmentation -----------------


		/// <summary>
		/// Calcuates the Background Mode and Background Mean for the image.
		/// Also creates the histogram used to calculate the mode/mean and stores the data in the channel
		/// </summary>
		private bool CalcBackgroundMean(NipChannel channel) {
			// GetHist16U drops values of 4096 and above, so only pixels exactly at 4095 count
			// toward saturation.
			int bins = 4096;
			SafeIplImage image = channel.ImageOriginal.IplImagePtr;

			if (image.depth!=(int)Constants.iDepth.IPL_DEPTH_16U) {
				m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "Invalid image type" );
				return false;
			}
			// create histograms from background
			int[] hist = new int[bins];
			// get the histogram on the whole image, using bins for the full histogram
			bool success = GetHist16U(image, hist);
			if (!success) {
				return false;
			}


			// calc hist stats, the saturation bin is left out
			int max = 0;
			// If every bin below 4095 is empty the mode stays 4096 with count 0. Scanning downward
			// with a strict comparison picks the highest bin on ties.
			int mode = bins;
			for(int i=bins-2;i>=0;--i) {
				int n = hist[i];
				if (n>max) {
					max = n;
					mode = i;
				}
			}
			channel.m_BackgroundMode = mode;
			channel.m_BackgroundModeCount = max;

			// The mean is taken as the mode, not averaged.
			float pmean = mode;
			channel.m_BackgroundMean = pmean;

			channel.m_SaturationCount = hist[ bins - 1 ];

			// A failed background still returns success; the caller sees it only through ClassID.
			// Limits are indexed by channel ID.
			if (pmean< m_Nip.m_Settings.m_BackgroundIntensityMin[ channel.ID ]) {
				channel.ClassID = (int)Constants.NanoScoutMessageID.BG_FAIL_TOO_DARK;
			}
			if (channel.m_BackgroundMean > m_Nip.m_Settings.m_BackgroundIntensityMax[ channel.ID ]) {
				m_Channel.ClassID = (int)Constants.NanoScoutMessageID.BG_FAIL_TOO_LIGHT;
			}

			return success;
		}


		/////



		/// <summary>
		/// This function creates a histogram of the image taken at positive 'peaks'
		/// in a very specific way.  The pixel's left and right neighbors are examined.  
		/// If the pixel is higher in value than both neighbors it is considered a 'peak'
		/// 
		/// NOTE: the image should be 'accelerated'
		/// 
		/// The result is a histogram, of length 'range', where each bin represents
		/// the count of locations in the image with a 'peak' value equal to the bin.
		/// 
		/// The input image is shifted by 'shift' to handle negative values...
		/// So the input pixel image + shift are the actual values used in the finding of
		///  'peaks'
		/// </summary>
        unsafe private int[] CalcPeakHistFrom32F(SafeIplImage image, float shift, int range) {
			if (image==null) {
				m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "Invalid input args" );
				return null;
			}
			if (range<1) {
				m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "Invalid input args" );
				return null;
			}

			unsafe {
				float *orig = (float *)image.imageData;
				int w = image.width, h = image.height;
				if ( h < 3 || w < 3 || image.depth != (int)Constants.iDepth.IPL_DEPTH_32F || orig == null ) {
					m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "Invalid input image" );
					return null;
				}

				int[] hist = new int[range];

				// loop over rows
				float fmin, fmax, fval;
				int val;
				for( int y = 0; y < h; ++y ) {
					// skip the left border pixel
					++orig;
					// The pointer advances exactly w floats per row, so rows must be packed with
					// no padding. Peaks must be strictly above both horizontal neighbours.
					for( int x = w - 2 ; x > 0; --x, ++orig ) {
						fval = *orig;
						fmin = *(orig - 1);
						fmax = *(orig + 1);
						if( fval > fmin && fval > fmax ) {
							// Truncates toward zero; values below 0 or at or above range are
							// counted in the end bins.
							val = (int)( fval + shift );
							if( val < 0 )
								hist[ 0 ]++;
							else if( val < range )
								hist[ val ]++;
							else
								hist[ range - 1 ]++;						
						}
					}
					// skip the right border pixel
					++orig;
				}
				return hist;
			}
		}
        
        private NanoImage CreateEmptySegmentation(NanoImage image) {
            return new NanoImage( SafeIplImage.CreateNew( image.IplImagePtr, (int)Constants.iDepth.IPL_DEPTH_32S, 1 ) );
        }
        


		/// <summary>
		/// Generates a histogram from a 16bit image
		/// </summary>
        unsafe private bool GetHist16U(SafeIplImage image, int[] hist) {
			unsafe {
				int bins = hist.Length;
				int cnt = image.width * image.height;

				ushort *iptr = (ushort *)image.imageData;
				// Reads width × height contiguous ushorts; values at or above the bin count are
				// dropped, not clamped.
				while (--cnt>=0) {
					int val = *iptr++;
					if (val<bins) {
						hist[val]++;
					}
				}
			}
			return true;
		}


		/// <summary>
		/// Makes a histogram from the 32bit image data
		/// The offset is added to translate values into indices
		/// </summary>
        unsafe private bool GetHist32F(SafeIplImage image, int[] hist, float offset) {
			//avoid boarder pixels
			int cnt = image.width * image.height;
			
			unsafe {
				float *pixel = (float *)image.imageData;

				uint x1 = (uint)( *(pixel++) + offset );
				uint x2 = (uint)( *(pixel + 1) + offset );
				uint mask_bins = (uint)hist.Length;
				uint val;
				uint lcnt = 0;
				// Covers cnt-2 pixels, so the first and last pixel of the buffer are never tested
				// as centres.
				for( cnt = cnt - 2; cnt != 0; --cnt ) {
					// process one pixel
					x2 = (uint)( *(pixel + 1) + offset );
					val = (uint)( *(pixel++) + offset );

					// NOTE ------  histogram bin is equal to the value + offset ---------------------

					if( val > x1 && val > x2 && val < mask_bins )
						++hist[ val ];

					// swap in the new values
					x1 = val;
				}
			}

			return true;
		}

        unsafe private bool GetHist32F(SafeIplImage image, int[] hist) {
			
			unsafe {
				int y = image.height * image.width;
				float *pixel = (float *)image.imageData;
				uint mask_bins = (uint)hist.Length;
				uint val;
				for( ; y != 0; --y ) {
					// process one pixel
					val = (uint)( *pixel );
					pixel += 1;

					// NOTE ------  histogram bin is equal to the value ---------------------
					if( val < mask_bins )
						hist[ val ]++;
				}
			}
			return true;
		}



		///
		/// ---------------- Threshold/SegmentImage we find the 'spots' -----------------
		///




		// ---- CALCULATING THE THRSHOLD ----
			
		
		/// <summary>
		/// Refinds the threshold to be: K*sd of the LapNoise model and
		///  sets the model's standard deviation
		/// </summary>
        private bool SetLaplacianThreshold(NipChannel channel, NipStat stat) {
			float sd = (float)Math.Sqrt(stat.Var);
			// With the override the channel's existing std is kept in place of the model's, e.g. K
			// = 5 and sd = 2 give a threshold of 10.
			if (m_Nip.m_Settings.m_OverrideBackgroundLaplacianStds) {
				sd = channel.m_BackgroundLaplacianStd;
			}
			channel.m_BackgroundLaplacianStd = sd;

			float K = m_Nip.m_Settings.m_SpotAccelerationMins[ channel.ID ];
			channel.m_BackgroundLaplacianThreshold = K * sd;
			return true;
		}
				

		// ---- SEGMENTING THE ORIGINAL IMAGE --- //

		
		/// <summary>
		///  Masks the negated laplacian with the background threshold and segments the
		///  result into a labeled image, which is stored in channel.ImageBinary.
		/// </summary>
		public unsafe bool GetLabeledImage(NipChannel channel) {
			m_Channel = channel;

			// calcs the background peak and creates the histogram for later use
			bool success = CalcBackgroundMean(channel);
			if (!success) {
                if (String.IsNullOrEmpty(m_Error))
				    m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "CalcBackgroundMean failed." );
				return false;
			}

			SafeIplImage negatedLaplacianImage = NanoImageProcessor.GetNegatedLaplacian(channel.ImageOriginal.IplImagePtr, 5);
			
			// get noise/background statistics
			NipStat lapStat = ModelLaplacianNoise(negatedLaplacianImage, 4096, 2048);
			if (lapStat==null) {
                if (String.IsNullOrEmpty(m_Error))
				    m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "ModelLaplacianNoise failed." );
				return false;
			}
			
			// sets the background threshold
			success = SetLaplacianThreshold(channel, lapStat);
			if (!success) {
                if (String.IsNullOrEmpty(m_Error))
				    m_Error = NanoFormat.ErrorMessage(  MethodBase.GetCurrentMethod(), "SetLaplacianThreshold failed." );
				return false;
			}

			unsafe {
				float *lapPtr = (float *)negatedLaplacianImage.imageData;
				float min = channel.m_BackgroundLaplacianThreshold;

				// Each float is read before its slot is overwritten with an int, so the mask is
				// built in place. e.g. threshold 10: 12.7 becomes 12, 9.9 becomes 0.
				int *mPtr = (int *)negatedLaplacianImage.imageData;
				int total = channel.Height * channel.Width;
				while (--total>=0) {
					float val = *lapPtr++;
					int m = (int)val;
					if (val<=min) {
						m = 0;
					}
					*mPtr++ = m;
				}
			}

			NanoImage laplacianNanoImage = new NanoImage(negatedLaplacianImage);

			// With a saturated spot count and skipping enabled the channel gets an empty label
			// image; background area and label count are not updated.
			if (m_Nip.m_Settings.m_SpotCountSatDetected && m_Nip.m_Settings.m_SpotCountSatSkipChannels) {
				NanoImage labels = new NanoImage(SafeIplImage.CreateNew( laplacianNanoImage.IplImagePtr, (int)Constants.iDepth.IPL_DEPTH_32S, 1));
				channel.ImageBinary = labels;
			} else {
				NanoImageSegmentor segmentor = new NanoImageSegmentor();
				segmentor.Segment(laplacianNanoImage);
				// The previous label image is disposed before being replaced.
				if (channel.ImageBinary!=null) { (channel.ImageBinary as IDisposable)?.Dispose(); }
				channel.ImageBinary = laplacianNanoImage;
				channel.m_BackgroundArea = segmentor.BackgroundArea;
				channel.m_LabelCount1 = segmentor.LabelCount;
				(segmentor as IDisposable)?.Dispose();
			}


			// NOTE: NOT THE LAPLACIAN! THIS IS THE LABELED (ie is an ARRAY of labeled ints) IMAGE
			if (m_Nip.m_Settings.m_SaveImageBinaryVariant) {
				// The channel number in the file name is one-based.
				String path = $"C:\\temp\\Channel{channel.ID+1}_Flags.tif";
				NanoImageSegmentor.SaveLabeledImage(channel.ImageBinary, path, (int)Constants.LabeledImageVariant.Flags);	
			}

			return true;
		}


		#region GetTophatImage
		// ------- 

		/// <summary>
		/// Returns the 'tophat image'.  Called from NanoImageProcessor
		/// </summary>
		public bool GetTophatImage(NanoChannel channel) {

			// we are not going to worry about making sure the image is a topo file
			// that is the responsibility of the NanoImageProcessor that calls this

			// tmpFloat equals image
			SafeIplImage imgOrig = channel.GetImageOriginal().IplImagePtr;
			// Working in 32-bit float keeps negative differences until the final conversion back
			// to 16 bits.
			SafeIplImage imgFloat = SafeIplImage.CreateNew( imgOrig, (int)Constants.iDepth.IPL_DEPTH_32F, 1 );
			NanoCxCore.ConvertScale(imgOrig, imgFloat, 1f, 0f);

			// tmpBlur2 is a blur 2 of the tmp image
			SafeIplImage imgBlurOf2 = SafeIplImage.CreateNew( imgOrig, (int)Constants.iDepth.IPL_DEPTH_32F, 1 );
			// A 7×7 Gaussian with sigma 1.2; subtracting it keeps only fine detail.
			NanoCV.Smooth(imgFloat, imgBlurOf2, (int)Constants.SmoothType.GAUSSIAN, 7, 7, 1.2);

			// tmpBlur2 now contains tmp - tmpBlur2
			NanoCV.Sub(imgFloat, imgBlurOf2, imgBlurOf2);
			imgFloat.Close();


			SafeIplImage negatedLaplacianImage = SafeIplImage.CreateNew( imgOrig, (int)Constants.iDepth.IPL_DEPTH_16U, 1 );
			NanoCxCore.ConvertScale(imgBlurOf2, negatedLaplacianImage, 1, 0);
			imgBlurOf2.Close();

			NanoImage image = new NanoImage(negatedLaplacianImage);

			channel.SetImageTopHat(image);

			return true;
		}
		// ------- 
		#endregion

		
		#region IDisposable implementation
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				m_Nip = null;
				m_Channel = null;
			}
		}

		public void Dispose() {
			// Tell the GC that the Finalize process no longer needs to be run for this object.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}



}
