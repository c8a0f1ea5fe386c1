/*
 * Fits linear least-squares models by building the normal equations A^T*A*x = A^T*B in a
 * preallocated native matrix, inverting that matrix and multiplying back to get the coefficients.
 * The plane fit builds rows of 1, X, Y against Z, optionally scaled by per-point weights. The
 * surface fit builds rows of 1, X, X², Y, Y². Both pass their arrays to the same Solve. The column
 * count given to the constructor fixes the matrix size, so every A passed to Solve must have
 * exactly that many columns. The static helpers make a short-lived instance, solve once and return
 * its coefficient array.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using TalviTo.NanoCore; 
using TalviTo.IO;

namespace TalviTo.NanoScout.NanoAlgorithms
{
    /// <summary>
    /// Multivatiate Linear Regression and quadratic solver
    /// 
    /// MATRIX A*x=B
    /// just uses A^T*A*R = A^T*b solution
    /// </summary>
    public class NanoMVLR : IDisposable
    {
        /// <summary>
        /// Holds A^T*A during Solve. It and m_MatInv are allocated once as varCnt-square double
        /// matrices and reused by every call.
        /// </summary>
        private SafeCvMat m_MatSelfTran;
        private SafeCvMat m_MatInv;
        /// <summary>
        /// Coefficients from the last successful Solve. A failed call leaves the previous values in
        /// place. ArrOut hands out this same array, so a later Solve overwrites what a caller
        /// already holds.
        /// </summary>
        private double[] m_ArrOut;
        private int m_VarCnt;
        private string m_Error;

        /// <summary>
        /// Constructor
        /// </summary>
        public NanoMVLR(int varCnt)
        {
            m_VarCnt = varCnt;
            m_ArrOut = new double[varCnt];
            m_MatInv = SafeCvMat.CreateNew(varCnt, varCnt, NanoCxCore.CV_64FC1);
            m_MatSelfTran = SafeCvMat.CreateNew(m_VarCnt, m_VarCnt, NanoCxCore.CV_64FC1);
        }
        #region Dispose
        /// <summary>
        /// Drops the output array and closes both native matrices, so the instance is no longer
        /// usable for solving.
        /// </summary>
        private void DisposeManaged()
        {
            m_ArrOut = null;
            m_MatInv.Close();
            m_MatSelfTran.Close();
        }
        #endregion Dispose
        /// <summary>
        /// Returns error message
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Returns output result coefficient array
        /// </summary>
        public double[] ArrOut
        {
            get { return m_ArrOut; }
        }

        public bool EstimatePlaneXYZ(ArrayList coords, ArrayList weights)
        {
            NanoCoordinate ci;
            int pntCnt;

            pntCnt = coords.Count;
            float[,] arrA = new float[pntCnt,3];
            float[] arrB = new float[pntCnt];

            ci = (NanoCoordinate)coords[0];
            for (var i = 0; i < pntCnt; i++)
            {
                NanoCoordinate xyz = (NanoCoordinate)coords[i];
                arrA[i, 0] = 1;
                arrA[i, 1] = (float)xyz.X;
                arrA[i, 2] = (float)xyz.Y;
                arrB[i] = (float)xyz.Z;

                // Scaling a row and its target by w makes that point count as w² in the normal
                // equations. Each entry is unboxed as double, so weights must hold boxed doubles
                // and have at least as many entries as coords.
                if (weights != null)
                {
                    float val = (float)((double)weights[i]);
                    arrA[i, 0] *= val;
                    arrA[i, 1] *= val;
                    arrA[i, 2] *= val;
                    arrB[i] *= val;
                }
            }
            // Example: points (0,0,1), (1,0,3) and (0,1,2) give rows [1,0,0], [1,1,0], [1,0,1],
            // and ArrOut becomes [1, 2, 1], i.e. Z = 1 + 2X + Y. Fewer than three non-collinear
            // points leave A^T*A rank-deficient.
            return Solve(arrA, arrB);
        }

        /// <summary>
        /// Estimates surface coefficients
        /// </summary>

        public bool EstimateQuadraticXYZ(ArrayList coords)
        {
            NanoCoordinate xyz;
            float x = 0.0f;
            float y = 0.0f;

            int pntCnt = coords.Count;
            // Five coefficients need at least five points. The rows have no X*Y term.
            if (pntCnt < 5)
            {
                m_Error = "Too few input points";
                return false;
            }

            float[,] arrA = new float[pntCnt,5];
            float[] arrB = new float[pntCnt];

            for (var i = 0; i < pntCnt; i++)
            {
                xyz = (NanoCoordinate)coords[i];
                x = (float)xyz.X;
                y = (float)xyz.Y;

                // 1   xi  xi2   yi   yi2
                arrA[i, 0] = 1;
                arrA[i, 1] = x;
                double ev = x;
                arrA[i, 2] = (float)(ev * ev);
                arrA[i, 3] = y;
                ev = y;
                arrA[i, 4] = (float)(ev * ev);
                arrB[i] = (float)xyz.Z;
            }
            return Solve(arrA, arrB);
        }

        /// <summary>
        /// Solves the multivariate linear regression A*x=B for x using
        /// the transform A and B to A^T*A*x = A^T*B and solving that
        /// for x. Inversion process done using Invert method
        /// </summary>
        public unsafe bool Solve(float[,] arrA, float[] arrB)
        {
            if (arrA != null && arrB != null)
            {
                double sum;
                double det;

                // The native matrices were sized from the constructor's varCnt, so the column
                // count must match it. Rows are points and may be any number, as long as it
                // matches the length of B.
                int coeffCnt = arrA.GetLength(1);
                int pntCnt = arrA.GetLength(0);
                if (coeffCnt != m_VarCnt)
                {
                    m_Error = "Mismatch in parameter dimensions";
                    return false;
                }
                if (pntCnt != arrB.Length)
                {
                    m_Error = "Mismatch in point dimensions";
                    return false;
                }
                // Only the upper triangle is summed and each off-diagonal value is mirrored. The
                // pointer steps rely on the matrix data being contiguous rows of coeffCnt doubles.
                double* pip = (double*)m_MatSelfTran.data;

                //matA^T*matA=*pip
                for (var j = 0; j < coeffCnt; j++)
                {
                    // start both at the diagonal element; qp walks the row, sp walks the column
                    double* qp = pip + (coeffCnt + 1) * j;
                    double* sp = qp;

                    for (var k = j; k < coeffCnt; k++)
                    {
                        sum = 0;
                        for (var i = 0; i < pntCnt; i++)
                        {
                            double dx = arrA[i, k];
                            sum = arrA[i, j] * dx + sum;
                        }

                        *qp = sum;
                        // Off the diagonal, qp walks across row j while sp walks down column j, so
                        // one sum fills both (j,k) and (k,j). On the diagonal both pointers
                        // address the same element.
                        if (k > j)
                        {
                            *sp = sum;
                        }
                        qp += 1;
                        sp += coeffCnt;
                    }
                }

                try
                {
                    det = NanoCxCore.Invert(m_MatSelfTran, m_MatInv, 0);
                }
                catch (Exception ex)
                {
                    m_Error = ex.Message;
                    return false;
                }
                // verify that a solution was obtained
                if (det < Double.Epsilon)
                {
                    m_Error = "Could not solve for the inverse matrix.";
                    return false;
                }

                double* pm = (double*)m_MatInv.data;
                // Computes x = inverse * A^T * B without building A^T*B. For each output i and
                // point j, mSum is row i of the inverse dotted with row j of A, weighted by B[j].
                // Using row i in place of column i works because A^T*A and its inverse are
                // symmetric.
                for (var i = 0; i < coeffCnt; i++)
                {
                    double* row = pm + i * coeffCnt;
                    sum = 0.0;
                    for (var j = 0; j < pntCnt; j++)
                    {
                        double mSum = 0.0;
                        for (var k = 0; k < coeffCnt; k++)
                        {
                            mSum = arrA[j, k] * row[k] + mSum;
                        }
                        sum = arrB[j] * mSum + sum;
                    }
                    m_ArrOut[i] = sum;
                }

                return true; 
            }
            m_Error = "Input matrix cannot be null";
            return false;
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        public static double[] EstimateXYZParameters(ArrayList coords, ArrayList weights)
        {
            // The coefficient array is read before the using block disposes reg, so the caller
            // keeps it even though disposal clears the field.
            using (NanoMVLR reg = new NanoMVLR(3))
            {
                if (!reg.EstimatePlaneXYZ(coords, weights))
                    return null;
                return reg.m_ArrOut;
            }
        }
        /// <summary>
        /// Convenience method
        /// </summary>
        public static double[] EstimateXYZParameters(ArrayList coords)
        {
            return EstimateXYZParameters(coords, null);
        }

        /// <summary>
        /// Convenience method
        /// </summary>
        public static double[] Estimate2ndOrderSurface(ArrayList coords)
        {
            // Returns coefficients ordered 1, X, X², Y, Y², or null when there are fewer than five
            // points or the inversion fails.
            using (NanoMVLR reg = new NanoMVLR(5))
            {
                if (!reg.EstimateQuadraticXYZ(coords))
                    return null;
                return reg.m_ArrOut;
            }
        }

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
