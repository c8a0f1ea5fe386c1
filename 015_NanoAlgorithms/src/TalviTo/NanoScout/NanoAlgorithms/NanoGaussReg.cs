using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace TalviTo.NanoScout.NanoAlgorithms
{
    /// <summary>
    /// Class to hold the amplitude, mean and standard deviation of 
    /// gaussian distribution
    /// </summary>
    public class NanoGaussParams
    {
        /// <summary>
        /// These are in normalized space while iterating. ConvertToInputSpace maps only amplitude
        /// and mean back; sigma needs no rescaling because x is only shifted.
        /// </summary>
        public float m_EstAmp;          // estimate "A"
        public float m_EstXbar;         // estimate mean "xbar"
        public float m_EstSig;          // estimate std deviation "sig"
        public float m_DelAmp;          // estimate change in "A"
        public float m_DelXbar;         // estimate change in "xbar"
        public float m_DelSig;          // estimate change in "sig"
        /// <summary>
        /// Evaluate stores the sum of squared residuals here, so smaller means a closer fit.
        /// </summary>
        public float m_R2;              // Likelihood estimate

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="gParams"></param>
        public NanoGaussParams(NanoGaussParams gParams)
        {
            m_EstAmp  = gParams.m_EstAmp;
            m_EstXbar = gParams.m_EstXbar;
            m_EstSig  = gParams.m_EstSig;
            m_DelAmp  = gParams.m_DelAmp;
            m_DelXbar = gParams.m_DelXbar;
            m_DelSig  = gParams.m_DelSig;
            m_R2      = gParams.m_R2;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public NanoGaussParams()
        {
            m_EstAmp = 0.0f;
            m_EstXbar = 0.0f;
            m_EstSig = 0.0f;
            m_DelAmp = 0.0f;
            m_DelXbar = 0.0f;
            m_DelSig = 0.0f;
            m_R2 = 0.0f;
        }
    }
    /// <summary>
    /// Delta method regression to fit normalized input points to 
    /// a gaussian.
    /// </summary>
    public class NanoGaussReg : IDisposable
    {
        
        /// <summary>
        /// Fill rows as (x, y) after construction or after InitalizePointsArray. Solve only reads
        /// this array and writes its normalized copies to m_NormArrX and m_NormArrY.
        /// </summary>
        public float[,] m_InputXY;              // Input points, normalized after call to Solve
        public int m_MaxIter;                   // Maximum iterations
        /// <summary>
        /// Compared against the drop in log10 of the residual sum, so 0.01 stops once an iteration
        /// cuts the residual by less than about 2.3 percent.
        /// </summary>
        public float m_IterResThresh;           // Exits iteration when procedure provides diminishing returns
        public bool m_BreakIfConverged;         // Stop iterations based on convergence threshold
        public bool m_AutoSetBackground;        // Initial estimate of baseline is min y

        // normalized arrays
        private float[] m_NormArrX;
        private float[] m_NormArrY;
        private float[,] m_MatA;
        private float[] m_MatB;

        // solution
        private List<NanoGaussParams> m_IterParams;
        private NanoMVLR m_Solver;


        // metadata
        private int m_M;
        private float m_InputMinY;
        private float m_InputMaxY;
        private float m_InputAvgX;
        private float m_InputRngX;
        private float m_NormAvgY;
        private string m_Error;

        /// <summary>
        /// Constructor
        /// </summary>
        public NanoGaussReg(int pointCount)
        {
            InitalizePointsArray(pointCount);

            m_IterParams   = new List<NanoGaussParams>();
            m_MaxIter      = 10;
            m_IterResThresh = 0.01f;
            m_BreakIfConverged = true;
            m_AutoSetBackground = true;

            // Three unknowns, matching the amplitude, mean and sigma columns of m_MatA.
            m_Solver = new NanoMVLR( 3);
        }    
        #region Dispose
        private void DisposeManaged()
        {
            m_InputXY = null;
            m_NormArrX = null;
            m_NormArrY = null;
            m_MatA = null;
            m_MatB = null;
            // List<T> does not implement IDisposable, so this is null. The solver below owns the
            // native matrices.
            IDisposable disposable = m_IterParams as IDisposable;
            if (disposable != null)
                disposable.Dispose();
            disposable = m_Solver;
            if (disposable != null)
                disposable.Dispose();
        }
        #endregion Dispose
        /// <summary>
        /// Returns solution iterations
        /// </summary>
        public List<NanoGaussParams> IterParams
        {
            // This is the live list, and the next Solve clears it.
            get { return m_IterParams; }
        }

        /// <summary>
        /// Returns minimum y in input set
        /// </summary>
        public float BackgroundY
        {
            // ConvertToInputSpace scales the amplitude but does not add this baseline. With
            // m_AutoSetBackground the fitted curve sits on top of it.
            get { return m_InputMinY; }
        }

        /// <summary>
        /// Returns error reported during solution process.
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Returns the  gaussian evaluation resdidual.
        /// </summary>
        public static float GetResSqr(NanoGaussParams pParams)
        {
            // Squared length of the step. For example, deltas of (0.6, 0.6, 0.6) give 1.08, which
            // makes EstimateNext take a half step.
            double resMag = 0.0;

            resMag = pParams.m_DelAmp;
            resMag = resMag * resMag + pParams.m_DelXbar * pParams.m_DelXbar +
                  pParams.m_DelSig * pParams.m_DelSig;

            return (float)resMag;
        }

        /// <summary>
        /// Returns a gaussian ordinate value at a given abscissa
        /// </summary>
        public static float GetY(NanoGaussParams pParams, float x)
        {
            float     sig, ev;

            // sig must be nonzero because the exponent divides by it twice.
            ev = x - pParams.m_EstXbar;
            sig = pParams.m_EstSig;
            return ((float)Math.Exp(-0.5 * ev * ev / sig / sig) * pParams.m_EstAmp);
        }

        /// <summary>
        /// Clears and resizes the input arrays to handle pointCount input points.
        /// </summary>
        public void InitalizePointsArray(int M)
        {
            // Replaces every array and discards any points already set. m_M and all array lengths
            // must stay equal.
            m_M = M;
            m_InputXY = new float[M,2];

            int len = m_M;
            m_NormArrX = new float[len];
            m_NormArrY = new float[len];
            m_MatA = new float[ len, 3];
            m_MatB = new float[m_M];
        }

        /// <summary>
        /// Logs results to a csv file for display in Excel
        /// </summary>
        public bool LogResults(string sFilePath)
        {
            StreamWriter sw = null;
            string sOut;
            var bRet = true;
            try
            {
                // Opens in append mode, so repeated calls stack blocks in the same file.
                sw = new StreamWriter(sFilePath, true);
				// With no iterations recorded, iterCount-1 is -1. The exception is caught below
				// and the method returns false.
				int iterCount = m_IterParams.Count;
                sw.WriteLine("Iter,EstA,EstX,EstS,DelA,DelX,DelS");
                for (var i = 0; i < iterCount; i++)
                {
                    NanoGaussParams gp = m_IterParams[i];
                    sw.WriteLine(string.Format("{0},{1}", i, ToCSV(gp)));
                }

                // output final result in input space
                NanoGaussParams gp0 = ConvertToInputSpace(m_IterParams[iterCount-1]);
                sw.WriteLine(string.Format("Final,{0}", ToCSV(gp0)));
                sw.WriteLine("");


                sw.Write("I,X,Yin,");
                for (var k = 0; k < iterCount; k++)
                {
                    int kidx = k + 1;
                    sw.Write(string.Format("Y{0},", kidx));
                }
                sw.WriteLine("");
                // X and Yin are the centred, normalized values from the last Solve, and each Yk
                // column evaluates iteration k at those x.
                for (var j = 0; j < m_M; j++)
                {
                    var x = m_NormArrX[j];
                    var y = m_NormArrY[j];
                    sOut = string.Format("{0},{1},{2},", j, x, y);
                    for (var k = 0; k < iterCount; k++)
                    {
                        float yHat = GetY(m_IterParams[k], x);
                        sOut += string.Format("{0},", yHat);
                    }
                    sw.WriteLine(sOut);
                }
                sw.WriteLine("");
            }
            catch(Exception ex)
            {
                m_Error = ex.Message;
                bRet = false;
            }
            // The writer is closed outside the try so the file is released on failure too.
            if (sw != null)
                sw.Close();

            return bRet;
        }

        /// <summary>
        /// Solve for the best fitting gaussian set of parameters.
        /// </summary>
        public NanoGaussParams Solve()
        {
            NanoGaussParams     gpCur, gpNext, gpRet;
            float logLik = -0.0f;
            float logLikPrev = -0.0f;
            int iter;

            try
            {
                // bail if too few points
                if (m_M < 3)
                {
                    // Three unknowns need at least three points, or the 3x3 AᵀA in the solver
                    // cannot have full rank.
                    m_Error = "Too few input points";
                    return null;
                }
                // Cleared first so IterParams holds only this run. Y must be normalized before
                // GetInitParamsX, which weights x by normalized y.
                m_IterParams.Clear();
                // normalize points(y into [0:1], x into [-xrange/2:xrange:2])
                NormalizeInputY();
                // Checked only with the background on, where max minus min is the divisor. Equal y
                // values would already have produced NaN.
                if (m_AutoSetBackground && m_InputMaxY <= m_InputMinY)
                {
                    m_Error = "No spread in Y detected";
                    return null;
                }
                // This also sets m_InputAvgX, the offset ConvertToInputSpace adds back to the
                // mean.
                gpCur = GetInitParamsX();
                // Normalized y peaks at 1.
                gpCur.m_EstAmp = 1.0f;            // normalized y range
                // Shifts x by the weighted mean and sets the mean of gpCur to 0, so the fit starts
                // centred.
                NormalizeInputX(gpCur);

                if (m_InputRngX < Single.Epsilon)
                {
                    m_Error = "No spread in X detected";
                    return null;
                }

                // iterate until divergence or convergence met
                iter = 0;
                // Starting at MaxValue stops the first pass from counting as converged.
                logLikPrev = Single.MaxValue;
                // Post-increment, so this runs at most m_MaxIter evaluations.
                while (iter++ < m_MaxIter)
                {
                    // Evaluate fills the deltas and R2 of gpCur in place before it is stored.
                    if (Evaluate(gpCur) == false)
                        return null;
                    m_IterParams.Add(gpCur);

                    logLik = GetPseudoLogLikelihood(gpCur);

                    if (m_BreakIfConverged && IsConverged(logLik, logLikPrev))
                        break;

                    logLikPrev = logLik;

                    // If the next estimate is not real, the loop stops and returns the last
                    // evaluated gpCur, not gpNext.
                    gpNext = EstimateNext(gpCur);
                    // if not real break
                    if (!IsReal(gpNext))
                        break;

                    // if flat, set to offset
                    if (IsFlat(gpNext))
                    {
                        // The flat model is returned without evaluation and is never added to
                        // IterParams.
                        gpCur = GetFlatModel();
                        break;
                    }
                    gpCur = gpNext;
                }

                // map final param back to input space
                gpRet = ConvertToInputSpace(gpCur);
            }
            catch (Exception ex)
            {
                // Any exception becomes a null result, with the message in Error.
                m_Error = ex.Message;
                gpRet = null;
            }

            return gpRet;

        }

        /// <summary>
        /// Convenience method to dump gaussian parameters to CSV format for excel
        /// </summary>
        public static string ToCSV(NanoGaussParams gp)
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6}",
                        gp.m_EstAmp, gp.m_EstXbar, gp.m_EstSig,
                        gp.m_DelAmp, gp.m_DelXbar, gp.m_DelSig,
                        gp.m_R2);
        }

        /// <summary>
        /// Removes input points that are below specified percent range
        /// </summary>
        public bool TrimPointsBelow(float xPctThresh)
        {
            // The threshold is compared to normalized y and points equal to it are kept. For
            // example, with min 10 and max 50, a threshold of 0.25 keeps y of 20 or more.
            NormalizeInputY();
            int i, pntsInNorm, inpPntIdx;

            List<int> arrValid = new List<int>();
            for (i = 0; i < m_M; i++)
            {
                float normY = m_NormArrY[i];
                if (normY >= xPctThresh)
                    arrValid.Add(i);
            }

            // With the background on and all y equal, every normY is 0/0 = NaN. NaN fails the
            // test, so this branch is taken.
            pntsInNorm = arrValid.Count;
            if (pntsInNorm == 0)
            {
                m_Error = "No points found above threshold";
                return false;
            }

            // copy input data into temp
            float[,] inputXYTemp = m_InputXY;

            // re-initialize points array to new size
            InitalizePointsArray(pntsInNorm);

            // retain only valid input points.
            for (i = 0; i < pntsInNorm; i++)
            {
                // inputXYTemp still refers to the old array, because m_InputXY was replaced. Kept
                // points stay in input order, and the normalized arrays hold zeros until the next
                // Solve.
                inpPntIdx = arrValid[i];
                m_InputXY[i, 0] = inputXYTemp[inpPntIdx, 0];
                m_InputXY[i, 1] = inputXYTemp[inpPntIdx, 1];
            }

            return true;
        }
        #region privates
        /// <summary>
        /// Converts gaussian parameters from normalized space into input points space.
        /// </summary>
        private NanoGaussParams ConvertToInputSpace(NanoGaussParams gParams)
        {
            NanoGaussParams     gpOut;
            float                val, scale;

            // Must match the divisor used in NormalizeInputY.
            if (m_AutoSetBackground)
                scale = m_InputMaxY - m_InputMinY;
            else
                scale = m_InputMaxY;

            gpOut = new NanoGaussParams(gParams);
            val = gpOut.m_EstXbar;
            // Sigma, the deltas and R2 stay in normalized units.
            val = val + m_InputAvgX;

            gpOut.m_EstXbar = val;
            // For example, min 10, max 50 and normalized amplitude 0.9 give a height of 36 above
            // the baseline of 10.
            gpOut.m_EstAmp = gpOut.m_EstAmp * scale;
            return gpOut;
        }

        /// <summary>
        /// Multivariate Linear Regression solver implemented using Delta method
        /// The process is as follows:
        /// 1) Setup delta gaussian matrix A and B
        ///     This is done linearizing the gaussian around current solution
        /// 2) Solve matrix equation A*Xi=B for Xi
        /// 
        /// This procedure solves for delta from current solution values.
        /// </summary>
        private bool Evaluate(NanoGaussParams pParams)
        {
            float b;
            float amp;

            // Column 0 of A is the unit-amplitude gaussian, so column 0 times amp is the model
            // value at each point.
            SetupMatrixA( pParams);
            amp = pParams.m_EstAmp;
            b = 0.0f;
            for (int i = 0; i < m_M; i++)
            {
                double tempB;
                float residual;

                tempB = m_NormArrY[i];
                // The right-hand side is observed minus model. Solving A·Δ = residual in least
                // squares gives the Gauss-Newton step for amplitude, mean and sigma.
                residual = (float)(tempB - m_MatA[i, 0] * amp);
                m_MatB[i] = residual;

                tempB = residual;
                b = (float)(tempB * tempB + b);
            }

            // On failure, the deltas and R2 of pParams keep their previous values.
            if (!m_Solver.Solve(m_MatA, m_MatB ))
            {
                m_Error = m_Solver.Error;
                return false;
            }
            pParams.m_DelAmp = (float)m_Solver.ArrOut[0];
            pParams.m_DelXbar = (float)m_Solver.ArrOut[1];
            pParams.m_DelSig = (float)m_Solver.ArrOut[2];
            pParams.m_R2 = b;

            return true;
        }

        /// <summary>
        /// Takes a current set of gaussian parameters, evaluates the deltas from
        /// current to get closer to optimal solution.
        /// 
        /// Current implementation is "edgy" in that it steps too far away if deltas are
        /// large. But it seems to converge well in some situations.
        /// </summary>        
        private NanoGaussParams EstimateNext(NanoGaussParams pParams)
        {
            NanoGaussParams gNext = new NanoGaussParams();

            var resi = GetResSqr(pParams);
            // A full step is taken when the squared step length is below 1, otherwise a half step.
            // For example, a mean delta of 2 then moves the mean by 1.
            if (resi < 1.0f)
            {
                gNext.m_EstAmp = (pParams.m_DelAmp + pParams.m_EstAmp);
                gNext.m_EstXbar = (pParams.m_DelXbar + pParams.m_EstXbar);
                gNext.m_EstSig = (pParams.m_DelSig + pParams.m_EstSig);
            }
            else
            {
                gNext.m_EstAmp = (float)(pParams.m_DelAmp * 0.5 + pParams.m_EstAmp);
                gNext.m_EstXbar = (float)(pParams.m_DelXbar * 0.5 + pParams.m_EstXbar);
                gNext.m_EstSig = (float)(pParams.m_DelSig * 0.5 + pParams.m_EstSig);
            }
            return gNext;
        }

        /// <summary>
        /// Weighted average and weighted sig based on input set only.
        /// </summary>
        private NanoGaussParams GetInitParamsX()
        {
            int i;
            float imean, iE2;
            float xsig2;
            NanoGaussParams gp;

            imean = 0.0f;
            iE2 = 0.0f;
            xsig2 = 0.0f;

            // Incremental weighted mean and spread, using normalized y as the weight. Points with
            // y ≤ 0, including the baseline minimum, add nothing. For example, (1,1) and (3,1)
            // give mean 2, xsig2 2, iE2 2 and sigma 1.
            for (i = 0; i < m_M; i++)
            {
                float x, y, sigp, dx, dmean;

                x = m_NormArrX[i];
                y = m_NormArrY[i];
                if (y > 0.0f)
                {
                    sigp = y + iE2;                 // running sum of weights
                    dx = x - imean;                 // deviation from current mean
                    dmean = dx * y / sigp;          // weighted shift of mean
                    xsig2 = dx * iE2 * dmean + xsig2;
                    imean = dmean + imean;
                    iE2 = sigp;
                }
            }

            // If no point has y > 0, iE2 stays 0 and this is NaN.
            var sig1 = (float)Math.Sqrt(xsig2 / iE2);

            // Mean in raw x units.
            m_InputAvgX = imean;
            gp = new NanoGaussParams();
            gp.m_EstAmp = 0.0f;
            gp.m_EstSig = sig1;
            gp.m_EstXbar = imean;

            return gp;

        }

        /// <summary>
        /// Returns flat force modle
        /// </summary>
        private NanoGaussParams GetFlatModel()
        {
            NanoGaussParams gpOut, gpFirst;

            // Index 0 exists because Solve calls this only after adding an iteration. Its mean is
            // 0 after NormalizeInputX.
            gpFirst = m_IterParams[0];
            gpOut = new NanoGaussParams();
            // Mean normalized y as height and the full x range as sigma give a nearly constant
            // curve over the data.
            gpOut.m_EstAmp = m_NormAvgY;
            gpOut.m_EstXbar = gpFirst.m_EstXbar;
            gpOut.m_EstSig = m_InputRngX;
            return gpOut;
        }

        /// <summary>
        /// Computes pseudo-log-likelihood of a gaussian from the normalized input.
        /// </summary>
        private float GetPseudoLogLikelihood(NanoGaussParams gParams)
        {
            float xR;
            float retVal = Single.MinValue;

            xR = gParams.m_R2;
            {
                // A residual sum below Epsilon, such as an exact fit, maps to MinValue instead of
                // the log of 0.
                if (xR >= Single.Epsilon)
                    retVal = (float)Math.Log10(xR);
            }

            return retVal;
        }

        /// <summary>
        /// Returns true if iterations have converged within threshold
        /// </summary>
        private bool IsConverged(float logLik, float logLikPrev)
        {
            float delLogLik;

            delLogLik = logLikPrev - logLik;
            // Converged when the log residual fell by less than the threshold or stayed equal; a
            // rise is not convergence. For example, -2.000 then -2.005 gives 0.005 < 0.01.
            if (delLogLik > -Single.Epsilon && delLogLik < m_IterResThresh)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true if solution is too flat relative to the spread in x. This indicates no real
        /// solution is present.
        /// </summary>
        private bool IsFlat(NanoGaussParams gParams)
        {
            var sigRange = gParams.m_EstSig;
            // A sigma over ten times the x span means the curve is nearly flat across the data.
            if (sigRange > m_InputRngX * 10.0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns true if and only if parameters represent real numbers
        /// </summary>
        private bool IsReal(NanoGaussParams gParams)
        {
            var estAmp = gParams.m_EstAmp;
            // Amplitude and sigma must be positive. NaN fails every comparison, hence the separate
            // test below. Infinity passes both tests.
            if (estAmp < Single.Epsilon || gParams.m_EstSig < Single.Epsilon)
                return false;
            if (Single.IsNaN(estAmp) || Single.IsNaN(gParams.m_EstXbar) || Single.IsNaN(gParams.m_EstSig))
                return false;
 
            return true;
        }

        /// <summary>
        /// Sets up normalized input array y.
        /// </summary>
        private void NormalizeInputY()
        {
            int i;
            float iY, iYmin, iYmax, normMul= 0.0f, normYSum, normY, normScaleY;

            // scan for Y min and max
            iYmin = Single.MaxValue;
            iYmax = Single.MinValue;
            for (i = 0; i < m_M; i++)
            {
                iY = m_InputXY[i, 1];
                if (iY < iYmin)
                    iYmin = iY;
                if (iY > iYmax)
                    iYmax = iY;
            }

            normYSum = 0.0f;
            normScaleY = iYmax;

            // With the background on, y maps to (y-min)/(max-min), so 30 in [10,50] gives 0.5.
            // Otherwise y is divided by max, and min is still recorded.
            if (m_AutoSetBackground)
            {
                normMul = iYmin;
                normScaleY = iYmax - iYmin;
            }

            for (i = 0; i < m_M; i++)
            {
                normY = (m_InputXY[i, 1] - normMul) / normScaleY;
                // x is copied raw here and NormalizeInputX centres it later, so this method must
                // run first.
                m_NormArrX[i] = m_InputXY[i, 0];
                m_NormArrY[i] = normY;
                normYSum += normY;
            }

            // capture min/max max range for subsequent operations
            m_InputMinY = iYmin;
            m_InputMaxY = iYmax;
            // Used as the height in GetFlatModel.
            m_NormAvgY = normYSum / m_M; 
        }

        /// <summary>
        /// Sets up normalized input array x.
        /// </summary>
        private void NormalizeInputX(NanoGaussParams gParams)
        {
            int i;
            float xVal, normVal, xVmin, xVmax;
            // scan for x min and max
            xVal = gParams.m_EstXbar;
            // Only a shift, no scaling, so the range equals the raw x range.
            xVmin = Single.MaxValue;
            xVmax = Single.MinValue;

            for (i = 0; i < m_M; i++)
            {
                normVal = m_NormArrX[i] - xVal;
                m_NormArrX[i] = normVal;
                if (normVal < xVmin)
                    xVmin = normVal;
                if (normVal > xVmax)
                    xVmax = normVal;
            }

            gParams.m_EstXbar = 0;
            m_InputRngX = xVmax - xVmin;
        }

        /// <summary>
        /// Constructs matric A based on input parameters.
        /// </summary>
        private void SetupMatrixA(NanoGaussParams pParams)
        {
            int i;
            float s, ev, xbar, r2, sig, amp;

            xbar = pParams.m_EstXbar;
            sig = pParams.m_EstSig;
            ev = sig;
            s = (float)(ev * ev);
            amp = pParams.m_EstAmp;

            for (i = 0; i < m_M; i++)
            {
                float ek;

                ek = m_NormArrX[i] - xbar;
                // gaussian (partial dfdamp)
                r2 = (float)Math.Exp( ek / s * (ek * -0.5));
                // Column 0 is ∂f/∂amp = exp(-ek²/(2·sig²)).
                m_MatA[i,0] = r2;

                // partial dfdxbar
                r2 = ek * amp / s * r2;
                // Column 1 is ∂f/∂mean = amp·ek/sig²·g, and r2 now holds it. Column 2 reuses it
                // because ∂f/∂sig = ek/sig times column 1, so the order matters.
                m_MatA[i,1] = r2;

                // partial dfdsig
                m_MatA[i,2] = (float)(ek / sig * r2);
            }
        }
        #endregion privates

        /// <summary>
        /// Dispose implementation.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                this.DisposeManaged();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize((object)this);
        }
    }

}
