/*
 * Scores how well an image is focused and picks the best-focused position from a z series.
 * ComputeZFocalScore dispatches on ZScoreMethod to one of three measures: a mean of squares over
 * Convolve output, taken over the whole field or over four corner squares from GetROIList; a
 * per-square DFT whose radial log-magnitude profile is scored by a line-plus-plateau fit; or a
 * mean squared two-pixel difference over raw 16-bit data. DetermineBestZScore and
 * DetermineBestZFocalScore reduce a score series to an index, and GetZAcquisitionList builds the z
 * positions to sample. Failures set Error and return null, false or -1, and SaveDebugInfo is what
 * turns on logging and debug images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TalviTo.IO;
using TalviTo.NanoCore;
using TalviTo.NanoScout.StringCalling;
using TalviTo.Utilities;

namespace TalviTo.NanoScout.NanoAlgorithms
{
	public partial class NanoFocusAnalyzer
	{
		/// <summary>
		/// Chooses how DetermineBestZScore reduces a score series; only AbsoluteMax, RmsStdDev,
		/// AvgKurtosis and RelativeMax are handled, and anything else gives -1.
		/// </summary>
		private NanoRoughFocusMethod m_FocusMethod;
		/// <summary>
		/// Only FarCornerQuadrantSquares yields squares in GetROIList; the acceleration-mask path
		/// of ComputeZFocalScore also accepts SingleFullField.
		/// </summary>
		private NanoROIFocusLayout m_RoiLayout;
		private NanoZScoreMethod m_ZScoreMethod;
		/// <summary>
		/// Side length in pixels of each square ROI and of the DFT buffers; it is read by casting
		/// to int, so the enum value is the pixel count. SetQuadSize derives it from the image
		/// size.
		/// </summary>
		private NanoDFTSize m_QuadrantSize;

		private string m_DebugFilename;
		/// <summary>
		/// The log path is this prefix concatenated directly with the file name, so the prefix must
		/// end with a separator to name a folder; otherwise it becomes the start of the file name.
		/// </summary>
		private string m_DebugFilepathPrefix;

		/// <summary>
		/// Assigned by the methods here when they fail and not cleared on success, so read it only
		/// after a failure result.
		/// </summary>
		private string m_Error;
		private int m_BestIndex;
		private float m_Score;
		/// <summary>
		/// Stays false until SaveDebugInfo; it gates every LogDebugInfo call and the debug PNG
		/// output.
		/// </summary>
		private bool m_LogDebugInfo;

		/// <summary>
		/// The defaults give a full-field squared-difference score with maximum-value selection.
		/// </summary>
		public NanoFocusAnalyzer()
		{
			m_FocusMethod = NanoRoughFocusMethod.AbsoluteMax;
			m_RoiLayout = NanoROIFocusLayout.SingleFullField;
			m_ZScoreMethod = NanoZScoreMethod.SquareDifference;
			m_QuadrantSize = NanoDFTSize._256;
			m_DebugFilename = "NFALog.csv";
			m_DebugFilepathPrefix = @"C:\Temp\~";
			m_Error = "";
			m_BestIndex = 0;
			m_Score = 0;
			m_LogDebugInfo = false;
		}
		public int BestIndex {
			get { return m_BestIndex; }
			set { m_BestIndex = value; }
		}

		public string Error {
			get { return m_Error; }
			set { m_Error = value; }
		}

		public NanoRoughFocusMethod FocusMethod {
			get { return m_FocusMethod; }
			set { m_FocusMethod = value; }
		}

		public NanoROIFocusLayout ROILayout {
			get { return m_RoiLayout; }
			set { m_RoiLayout = value; }
		}

		public NanoDFTSize QuadrantSize {
			get { return m_QuadrantSize; }
			set { m_QuadrantSize = value; }
		}

		public float Score {
			get { return m_Score; }
			set { m_Score = value; }
		}

		public NanoZScoreMethod ZScoreMethod {
			get { return m_ZScoreMethod; }
			set { m_ZScoreMethod = value; }
		}

		/// <summary>
		/// Returns null for a null image, for an unsupported method and layout pairing, or on
		/// failure with Error set. zPosition only tags the result and never enters the score.
		/// </summary>
		public NanoFocalScore ComputeZFocalScore(NanoImage image, double zPosition)
		{
			if (image == null) {
				return null;
			}

			unsafe
			{
				switch (m_ZScoreMethod) {
				// On the acceleration-mask path, QuadrantSize must be no larger than either image
				// side, even for the full-field layout.
				case NanoZScoreMethod.AverageAccelerationMask1:
					switch (m_RoiLayout) {
					case NanoROIFocusLayout.FarCornerQuadrantSquares: {
						NanoFocalScore fScore = ApplyQuadrantAvgAccelMask1(image.IplImagePtr);
						if (fScore == null) {
							return null;
						}

						fScore.Coord = new NanoCoordinate(0, 0, zPosition);
						// Each per-corner score is tagged with the same z as the combined score.
						foreach (NanoFocalScore roiScore in fScore.ROIScores) {
							roiScore.Coord = new NanoCoordinate(0, 0, zPosition);
						}
						return fScore;
					}
					case NanoROIFocusLayout.SingleFullField: {
						NanoFocalScore fScore = ApplyAvgAccelMask1(image.IplImagePtr);
						if (fScore == null) {
							return null;
						}

						fScore.Coord = new NanoCoordinate(0, 0, zPosition);
						return fScore;
					}
					default:
						m_Error = "Invalid set of algorithm paramters";
						return null;
					}
				// The DFT path always goes through GetROIList, so it also depends on ROILayout and
				// QuadrantSize.
				case NanoZScoreMethod.DFTCylLogMagWc: {
					return EvaluateFocusQuality(image.IplImagePtr);
				}
				// Every other method, including the default SquareDifference, starts from a
				// squared-difference measure over the raw pixels.
				default: {
					float average = 0f;
					float variance = 0f;
					float sumSqDev = 0f;

					// Three links form a ring p -> prev -> next -> p. Writing each pixel into the
					// current link and stepping once reaches the link written two pixels earlier,
					// which gives a lag-2 difference without indexing.
					NanoListLink p = new NanoListLink();
					NanoListLink prev = new NanoListLink();
					p.m_Next = prev;

					NanoListLink current = prev;
					NanoListLink next = new NanoListLink();
					current.m_Next = next;

					current = next;
					current.m_Next = p;

					try {
						// The buffer is read as Width*Height consecutive 16-bit values, so rows
						// must be packed with no padding.
						ushort* w = (ushort*)image.ImageDataPtr;

						for (int y = image.Height; y > 0; y--) {
							float rowSumSqDev = 0f;
							// The first two pixels of each row only seed the ring; they are not
							// differenced and not added to the average.
							current = p;
							current.m_fValue = *w++;
							current = current.m_Next;
							current.m_fValue = *w++;
							current = current.m_Next;

							// For a row 10, 12, 15, 20 (Width 4) the differences are 15-10=5 and
							// 20-12=8, the squares sum to 25+64=89, and the row term is
							// 89/4=22.25.
							for (int x = image.Width - 2; x > 0; x--) {
								float Z = *w++;
								average += Z;
								current.m_fValue = Z;
								current = current.m_Next;
								Z = (Z - current.m_fValue);
								rowSumSqDev += Z * Z;
							}
							sumSqDev += rowSumSqDev / image.Width;
						}

						// This is the mean of the per-row terms, that is, the average squared
						// lag-2 difference, not a variance about the mean.
						variance = sumSqDev / image.Height;
						average /= (image.Width * image.Height);
					}
					catch (Exception e) {
						m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), e.Message);
						return null;
					}

					if (m_LogDebugInfo) {
						LogDebugInfo(string.Format("{0},{1}", variance, average));
					}

					// The squared-difference value stays the score unless one of the cases below
					// replaces it.
					NanoFocalScore focalScore = new NanoFocalScore(variance, zPosition);
					focalScore.AverageIntensity = average;

					switch (m_ZScoreMethod) {
					case NanoZScoreMethod.AverageIntensity:
						focalScore.Score = focalScore.AverageIntensity;
						break;
					// Dividing by the mean intensity scales out overall brightness; a zero average
					// gives a non-finite score.
					case NanoZScoreMethod.SquareDiffNormViaAvgIntensity:
						focalScore.Score = (focalScore.Score / focalScore.AverageIntensity);
						break;
					}

					return focalScore;
				}
				}
			}
		}

		/// <summary>
		/// Computes the focal score of a field-of-view.
		/// </summary>
		/// <returns> Focal score of the field of view.</returns>
		public float ComputeZScore(NanoImage image)
		{
			// z does not affect the score, so 0 is passed; a null result becomes an Exception
			// carrying Error.
			NanoFocalScore focalScore = ComputeZFocalScore(image, 0);
			if (focalScore == null) {
				throw new Exception(m_Error);
			}
			return (float)focalScore.Score;
		}

		/// <summary>
		/// Selects the focal score with the best z-score, using the rough-focus
		/// method specified.
		/// </summary>
		/// <remarks>
		/// Based on the image focus algorithm selected, and the sequence of z-scores
		/// provided, select the value that represents the best z-score.
		/// </remarks>
		/// <returns>
		/// The focal score with the best z-score if successful, else null if an
		/// error occurred.
		/// 
		/// If an error occurs, the error string will contain the details of the
		/// error.
		/// </returns>
		/// 
		public NanoFocalScore DetermineBestZFocalScore(ArrayList zFocalScores)
		{
			// Scores are copied to floats in the same order, so the index that DetermineBestZScore
			// returns maps straight back into zFocalScores.
			ArrayList zScores = new ArrayList();
			foreach (NanoFocalScore fs in zFocalScores) {
				zScores.Add((float)fs.Score);
			}

			int w = DetermineBestZScore(zScores);
			if (w >= 0) {
				return (NanoFocalScore)zFocalScores[w];
			} else {
				m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Best Focal-Score not found");
				return null;
			}
		}

		/// <summary>
		/// Returns the index of the best score, or -1 with Error set on an unknown method or on any
		/// exception.
		/// </summary>
		public int DetermineBestZScore(ArrayList zScores)
		{
			int j, k, w;
			int bestIndex = -1;
			int middle;
			int begin;
			int end;
			float[] roiTuned;
			float average;
			float sum;

			float score = 0;

			try {
				switch (m_FocusMethod) {
				case NanoRoughFocusMethod.AbsoluteMax:
				case NanoRoughFocusMethod.RmsStdDev: // the step focus scores (ConfirmFocusTypeStep) peak at focus
				case NanoRoughFocusMethod.AvgKurtosis:
					bestIndex = NanoMath.IndexOfMaxFloat(zScores);
					break;
				// Subtracts from each score the mean of a five-score window centred on it, clamped
				// at the ends so the window stays in range, then takes the largest difference. A
				// peak standing above its neighbours therefore wins over a high but flat stretch.
				case NanoRoughFocusMethod.RelativeMax:
					roiTuned = new float[zScores.Count];
					middle = 5;
					k = 2;
					// With 10 scores end is 7. Indexes 0 to 2 use the window 0..4, indexes 3 to 6
					// are centred on themselves, and 7 to 9 use 5..9. Fewer than five scores make
					// the window read outside the list, and the catch turns that into -1.
					end = zScores.Count - k - 1;
					w = 0;
					while (w < zScores.Count) {
						begin = w;
						if (w <= k) {
							begin = k;
						} else if (w >= end) {
							begin = end;
						} else {
							begin = w;
						}

						sum = 0;
						for (j = -k; j <= k; j++) {
							sum += (float)zScores[j + begin];
						}

						// middle is the window length, 2k+1.
						average = sum / middle;
						roiTuned[w] = (float)zScores[w] - average;
						w++;
					}
					bestIndex = NanoMath.IndexOfMaxFloat(roiTuned);
					break;
				default:
					m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid Rough-Focus method");
					return -1;
				}
			}
			catch (Exception e) {
				m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), e.Message);
				return -1;
			}

			if (m_LogDebugInfo) {
				LogDebugInfo(string.Format("BestIndex=,{0},{1}", bestIndex, score));
			}

			return bestIndex;
		}

		/// <summary>
		/// Returns the four corner squares in the order top-left, top-right, bottom-right,
		/// bottom-left; any other layout returns an empty list. For example, a 1024-wide, 768-high
		/// image with 256-pixel squares gives offsets 768 and 512.
		/// </summary>
		public ArrayList GetROIList(int imgH, int imgW, int roiH, int roiW)
		{
			ArrayList roilist = new ArrayList();

			// A null result, not an empty list, signals a square larger than the image.
			if ((imgW < roiW) || (imgH < roiH)) {
				m_Error = "Quadrant dimensions cannot exceed image dimensions";
				return null;
			}

			switch (m_RoiLayout) {
			case NanoROIFocusLayout.FarCornerQuadrantSquares:
				roilist.Add(new NanoROI(0, 0, roiH - 1, roiW - 1));

				int offX, offY;
				offX = imgW - roiW;
				roilist.Add(new NanoROI(offX, 0, roiH - 1, roiW - 1));

				offY = imgH - roiH;
				roilist.Add(new NanoROI(offX, offY, roiH - 1, roiW - 1));

				roilist.Add(new NanoROI(0, offY, roiH - 1, roiW - 1));
				break;
			}

			return roilist;
		}

		/// <summary>
		/// Builds steps z positions centred on zOptimum. The spacing starts at zResolution next to
		/// the centre and is multiplied by |zMultiplier| for each step outward. A negative
		/// multiplier lists the positions in descending order.
		/// </summary>
		public ArrayList GetZAcquisitionList(double zOptimum, double zResolution, double zMultiplier, int steps)
		{
			double res;
			double zVal, multiplier;

			int i, j, k, n, odd;
			ArrayList zAcquisitions = new ArrayList();

			// A zero resolution, multiplier or step count is rejected with null.
			if ((zResolution == 0) || (zMultiplier == 0) || (steps == 0)) {
				m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), "Invalid Input Parameters");
				return null;
			}

			zVal = zOptimum;
			res = zResolution;
			multiplier = 1;
			if (zMultiplier < 0) {
				multiplier = -1;
			}

			zMultiplier = Math.Abs(zMultiplier);
			// With an odd count zOptimum itself is sampled. With an even count the start moves
			// half a step, so the two middle samples straddle zOptimum.
			odd = steps % 2;
			if (odd == 0) {
				zVal = (zResolution * 0.5d * multiplier) + zOptimum;
			}

			k = steps / 2;

			// Walks back k steps from the centre, growing the step each time, to reach the first
			// position; res ends at the outermost spacing.
			n = k;
			if (n > 0) {
				do {
					n--;
					zVal -= (multiplier * res);

					if (n != 0) {
						res *= zMultiplier;
					}
				} while (n > 0);
			}

			// For steps 5, resolution 1, multiplier 2 and centre 0, the start is -3 with res 2.
			// Then -3, -1 and 0 are added while res shrinks back to 1, res is doubled again, and 1
			// and 3 follow, giving -3, -1, 0, 1, 3. For steps 4 the result is -2.5, -0.5, 0.5,
			// 2.5.
			for (j = k; j > 0; j--) {
				zAcquisitions.Add(zVal);
				zVal = (multiplier * res) + zVal;

				if (j != 1) {
					res /= zMultiplier;
				}
			}
			if (odd == 1) {
				zAcquisitions.Add(zVal);
				zVal = (multiplier * res) + zVal;
			}

			// Grows the spacing again after the centre samples, so the upper half mirrors the
			// lower half.
			res *= zMultiplier;

			i = k;
			if (i > 0) {
				do {
					i--;
					zAcquisitions.Add(zVal);
					zVal = (multiplier * res) + zVal;
					if (i != 0) {
						res *= zMultiplier;
					}
				} while (i > 0);
			}

			return zAcquisitions;
		}

		/// <summary>
		/// Turns on logging and creates or empties the log file; LogDebugInfo appends later lines,
		/// and the DFT debug PNGs use the same prefix.
		/// </summary>
		public void SaveDebugInfo(string filePathPrefix)
		{
			m_LogDebugInfo = true;
			m_DebugFilepathPrefix = filePathPrefix;

			StreamWriter writer = new StreamWriter(filePathPrefix + m_DebugFilename, false);
			writer.Close();
		}

		/// <summary>
		/// This function sets the quadrant size (which is the size of the of the image
		/// segment on which the fft is run) to the largest power of two not exceeding
		/// the smaller of 512 and min_dim/2, but > 63.
		/// </summary>
		public bool SetQuadSize(int imageH, int imageW)
		{
			int result;

			if (imageH < imageW) {
				result = imageH / 2;
			} else {
				result = imageW / 2;
			}

			// For example, a 640x480 image gives 240, which settles on 128. Any side under 128
			// gives a half under 64 and fails with Error set.
			int t = 512;
			if (result < 512) {
				while (true) {
					t /= 2;
					if (t < 64) {
						m_Error = "Required quad size too small";

						return false;
					}

					if (result >= t) {
						break;
					}
				}
			}

			m_QuadrantSize = (NanoDFTSize)t;
			return true;
		}

		/// <summary>
		/// Scores the whole Convolve output as the mean of its squared values and stores the plain
		/// mean as AverageIntensity; QuadrantSize must still fit the image.
		/// </summary>
		private NanoFocalScore ApplyAvgAccelMask1(SafeIplImage image)
		{
			try {
				int imageH;
				int imageW;
				int quadSize;

				imageH = image.height;
				imageW = image.width;
				quadSize = (int)m_QuadrantSize;

				if ((quadSize > imageH) || (quadSize > imageW)) {
					m_Error = "Quadrant size too large";
					return null;
				}

				NanoFocalScore fScore = new NanoFocalScore(0, 0);
				// AverageSquares reads this output as packed 32-bit floats, so Convolve must
				// produce that format.
				SafeIplImage convOut = Convolve(image, 1);
				if (AverageSquares(convOut, fScore) == false) {
					return null;
				}
				convOut.Close();

				return fScore;
			}
			catch (Exception e) {
				m_Error = e.Message;
				return null;
			}
		}

		/// <summary>
		/// Scores each corner square of the Convolve output and averages them; a failure on any
		/// square discards the whole result.
		/// </summary>
		private NanoFocalScore ApplyQuadrantAvgAccelMask1(SafeIplImage image)
		{
			try {
				bool ok = true;
				double average = 0;
				int imageH;
				int imageW;
				int quadSize;

				imageH = image.height;
				imageW = image.width;
				quadSize = (int)m_QuadrantSize;

				if ((quadSize > imageH) || (quadSize > imageW)) {
					m_Error = "Quadrant size too large";
					return null;
				}

				ArrayList roilist = GetROIList(imageH, imageW, quadSize, quadSize);
				if (roilist == null) {
					return null;
				}

				int roiCount = roilist.Count;
				NanoFocalScore maxFScore = new NanoFocalScore(0, 0);
				maxFScore.ROIScores = new ArrayList(roiCount);

				SafeIplImage convOut = Convolve(image, 1);

				for (int w = 0; w < roiCount; ++w) {
					NanoROI roi = (NanoROI)roilist[w];
					NanoFocalScore fScore = new NanoFocalScore(0, average);
					maxFScore.ROIScores.Add(fScore);
					if (AverageSquares(convOut, roi, fScore) == false) {
						ok = false;
						break;
					}
					maxFScore.Score += fScore.Score;
				}

				convOut.Close();
				if (ok == false) {
					maxFScore = null;
				} else {
					// The final score is the mean of the per-square scores.
					maxFScore.Score = maxFScore.Score / roiCount;
				}

				return maxFScore;
			}
			catch (Exception e) {
				m_Error = e.Message;
				return null;
			}
		}

		/// <summary>
		/// Computes the mean and the mean of squares over a rectangle of a float image whose row
		/// stride is taken as exactly imageW floats. Returns false for an empty rectangle or a null
		/// fScore. Bounds are not checked, so the rectangle must lie inside the image.
		/// </summary>
		private bool AverageSquares(SafeIplImage image, NanoROI roi, NanoFocalScore fScore)
		{
			int imageH;
			int imageW;

			imageH = image.height;
			imageW = image.width;

			int roiW = roi.W;
			int roiH = roi.H;
			int corndX = roi.X;
			int corndY = roi.Y;

			int roiSize = roiW * roiH;
			if (roiSize < 1) {
				return false;
			}

			if (fScore == null) {
				return false;
			}

			unsafe
			{
				float dataValue;
				float* imageRowStart = (float*)image.imageData;
				int y, x;

				double sum = 0;
				double sumSquare = 0;
				for (y = corndY; y < roiH + corndY; ++y) {
					float* imageColStart = imageRowStart + (y * imageW + corndX);
					for (x = corndX; x < roiW + corndX; ++x) {
						dataValue = *imageColStart++;
						sum += dataValue;
						sumSquare += dataValue * dataValue;
					}
				}

				fScore.AverageIntensity = sum / roiSize; // Non-zero assured
				fScore.Score = sumSquare / roiSize;
			}

			return true;
		}

		/// <summary>
		/// Works like the rectangle version but over the whole image, stepping rows by imageW
		/// floats.
		/// </summary>
		private bool AverageSquares(SafeIplImage image, NanoFocalScore fScore)
		{
			int imageH;
			int imageW;

			imageH = image.height;
			imageW = image.width;

			int totalSize = imageW * imageH;
			if (totalSize < 1) {
				return false;
			}

			if (fScore == null) {
				return false;
			}

			unsafe
			{
				float dataValue;
				float* imageRowStart = (float*)image.imageData;
				int y, x;

				double sum = 0;
				double sumSquare = 0;
				for (y = 0; y < imageH; ++y) {
					float* imageColStart = imageRowStart;
					for (x = 0; x < imageW; ++x) {
						dataValue = *imageColStart++;
						sum += dataValue;
						sumSquare += dataValue * dataValue;
					}
					imageRowStart += imageW;
				}

				fScore.AverageIntensity = sum / totalSize; // Non-zero assured
				fScore.Score = sumSquare / totalSize;
			}

			return true;
		}

		/// <summary>
		/// Opens the file, appends one line and closes it on every call; any I/O error is
		/// swallowed, so logging cannot interrupt scoring.
		/// </summary>
		private void LogDebugInfo(string line)
		{
			StreamWriter writer = null;

			try {
				writer = new StreamWriter(m_DebugFilepathPrefix + m_DebugFilename, true);
				writer.WriteLine(line);
			}
			catch (Exception) {
			}

			try {
				if (writer != null) {
					writer.Close();
				}
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// For each corner square it copies and prepares the square, takes a 2-D DFT, forms squared
		/// magnitudes, reduces them to a radial log-magnitude profile and scores that profile. The
		/// result is the mean of the square scores, and the three working buffers are reused across
		/// squares.
		/// </summary>
		private NanoDFTFocalScore EvaluateFocusQuality(SafeIplImage image)
		{
			int quadSize = (int)m_QuadrantSize;

			int imageW = image.width;
			int imageH = image.height;
			ArrayList roiList = GetROIList(imageH, imageW, quadSize, quadSize);
			if (roiList == null) {
				return null;
			}

			int roiCount = roiList.Count;
			NanoDFTFocalScore fQuality = new NanoDFTFocalScore(0.0);
			fQuality.ROIScores = new ArrayList(roiCount);

			SafeIplImage src = SafeIplImage.CreateNew(quadSize, quadSize, 32, 2);
			SafeIplImage dft = SafeIplImage.CreateNew(quadSize, quadSize, 32, 2);
			SafeIplImage magSqr = SafeIplImage.CreateNew(quadSize, quadSize, 32, 1);

			unsafe
			{
				for (int i = 0; i < roiCount; ++i) {
					NanoROI roi = (NanoROI)roiList[i];
					int roiX = roi.X;
					int roiY = roi.Y;

					ExtractDFTSourceROI(image, src, roiX, roiY);

					Module1.cvGetOptimalDFTSize(quadSize);

					NanoCxCore.DFT(src, dft, 2, quadSize);

					float* dftRowStart = (float*)dft.imageData;
					float* magSqrRowStart = (float*)magSqr.imageData;

					// The DFT output is read as interleaved real and imaginary floats, and the
					// pointer runs on across rows, so the buffer must be packed.
					for (int y = 0; y < quadSize; ++y) {
						float* magSqrColStart = magSqrRowStart;
						for (int x = 0; x < quadSize; ++x) {
							float magr = *dftRowStart++;
							float magi = *dftRowStart++;
							*magSqrColStart++ = magr * magr + magi * magi;
						}
						magSqrRowStart += quadSize;
					}

					float[] row = EvaluateDFTCylLogMag(magSqr);
					NanoDFTFocalScore roiFQuality = ScoreFocalCylinder(row, quadSize);

					fQuality.Score += roiFQuality.Score;
					fQuality.ROIScores.Add(roiFQuality);

					// The first debug image is the prepared square, where Abs removes the
					// alternating sign applied during extraction and values 200..600 map to
					// black..white. The second is ln|F|+5 clamped to 0..6; a zero magnitude gives
					// negative infinity, which clamps to black.
					if (m_LogDebugInfo) {
						SafeIplImage cvDFT = SafeIplImage.CreateNew(quadSize, quadSize, 8, 3);
						byte* cvDFTRowStart = (byte*)cvDFT.imageData;
						float* src0 = (float*)src.imageData;
						for (int y = 0; y < quadSize; ++y) {
							for (int x = 0; x < quadSize; ++x) {
								float magr = (float)Math.Abs(*src0);
								float val = magr - 200;
								val = (val > 400) ? 400 : val; // Max(0, Min(val, 400));
								val = (val < 0) ? 0 : ((val > 400) ? 400 : val);
								byte pixel = (byte)(((uint)(val * 255 / 400)) & 0xffU);
								*cvDFTRowStart++ = pixel;
								*cvDFTRowStart++ = pixel;
								*cvDFTRowStart++ = pixel;
								src0 += 2;
							}
						}

						NanoImageProcessor.SaveIplImage(string.Format("{0}cvRawROI_{1}.png", m_DebugFilepathPrefix, i), cvDFT);
						cvDFT.Close();

						SafeIplImage cvLogMagImg = SafeIplImage.CreateNew(quadSize, quadSize, 8, 3);
						byte* cvMagRowStart = (byte*)cvLogMagImg.imageData;
						float* magSqrDFT = (float*)magSqr.imageData;
						for (int y = 0; y < quadSize; ++y) {
							for (int x = 0; x < quadSize; ++x) {
								float magnSq = *magSqrDFT;
								float mag = (float)Math.Sqrt(magnSq);
								float val = (float)Math.Log(mag) + 5;
								++magSqrDFT;
								val = (val > 6) ? 6 : val; // Max(0, Min(val, 6));
								val = (val < 0) ? 0 : ((val > 6) ? 6 : val);
								byte pixel = (byte)(((uint)(val * 255 / 6)) & 0xffU);
								*cvMagRowStart++ = pixel;
								*cvMagRowStart++ = pixel;
								*cvMagRowStart++ = pixel;
							}
						}

						NanoImageProcessor.SaveIplImage(string.Format("{0}cvLogMagDFT_{1}.png", m_DebugFilepathPrefix, i), cvLogMagImg);
						cvLogMagImg.Close();
					}
				}
			}

			src.Close();
			dft.Close();
			magSqr.Close();

			fQuality.Score = fQuality.Score / roiCount;
			return fQuality;
		}

		/// <summary>
		/// Averages squared magnitudes in rings of integer radius around the spectrum centre and
		/// returns the natural log of the square root of each ring mean. Zero frequency sits at the
		/// centre because extraction multiplied the input by an alternating sign, which shifts the
		/// spectrum by half its size.
		/// </summary>
		private float[] EvaluateDFTCylLogMag(SafeIplImage magSqrDFT)
		{
			int imageH;
			int imageW;
			imageH = imageW = magSqrDFT.height;
			imageW = magSqrDFT.width;

			int j;
			int x;
			int y;

			// Bins run out to the corner radius. For width 256 the offsets span -128..127, the
			// farthest point is about 181.02 away, and n = 182 + 1 = 183. n uses only the width,
			// so the input is expected to be square.
			int n = (int)Math.Ceiling((Math.Sqrt(2.0) * (imageW / 2))) + 1;
			float[] loggedAvg = new float[n];
			float[] avgCount = new float[n];
			float[] logMagnitude = new float[n];

			unsafe
			{
				float* m0cRowStart = (float*)magSqrDFT.imageData;

				for (y = -imageH / 2; y < imageH - imageH / 2; ++y) {
					float yy = y * y;
					float* m0cColStart = m0cRowStart;
					for (x = -imageW / 2; x < imageW - imageW / 2; ++x) {
						float r = (float)Math.Sqrt(x * x + yy);
						int ri = (int)Math.Floor(r);
						loggedAvg[ri] += *m0cColStart;

						++m0cColStart;
						++avgCount[ri];
					}

					m0cRowStart += imageW;
				}
			}

			// A ring with no positive mean copies the previous bin's value and bin 0 falls back to
			// 0, so the profile has no gaps and takes no log of zero.
			for (j = 0; j < n; ++j) {
				float c = avgCount[j];
				float denominator = (1 > c) ? 1 : c;
				float x0 = (loggedAvg[j] / denominator);
				if (x0 > 0) {
					float y0 = (float)Math.Sqrt(x0);
					float z0 = (float)Math.Log(y0);
					logMagnitude[j] = z0;
				} else if (j != 0) {
					logMagnitude[j] = logMagnitude[j - 1];
				} else {
					logMagnitude[0] = 0;
				}
			}

			return logMagnitude;
		}

		/// <summary>
		/// Copies a square of 16-bit pixels at (x, y) into the real channel of dst with zero
		/// imaginary parts, softens its edges, then applies a +1/-1 checkerboard. It always returns
		/// true, and source rows are taken as width pixels apart.
		/// </summary>
		private bool ExtractDFTSourceROI(SafeIplImage src, SafeIplImage dst, int x, int y)
		{
			int srcS;

			srcS = src.width;

			int i;
			int j;
			int k;

			int roiW, roiH;
			roiH = dst.height;
			roiW = dst.width;

			float minimum = float.MaxValue;

			unsafe
			{
				ushort* src0m = (ushort*)src.imageData;
				float* dstm = (float*)dst.imageData;

				ushort* srcRowStart = src0m + (srcS * y + x);
				for (j = 0; j < roiH; ++j) {
					ushort* srcColStart = srcRowStart;
					for (i = 0; i < roiW; ++i) {
						float val = *srcColStart;
						*dstm++ = val;
						*dstm++ = 0;
						if (val < minimum) {
							minimum = val;
						}

						srcColStart++;
					}
					srcRowStart += srcS;
				}

				float* dstData = (float*)dst.imageData;
				for (i = 0; i < roiH; ++i) {
					int roiWTimesI = i * roiW;
					for (j = 0; j < roiW; ++j) {
						float sum = 0;
						// Only columns 0..3 and the last four are replaced by a 7-wide average
						// that wraps around the row, blending each edge with the opposite one,
						// which the DFT treats as adjacent. The pass works in place, so later
						// columns use already-averaged values; column 0, for example, averages the
						// last three columns with columns 0..3.
						for (k = -3; k <= 3; ++k) {
							sum += *(dstData + ((((j + roiW + k) % roiW) + roiWTimesI) * 2));
						}

						*(dstData + ((j + roiWTimesI) * 2)) = (float)(sum / 7d); // 7 -- total # of pixels avgd

						if (j == 3) { // middle columns are left unchanged
							j = roiW - 4; // so skip to 4 before last
						}
					}
				}

				for (j = 0; j < roiW; ++j) {
					for (i = 0; i < roiH; ++i) {
						float sum = 0;
						// Applies the same wrapped averaging down each column, limited to the
						// first and last four rows, after the horizontal pass.
						for (k = -3; k <= 3; ++k) {
							sum += *(dstData + (((i + roiH + k) % roiH) * roiW + j) * 2);
						}

						*(dstData + (i * roiW + j) * 2) = (float)(sum / 7d); // 7 -- total # of pixels avgd

						if (i == 3) { // middle rows are left unchanged
							i = roiH - 4; // so skip to 4 before last
						}
					}
				}

				// The sign starts at +1 and flips on every pixel and every row, so each pixel is
				// multiplied by (-1)^(row+column) relative to the square. Only the real part is
				// touched, since the imaginary part is zero.
				float returnVal = 1;
				float multiplier = 1;

				dstData = (float*)dst.imageData;
				for (i = y; i < y + roiH; ++i) {
					for (j = x; j < x + roiW; ++j) {
						*dstData *= multiplier;

						dstData += 2;
						multiplier *= -1;
					}
					returnVal *= -1;
					multiplier = returnVal;
				}
			}

			return true;
		}

		/// <summary>
		/// Wraps the value from ScoreFocalCylinder2 in a NanoDFTFocalScore.
		/// </summary>
		private NanoDFTFocalScore ScoreFocalCylinder(float[] logMagCyl, int w)
		{
			float result = ScoreFocalCylinder2(logMagCyl, w);
			if (result == float.NaN) {
				m_Error = "Invalid cylinrical scoring result";
				return null;
			}

			return new NanoDFTFocalScore(result);
		}

		/// <summary>
		/// Subtracts the mean of the profile from bin w/2 upward, clipping negatives to zero in the
		/// input array itself. It then finds where the cumulative sum from bin 1 first reaches 95
		/// percent and rates that bin against 105; a crossing at bin 84 scores 1 - 21/105 = 0.8.
		/// </summary>
		private float ScoreFocalCylinder1(float[] logMagCyl, int w)
		{
			int i, j, k;
			int size = logMagCyl.Length;
			float mean = 0;

			k = w / 2;

			i = k;
			if (i < size) {
				do {
					mean += logMagCyl[i];
					i++;
				} while (i < size);
			}
			mean /= (size - k);

			float sum = 0;

			j = 1;
			if (1 < size) {
				do {
					float p = logMagCyl[j] - mean;
					float q = (0 > p) ? 0 : p;

					logMagCyl[j] = q;
					sum += logMagCyl[j];

					j++;
				} while (j < size);
			}

			float[] integral = new float[size];
			int h = 1;
			float run = 0;

			j = 1;
			if (1 < size) {
				do {
					run += logMagCyl[j];
					integral[j] = run / sum;
					if (integral[j] >= 0.95f) {
						h = (h != 1) ? h : j;
					}
					j++;
				} while (j < size);
			}

			// Center radius is nominally 105 for w == 256
			float avgCenter = 105;
			return 1.0f - Math.Abs(h - avgCenter) / 105.0f;
		}

		/// <summary>
		/// Looks for the radius where the profile turns from a sloped part into a flat tail and
		/// rates it against a nominal centre. Each split j costs the squared residuals of a line
		/// through bins 1..j plus the squared deviations of bins j..size2-4 from their tail mean,
		/// and the smallest positive cost wins. A split at 88 with centre 110 scores 1 - 22/110 =
		/// 0.8.
		/// </summary>
		private float ScoreFocalCylinder2(float[] logMagCyl, int w)
		{
			int i, j, k;
			int avgCenter = 110;
			int size2 = 180;
			int size = logMagCyl.Length;

			// The range and centre halve together to fit shorter profiles: 183 bins (width 256)
			// keep 180 and 110, 92 bins (width 128) use 90 and 55, and 47 bins (width 64) use 45
			// and 27. Fewer than 45 bins give NaN with Error set.
			if (size < 180) {
				while (true) {
					size2 /= 2;
					avgCenter /= 2;

					if (size2 < 45) {
						m_Error = "Input radial data range too small";
						return float.NaN;
					}

					if (size >= size2) {
						break;
					}
				}
			}

			float[] average = new float[size2];

			// average[i] is the mean of bins i..size2-1, built from the top down; bin 0 is never
			// set.
			float sum = 0;
			float count = 0;
			for (i = size2 - 1; i > 0; --i) {
				sum += logMagCyl[i];
				count++;
				average[i] = sum / count;
			}

			float min = float.MaxValue;
			int minIndex = 0;

			LinearRegression fit = new LinearRegression();
			List<RegressionCoordinate> collection = new List<RegressionCoordinate>();
			fit.DataPoints = collection;

			j = 1;
			if (1 < size2 - 3) {
				do {
					RegressionCoordinate xy = new RegressionCoordinate(j, logMagCyl[j]);
					collection.Add(xy);

					float sumResidualSquare = 0;

					// A line needs at least three points before it is costed; for smaller j the
					// cost stays 0 and is logged as 0.
					if (j >= 3) {
						fit.Evaluate();
						double slope = fit.Result.Slope;
						double intercept = fit.Result.Intercept;
						double correlation = fit.Result.Correlation;

						for (k = collection.Count - 1; k >= 0; --k) {
							RegressionCoordinate point = collection[k];
							float residual = (float)point.Residual;
							sumResidualSquare += residual * residual;
						}

						for (k = j; k < size2 - 3; ++k) {
							float res = logMagCyl[k] - average[k];
							sumResidualSquare += res * res;
						}

						// A zero cost is skipped; if no split qualifies, minIndex stays 0 and the
						// score comes out as 0.
						if ((sumResidualSquare > 0) && (sumResidualSquare < min)) {
							min = sumResidualSquare;
							minIndex = j;
						}
					}

					if (m_LogDebugInfo) {
						LogDebugInfo(string.Format("CylLogMagRes,{0},{1},{2}", j, logMagCyl[j], sumResidualSquare));
					}

					j++;
				} while (j < size2 - 3);
			}

			// Center radius is nominally 110 for w == 256
			return 1.0f - (float)Math.Abs(minIndex - avgCenter) / (float)avgCenter;
		}
	}
}
