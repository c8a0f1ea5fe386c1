/*
 * Runs an iterative fine-focus search along Z. Each GetNextFocalEstimate call scores the image
 * taken at the current Z, stores the score and returns the next Z to visit. The first three calls
 * probe the start point, then start+range, then start-range. After that the best score so far
 * (m_HiScore) and the runner-up (m_HiScorePrev) steer each step: either halfway between them or
 * half a gap past the best. Callers check HasNext before each step, and Reset clears the history
 * so the next call begins a new sweep.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using TalviTo.NanoCore;
using TalviTo.IO.Constants;
using TalviTo.NanoIO.Utilities;

namespace TalviTo.NanoScout.NanoAlgorithms
{
    public class NanoFineFocus
    {
        #region Private Member Variables
        private ArrayList m_Scores;
        private NanoFocalDirection m_ExpectedFocalDirection;
        private NanoFocalScore m_HiScore;
        private NanoFocalScore m_HiScorePrev;
        private NanoFocusAnalyzer m_FocusAnalyzer;
        private double m_RangePM;
        private double m_Resolution;
        private int m_IncrementStepCountMax;
        #endregion

        public NanoFineFocus(double rangePM, double resolution)
        {
            m_Scores = new ArrayList();
            m_HiScore = null;
            m_HiScorePrev = null;
            m_ExpectedFocalDirection = NanoFocalDirection.Coincident;
            m_FocusAnalyzer = new NanoFocusAnalyzer();
            m_FocusAnalyzer.ZScoreMethod = NanoZScoreMethod.SquareDifference;
            m_RangePM = rangePM;
            m_Resolution = resolution;
            // Caps the number of scored images at floor(log2(2*range/resolution)) + 2. Range 10
            // and resolution 1 give floor(log2 20) + 2 = 4 + 2 = 6, so HasNext stays true until
            // six scores are stored.
            m_IncrementStepCountMax = (int)(Math.Floor(Math.Log((rangePM * 2) / resolution, 2)) + 2);
        }

        #region Public Member Variables
        public NanoFocalScore BestScore { get { return m_HiScore; } }
        public NanoFocalDirection ExpectedFocalDirection { get { return m_ExpectedFocalDirection; } set { m_ExpectedFocalDirection = value; } }
        public ArrayList Scores { get { return m_Scores; } }
        public NanoZScoreMethod ZScoreMethod { get { return m_FocusAnalyzer.ZScoreMethod; } set { m_FocusAnalyzer.ZScoreMethod = value; } }
        #endregion

        #region Public Member Functions
        public double GetNextFocalEstimate(double currentZ, NanoImage currentImage)
        {
            double nextZ = currentZ;
            NanoFocalScore score = m_FocusAnalyzer.ComputeZFocalScore(currentImage, currentZ);
            m_Scores.Add(score);
            if (m_Scores.Count == 1)
            {
                m_HiScore = null;
                m_HiScorePrev = null;
                // First image: there is nothing to compare with yet, so both best scores are
                // cleared and the search jumps up by the full range.
                nextZ = m_RangePM + currentZ;
            }
            else if (m_Scores.Count == 2)
            {
                m_HiScore = score;
                m_HiScorePrev = null;
                // The second image, taken at start+range, becomes the provisional best, and the
                // next probe goes twice the range down, to start-range.
                nextZ = currentZ - (m_RangePM * 2.0);
            }
            else
            {
                if (m_Scores.Count == 3)
                {
                    // Third image, taken at start-range: the better of the two outer probes
                    // becomes the best and the other the runner-up.
                    if (score.Score > m_HiScore.Score)
                    {
                        m_HiScorePrev = m_HiScore;
                        m_HiScore = score;
                    }
                    else
                    {
                        m_HiScorePrev = score;
                    }

                    // The centre score from the first call then goes through the same ranking
                    // below as if it were the newest, so all three opening probes are ordered.
                    score = (NanoFocalScore)m_Scores[0];
                }

                int hiCount = 0;

                // hiCount records whether the score beat the runner-up, the best, or both; a tie
                // with either does not count.
                if (score.Score > m_HiScorePrev.Score)
                {
                    m_HiScorePrev = score;
                    ++hiCount;
                }

                if (score.Score > m_HiScore.Score)
                {
                    m_HiScorePrev = m_HiScore;
                    m_HiScore = score;
                    ++hiCount;
                }

                if (hiCount == 0)
                {
                    double hR = m_HiScore.Coord.Z;
                    // The score beat neither, so step past the best, away from this score, by half
                    // their gap: best at 12 and score at 10 give 12 + (12-10)*0.5 = 13.
                    nextZ = ((hR - score.Coord.Z) * 0.5) + hR;
                }
                else
                {
                    double hR = m_HiScore.Coord.Z;
                    // The best or the runner-up changed, so probe their midpoint: best at 10 and
                    // runner-up at 12 give 10 - (10-12)*0.5 = 11.
                    nextZ = hR - ((hR - m_HiScorePrev.Coord.Z) * 0.5);
                }
            }

            return nextZ;
        }

        public bool HasNext()
        {
            return (m_Scores.Count < m_IncrementStepCountMax);
        }

        public void Reset()
        {
            // m_HiScorePrev is not touched here, but the first call after a reset nulls it along
            // with m_HiScore.
            m_HiScore = null;
            m_Scores.Clear();
        }
        #endregion

        private NanoFocalScore ScoreImage(NanoImage image, double z)
        {
            return m_FocusAnalyzer.ComputeZFocalScore(image, z);
        }
    }
}
