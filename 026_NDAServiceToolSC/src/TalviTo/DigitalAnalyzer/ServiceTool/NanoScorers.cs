/*
 * Turns one captured image at a known Z position into a NanoImageResults record of focus scores,
 * using NanoFocusAnalyzer instances set up for quadrant scoring. Each scorer's Score method first
 * sizes the analyzer's quadrants to the image and then computes a focal score. The four ROI scores
 * of that result fill the NW, NE, SE and SW corners; if either step fails, Score returns null and
 * sets Error. The single-channel scorer also computes an overall-mean average intensity. The
 * flatness variant swaps in a differential method with larger quadrants, and the offsets scorer
 * uses the differential method with no intensity pass.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
    using TalviTo.NanoCore;
    using TalviTo.IO;
    using TalviTo.NanoScout.NanoAlgorithms;
    using TalviTo.IO.Constants;

    public class NanoSingleChannelScore : IZPlaneScore
    {
        private double m_Position;
        private double m_AvgInt;
        /// <summary>
        /// Always four entries, one per corner; the getter hands out the array itself, so callers
        /// fill it in place.
        /// </summary>
        private double[] m_CornerScores;

        public NanoSingleChannelScore()
        {
            m_Position = 0.0;
            m_AvgInt = 0.0;

            m_CornerScores = new double[4];
        }

        #region Exposers

        public double Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public double AvgInt
        {
            get { return m_AvgInt; }
            set { m_AvgInt = value; }
        }

        public double[] CornerScores
        {
            get { return m_CornerScores; }
        }

        #endregion Exposers

        #region Helpers

        /// <summary>
        /// Produces a comma delimited list of scores for the entire immage
        /// </summary>
        public string ToLogString(int iStep)
        {
            // Example: step 3 at position 12.5 with intensity 100 gives "3,12.500,100.000" before
            // the four corner columns are appended.
            string sScores = string.Format("{0},{1:0.000},{2:0.000}", iStep, m_Position, m_AvgInt);
            // Reads exactly four corners, matching the array created in the constructor.
            for (int i = 0; i < 4; i++)
            {
                sScores += string.Format(",{0:0.000}", m_CornerScores[i]);
            }
            return sScores;
        }

        #endregion Helpers
    }

    public class NanoSingleChannelScorer : IZPlaneScorer
    {
        /// <summary>
        /// Holds the text of the most recent failure; a successful Score does not reset it.
        /// </summary>
        protected string m_Error;
        protected NanoFocusAnalyzer m_Scorer;
        /// <summary>
        /// A second analyzer is kept for the overall-mean intensity, configured with no quadrant
        /// layout.
        /// </summary>
        protected NanoFocusAnalyzer m_ScorerAvgInt;

        public NanoSingleChannelScorer()
        {
            m_Scorer = new NanoFocusAnalyzer();
            m_Scorer.ZScoreMethod = NanoZScoreMethod.DistributionAndSpots;
            m_Scorer.ROILayout = NanoROIFocusLayout.Quad;
            m_Scorer.QuadrantSize = NanoDFTSize.Fft_256x256;

            m_ScorerAvgInt = new NanoFocusAnalyzer();
            m_ScorerAvgInt.ZScoreMethod = NanoZScoreMethod.OverallMean;
        }

        #region Exposers

        public string Error
        {
            get { return m_Error; }
        }

        #endregion Exposers

        #region Scoring

        public NanoImageResults Score(NanoImage image, double zPosition)
        {
            NanoImageResults results = new NanoImageResults();
            results.GraphType = NanoGraphType.ZScan;

            results.ZPosition = zPosition;
            // Intensity is computed before the quadrant check, so it runs even for images that
            // then fail sizing.
            results.AverageIntensity = m_ScorerAvgInt.ComputeZScore(image);

            // Must come before ComputeZFocalScore so the quad layout matches this image's height
            // and width. On failure the analyzer's error text is copied and the partly filled
            // results are dropped.
            if (!m_Scorer.SetQuadSize(image.Height, image.Width))
            {
                m_Error = m_Scorer.Error;
                return null;
            }
            NanoFocalScore score = m_Scorer.ComputeZFocalScore(image, 0.0);
            if (score == null)
            {
                m_Error = m_Scorer.Error;
                return null;
            }
            // ROI scores are read in index order 0 to 3 as NW, NE, SE, SW; FocusScoreChannels is
            // left at its defaults.
            results.FocusScoreCorners.NW = ((NanoFocalScore)score.ROIScores[0]).Score;
            results.FocusScoreCorners.NE = ((NanoFocalScore)score.ROIScores[1]).Score;
            results.FocusScoreCorners.SE = ((NanoFocalScore)score.ROIScores[2]).Score;
            results.FocusScoreCorners.SW = ((NanoFocalScore)score.ROIScores[3]).Score;

            return results;
        }

        #endregion Scoring
    }

    public class NanoFlatnessScorer : NanoSingleChannelScorer
    {
        /// <summary>
        /// The base constructor runs first and builds its own analyzers. Both are replaced here, so
        /// only the differential 512x512 quadrant setup takes effect.
        /// </summary>
        public NanoFlatnessScorer()
        {
            m_Scorer = new NanoFocusAnalyzer();
            m_Scorer.ZScoreMethod = NanoZScoreMethod.Differential;
            m_Scorer.ROILayout = NanoROIFocusLayout.Quad;
            m_Scorer.QuadrantSize = NanoDFTSize.Fft_512x512;

            m_ScorerAvgInt = new NanoFocusAnalyzer();
            m_ScorerAvgInt.ZScoreMethod = NanoZScoreMethod.OverallMean;
        }

        /// <summary>
        /// Lets callers change the quadrant size after construction; the next Score still calls
        /// SetQuadSize with the image dimensions.
        /// </summary>
        public NanoDFTSize QuadrantSize
        {
            get { return m_Scorer.QuadrantSize; }
            set { m_Scorer.QuadrantSize = value; }
        }
    }

    public class NanoOffsetsScorer : IZPlaneScorer
    {
        private string m_Error;
        private NanoFocusAnalyzer m_Scorer;

        public NanoOffsetsScorer()
        {
            m_Scorer = new NanoFocusAnalyzer();
            m_Scorer.ZScoreMethod = NanoZScoreMethod.Differential;
            m_Scorer.ROILayout = NanoROIFocusLayout.Quad;
            m_Scorer.QuadrantSize = NanoDFTSize.Fft_512x512;
        }

        #region Exposers

        public string Error
        {
            get { return m_Error; }
        }

        #endregion Exposers

        #region Scoring

        public NanoImageResults Score(NanoImage image, double zPosition)
        {
            NanoImageResults results = new NanoImageResults();
            results.GraphType = NanoGraphType.ZScan;

            results.ZPosition = zPosition;
            // This scorer has no intensity analyzer, so the field is fixed at zero.
            results.AverageIntensity = 0.0;

            if (!m_Scorer.SetQuadSize(image.Height, image.Width))
            {
                m_Error = m_Scorer.Error;
                return null;
            }
            NanoFocalScore score = m_Scorer.ComputeZFocalScore(image, 0.0);
            if (score == null)
            {
                m_Error = m_Scorer.Error;
                return null;
            }
            results.FocusScoreCorners.NW = ((NanoFocalScore)score.ROIScores[0]).Score;
            results.FocusScoreCorners.NE = ((NanoFocalScore)score.ROIScores[1]).Score;
            results.FocusScoreCorners.SE = ((NanoFocalScore)score.ROIScores[2]).Score;
            results.FocusScoreCorners.SW = ((NanoFocalScore)score.ROIScores[3]).Score;

            return results;
        }




        #endregion Scoring
    }
}
