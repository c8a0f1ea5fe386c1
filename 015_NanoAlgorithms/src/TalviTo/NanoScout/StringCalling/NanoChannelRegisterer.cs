/*
 * Registers the imaging channels of a field of view onto a base channel. It fits a six-coefficient
 * affine map per channel from fiducial spot centroids, then moves every non-base spot's centroid
 * and pixel footprint by that map. The constructor pulls the field of view, channel count,
 * fiducial list and starting tolerance from the image processor. RegisterChannels either loads
 * predefined transforms or fits them iteratively, rejecting fiducials whose transformed spots
 * spread too far apart and tightening the tolerance each pass. Accepted transforms are copied into
 * each channel, checked against near-identity limits, and applied by TransformSpots; each row
 * reads x' = t0*x + t1*y + t2 and y' = t3*x + t4*y + t5, and RegisterImage applies the same six
 * values to a whole image.
 */
using System;
using TalviTo.Utilities;
using TalviTo.NanoCore;
using TalviTo.NanoScout.NanoAlgorithms;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using TalviTo.IO;
namespace TalviTo.NanoScout.StringCalling
{	
  #region NanoChannelRegisterer
  internal partial class NanoChannelRegisterer : IDisposable
  {
    #region Data Members

    /// <summary>
    /// Field of view being registered; taken from the processor in ApplyAlgorithmOptions, and its
    /// channels receive the final transform vectors.
    /// </summary>
    private NipFOV m_NipFov;
    private NanoImageProcessor m_Nip;
    /// <summary>
    /// Fiducials currently accepted for fitting; rejected ones are removed from this list during
    /// RegisterChannels and may be added back on a later pass.
    /// </summary>
    private ArrayList m_Fids;

    /// <summary>
    /// One row per channel with six affine coefficients mapping that channel's coordinates into
    /// base-channel coordinates; null until fitted or loaded.
    /// </summary>
    private float[,] m_Transforms;
    /// <summary>
    /// Largest allowed spread between a fiducial's transformed spots, kept in linear units,
    /// compared squared against residuals and lowered by the iteration in RegisterChannels.
    /// </summary>
    private float m_FidInterSpotTolerance;
    private int m_ChCount;
    /// <summary>
    /// Class ID written into the spots of rejected fiducials: 0 by default, -5 when the settings
    /// ask for failed fiducial spots to be invalidated.
    /// </summary>
    private int m_NegativeFidClass;

    /// <summary>
    /// False if ApplyAlgorithmOptions threw, in which case RegisterChannels refuses to run.
    /// </summary>
    private bool m_ValidState;
    private string m_Error;

    #endregion Data Members

    #region Constructor

    public NanoChannelRegisterer(NanoImageProcessor nip)
    {
      m_Nip        = nip;
      m_NipFov      = null;
      m_Fids       = null;
      m_Transforms = null;
      m_Error      = "";
      m_ChCount    = 0;
      m_FidInterSpotTolerance = 0.75f;
      m_NegativeFidClass = 0;

      // Must run after the defaults above, since it overwrites the tolerance and negative class
      // from the processor's settings.
      m_ValidState = ApplyAlgorithmOptions();
    }

    #endregion Constructor

    #region Dispose

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
        ReleaseReferences();
    }

    /// <summary>
    /// Only clears references; nothing is closed or freed here.
    /// </summary>
    private void ReleaseReferences()
    {
      m_Nip        = null;
      m_NipFov      = null;
      m_Fids       = null;
      m_Transforms = null;
    }

    #endregion Dispose

    #region ( GetError, SetError )

    public string GetError()
    {
      return m_Error;
    }

    public void SetError(string value)
    {
      m_Error = value;
    }

    #endregion ( GetError, SetError )

    #region ( RegisterChannels, RegisterImage )

    /// <summary>
    /// Returns false with m_Error set on hard failures: bad state, unsupported base, failed fit,
    /// non-finite coefficients, or an exception in TransformSpots. It also returns true when
    /// registration is skipped (too few fiducials, no pass ran, or coefficients outside the
    /// near-identity limits), so the field of view's Registered flag is what tells success apart.
    /// </summary>
    public bool RegisterChannels()
    {
      if (!m_ValidState)
      {
        m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
      "Invalid object state");
        return false;
      }

      // Only base channel index 2 is accepted.
      if (m_Nip.m_Settings.m_BaseChannelIndex != 2)
      {
        m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
      "Base channels other than Yellow are not supported.");
        return false;
      }


      int ch;

      NipSettings settings;
      bool foundBad;

      int i, j, k, x;
      ArrayList moreFids = null;

      m_Fids = m_NipFov.Fiducials;
      NanoImageProcessor nip = m_Nip;
      settings = nip.m_Settings;
      if (!settings.m_UsePredefinedChannelTransforms)
      {
        // Too few fiducials to fit: nothing is registered, but this is not reported as an error.
        if (m_Fids.Count < settings.m_MinFiducialCount)
          return true;

        if (m_Nip.m_Settings.m_LogTransforms)
        {
          k = m_Fids.Count;
          while (k-- > 0)
          {
            NipFid rf = (NipFid)m_Fids[k];
            m_Nip.LogString("FidErrSqr," + rf.GetHashCode() + "," + rf.m_MaxInterSpotDistSq + "," + 0);
          }
        }

        moreFids = new ArrayList();

        float dTol;
        double sum;
        float[,] itrTransforms;
        float dtol;
        // Both settings are squared because they are compared with squared residuals; the
        // tolerance itself stays linear.
        float dTolReqMaxStepReduction = m_Nip.m_Settings.m_FidItrReqStepReductionInError *
          m_Nip.m_Settings.m_FidItrReqStepReductionInError;
        float dTolMin = m_Nip.m_Settings.m_FidItrTerminationTolerance *
        m_Nip.m_Settings.m_FidItrTerminationTolerance;
        int itr = 0;
        bool loopAgain;
        do
        {
          loopAgain = false;
          // Keeps the previous pass's fit for damping; null on the first pass because the
          // constructor leaves m_Transforms null.
          itrTransforms = m_Transforms;
          // Find Affine Transform
          if (m_Fids.Count > 3 && m_Fids.Count > m_Nip.m_Settings.m_MinFiducialCount)
          {
            m_Transforms = FindAffineTransforms(m_Fids, m_Nip.m_Settings.m_BaseChannelIndex);
            if (m_Transforms == null)
              return false;
            // Averages the new fit with the previous one in place (tpTransforms is the same array
            // as m_Transforms) to damp jumps between passes; the loop covers four channel rows.
            if (m_Nip.m_Settings.m_FidItrDampenTransformUpdates && itrTransforms != null)
            {
              float[,] tpTransforms = m_Transforms;
              for (i = 0; i < 4; i++)
                for (j = 0; j < 6; j++)
                {
                  sum = tpTransforms[i, j] + (double)itrTransforms[i, j];
                  tpTransforms[i, j] = (float)(sum * 0.5);
                }
            }
            float[] spotMaxErr = new float[m_Fids.Count];
            NipFid[] tmpFids = new NipFid[m_Fids.Count];
            // A fiducial's residual is the largest squared distance among its spots after they are
            // mapped into base coordinates.
            for (i = m_Fids.Count; i-- > 0; )
            {
              NipFid fid = (NipFid)m_Fids[i];
              spotMaxErr[i] = GetMaxSpotResidualSquared(fid);
              tmpFids[i] = fid;
            }

            // Sorts residuals ascending, carrying each fiducial along so the two arrays stay
            // paired.
            Array.Sort(spotMaxErr, tmpFids);
            // The factor sits just under 0.9, so 10 fiducials give 8.999999985, truncated to 8;
            // sqrMin is then the 8th smallest residual and sqrMx the largest.
            int pctg = (int)(m_Fids.Count * 0.8999999985098839);
            if (pctg > 0)
            {
              float sqrMx = spotMaxErr[m_Fids.Count - 1];
              float sqrMin = spotMaxErr[pctg - 1];
              float stp = 0;

              // stp is the fraction of the worst residual lying above the percentile residual,
              // e.g. sqrMx 4 and sqrMin 1 give 0.75; a zero worst residual leaves stp at 0, which
              // stops tightening.
              if (sqrMx > float.Epsilon)
                stp = (float)(((double)sqrMx - sqrMin) / sqrMx);

              if (m_Nip.m_Settings.m_LogTransforms)
                m_Nip.LogString("FidItrDecision," + pctg + "," + stp + "," + sqrMin);

              settings = m_Nip.m_Settings;
              // Tightens only when enough fiducials sit below the percentile, the tolerance is
              // still above the termination floor, and the worst outliers stand clearly above the
              // bulk.
              if (pctg >= settings.m_MinFiducialCount && 
                m_FidInterSpotTolerance > settings.m_FidItrTerminationTolerance && 
                stp > dTolReqMaxStepReduction)
              {
                // The tolerance becomes the root of the percentile residual and another pass runs;
                // once that would fall under the floor, it is clamped to the floor and this is the
                // last pass.
                if (sqrMin > dTolMin)
                {
                  dtol = (float)Math.Sqrt(sqrMin);
                  m_FidInterSpotTolerance = dtol;
                  loopAgain = true;
                }
                else
                {
                  dTol = (float)Math.Sqrt(dTolMin);
                  m_FidInterSpotTolerance = dTol;
                }
              }
            }

            // Fiducials rejected in the previous pass are put back, so each pass re-tests every
            // fiducial against the current transforms and tolerance.
            if (moreFids.Count > 0)
            {
              m_Fids.AddRange(moreFids);
              moreFids.Clear();
            }

            // Moves fiducials whose residual exceeds the tolerance just set into moreFids,
            // excluding them from the next fit.
            if (!FilterPostTransformFiducials(m_Fids, moreFids))
              return false;

            itr++;
          }
          // Continue filtering if tolerance has reduced
        } while (loopAgain);

        // No pass ran because there were too few fiducials; transforms stay unset and the field of
        // view stays unregistered.
        if (itr <= 0)
          return true;

        // Reclassify negative fiducial spots
        ReclassifyNegativeFids(moreFids);

        // Update m_FidInterSpotDistance result
        nip.m_Settings.m_FidInterSpotTolerance = m_FidInterSpotTolerance;

        // Use Affine Transform results if valid
        if (m_Fids.Count > 3 && nip.m_Settings.m_MinFiducialCount != 0)
        {
          // Refits using only the fiducials that survived the last filter, since the last pass's
          // transforms were computed before its filtering.
          m_Transforms = FindAffineTransforms(m_Fids, nip.m_Settings.m_BaseChannelIndex);
          if (m_Transforms == null)
            return false;
        }
        else
          return true;
      }
      else
        m_Transforms = nip.m_AlgorithmOptions.GetPredefinedChannelTransforms();

      // Vectors are stored on the channels before the validity test, so they remain even when the
      // limits below reject the transforms.
      for (ch = 0; ch < m_ChCount; ch++)
      {
        float[] vt = new float[6];
        for (x = 0; x < 6; x++)
          vt[x] = m_Transforms[ch, x];
        m_NipFov.Channels[ch].m_TransformVector = vt;
      }


      #region transform validity test
      // NaN or infinity is an error that discards the transforms; otherwise a scale or shear
      // coefficient more than 0.01 from identity, or a translation over 25, only skips moving the
      // spots.
      float val;
      foundBad = false;
      for (ch = 0; ch < m_ChCount; ch++)
      {
        for (x = 0; x < 6; x++)
        {
          val = m_Transforms[ch, x];
          if (float.IsNaN(val) || float.IsInfinity(val))
          {
            m_Transforms = null;
            m_Error = "Invalid transform value(s) detected.";
            return false;
          }
        }

        if (Math.Abs(m_Transforms[ch, 0] - 1) > 0.01f)
          foundBad = true;
        if (Math.Abs(m_Transforms[ch, 1] - 0) > 0.01f)
          foundBad = true;
        if (Math.Abs(m_Transforms[ch, 2] - 0) > 25)
          foundBad = true;
        if (Math.Abs(m_Transforms[ch, 3] - 0) > 0.01f)
          foundBad = true;
        if (Math.Abs(m_Transforms[ch, 4] - 1) > 0.01f)
          foundBad = true;
        if (Math.Abs(m_Transforms[ch, 5] - 0) > 25)
          foundBad = true;
      }

      // Out-of-limit transforms are logged and reported as success, but no spot is moved and
      // Registered stays false.
      if (foundBad)
      {
        nip = m_Nip;
        if (nip.m_Settings.m_LogTransforms == true)
          nip.LogString("One or more channel transform values are too large to be used.");
        return true;
      }
      #endregion transform validity test

      if (!TransformSpots())
        return false;

      // Set only after every non-base spot has been moved.
      m_NipFov.Registered = true;
      return true;
    }

    /// <summary>
    /// Warps one image by six values copied row-major into a 2x3 matrix, the same t0..t5 order used
    /// for centroids.
    /// </summary>
    public unsafe static SafeIplImage RegisterImage(SafeIplImage image, float[] transform, double fillVal)
    {
      int i;

      SafeIplImage img;
      SafeCvMat map;

      img = SafeIplImage.CreateNew(image, image.depth, 1);
      map = SafeCvMat.CreateNew(2, 3, 5);//32FC1
      float* papf = (float*)map.data;

      i = 6;
      while (i-- > 0)
        *(papf + i) = transform[i];

      NanoCV.WarpAffine(image, img, map, 9, fillVal);
      // The temporary matrix is closed here; the returned image is new and left for the caller to
      // close.
      map.Close();
      return img;
    }

    /// <summary>
    /// Records current centroids as pre-registration centroids; used for the base channel, whose
    /// spots are not moved.
    /// </summary>
    public static void UpdatePreRegCentroids(ArrayList spots)
    {
      int i = spots.Count;
      while (i-- > 0)
      {
        NipSpot spot = (NipSpot)spots[i];
        spot.SetPreRegCentroidX(spot.GetCentroidX());
        spot.SetPreRegCentroidY(spot.GetCentroidY());
      }
    }

    #endregion ( RegisterChannels, RegisterImage )

    #region ( PRIVATE ) TransformSpots

    /// <summary>
    /// For every non-base channel, each spot's pre-registration centroid is recorded, its centroid
    /// is moved by the channel's row, its pixel indices are shifted by the whole-pixel offset, and
    /// the channel's binary image is relabeled with spot IDs at the new positions. Any exception
    /// becomes m_Error and a false return.
    /// </summary>
    private unsafe bool TransformSpots()
    {
      int i, j;
      NipSpot spot;

      ArrayList spots;
      int* picData;

      try
      {
        // Rebuilds the matrix from the channels' stored vectors when it was cleared, so those
        // vectors must already be set.
        if (m_Transforms == null)
          PopulateAffineMatrix();

        int fidID;
        double xByY, xLinear, yLinear, yByY;

        int height = m_NipFov.Height;
        int width = m_NipFov.Width;

        for (int chIdx = 0; chIdx < m_ChCount; chIdx++)
        {
          spots = m_NipFov.Channels[chIdx].Spots;
          if (chIdx == m_Nip.m_Settings.m_BaseChannelIndex)
          {
            UpdatePreRegCentroids(spots);
            continue;
          }

          picData = (int*)m_NipFov.Channels[chIdx].ImageBinary.ImageDataPtr;

          // Old labels are cleared before new ones are written, so no spot stays labeled at its
          // old place.
          ClearSpotLabelsFromImage(chIdx);

          i = spots.Count;
          while (i-- > 0)
          {
            spot = (NipSpot)spots[i];
            float xPos = spot.GetCentroidX();
            float yPos = spot.GetCentroidY();
            spot.SetPreRegCentroidX(xPos);
            spot.SetPreRegCentroidY(yPos);


            xByY = (double)m_Transforms[chIdx, 1] * yPos;
            xLinear = (double)m_Transforms[chIdx, 0] * xPos + xByY;
            float cX = (float)(m_Transforms[chIdx, 2] + xLinear);
            
            yByY = (double)m_Transforms[chIdx, 4] * yPos;
            yLinear = (double)m_Transforms[chIdx, 3] * xPos + yByY;
            float cY = (float)(m_Transforms[chIdx, 5] + yLinear);
            
            spot.SetCentroidX(cX);
            spot.SetCentroidY(cY);
          
            // The shift is truncated toward zero, not rounded: a move of -0.7 gives 0 and 1.9
            // gives 1.
            int dY = (int)((double)cY - yPos);
            int dX = (int)((double)cX - xPos);

            // The same shift expressed as one offset into a row-major image of this width.
            spot.m_PixelIndicesRegOffset = (dY * width) + dX;

            List<int> list = spot.GetPixelIndices();
            j = list.Count;
            // The backward walk keeps RemoveAt from skipping entries. x is the row and y the
            // column: with width 100, index 250 is row 2, column 50, and a shift of dY 1, dX -3
            // makes it 347.
            while (j-- > 0)
            {
              int x, loc = list[j];
              x = loc / width;
              int y = loc - (x * width); 
              x += dY;
              y += dX;

              if ((y >= 0 && y < width) && (x >= 0 && x < height))
                list[j] = (x * width) + y;
              else
                list.RemoveAt(j);
            }

            // A spot whose pixels all shifted out of the image gets class -1 and no label.
            if (list.Count == 0)
            {
              spot.m_ClassID = -1;
              continue;
            }

            // Spots of class -2 keep their shifted pixels but are not written into the label
            // image.
            if (spot.m_ClassID == -2)
              continue;

            fidID = spot.GetID();

            int n = list.Count;
            while (n-- > 0)
              picData[list[n]] = fidID;
          }
        }
      }
      catch (Exception ex)
      {
        m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message);
        return false;
      }

      return true;
    }

    #endregion ( PRIVATE ) TransformSpots

    #region ( PRIVATE ) Optional Methods

    #region ( PRIVATE ) ApplyAlgorithmOptions, FilterPostTransformFiducials, FindAffineTransform, ReclassifyNegativeFids

    /// <summary>
    /// Pulls the field of view, channel count, fiducials and starting tolerance from the processor;
    /// any exception, such as from a null processor, is caught and leaves the object invalid.
    /// </summary>
    private bool ApplyAlgorithmOptions()
    {
      NanoImageProcessor nip;
      try
      {
        NipFOV value = m_Nip.m_NipFov;
        m_NipFov = value;
        m_ChCount = value.Channels.Count;
        m_Fids = m_NipFov.Fiducials;

        nip = m_Nip;

        m_FidInterSpotTolerance = nip.m_Settings.m_FidInterSpotTolerance;

        if (nip.m_Settings.m_InvalidateFailedFidSpots)
          m_NegativeFidClass = -5;
      }
      catch (Exception ex)
      {
        m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Moves every fiducial whose squared residual exceeds the squared tolerance from posFids to
    /// negFids; always returns true.
    /// </summary>
    private bool FilterPostTransformFiducials(ArrayList posFids, ArrayList negFids)
    {
      NipFid fid;

      float maxTestDsSq;
      float xDistSq;
      int i;
      bool addToNegFids;
      float tol = m_FidInterSpotTolerance;
      maxTestDsSq = tol * tol;
      i = posFids.Count;
      while (i-- > 0)
      {
        fid = (NipFid)posFids[i];
        addToNegFids = false;
        xDistSq = GetMaxSpotResidualSquared(fid);
        if (xDistSq > maxTestDsSq)
        {
          addToNegFids = true;
        }

        if (m_Nip.m_Settings.m_LogTransforms)
        {
          string logstr = "FidErrSqr," + fid.GetHashCode() + "," + xDistSq + "," + maxTestDsSq;
          m_Nip.LogString(logstr);
        }

        if (addToNegFids)
        {
          negFids.Add(fid);
          // Removal swaps in the last entry, which the backward walk has already visited, so none
          // is skipped; the order of posFids changes.
          posFids[i] = posFids[posFids.Count - 1];
          posFids.RemoveAt(posFids.Count - 1);
        }
      }
      return true;
    }

    /// <summary>
    /// For each non-base channel, fits six coefficients mapping that channel's fiducial centroids
    /// onto the base channel's. Each fiducial adds rows [x, y, 1, 0, 0, 0] with target base x and
    /// [0, 0, 0, x, y, 1] with target base y, so N fiducials give 2N equations for six unknowns.
    /// Returns null with m_Error set on a bad base index, fewer than three fiducials, or a solver
    /// failure.
    /// </summary>
    private float[,] FindAffineTransforms(ArrayList fiducials, int baseCh)
    {
      int t, ch, j;
      float[,] transforms = null;
      float[,] iMatrix;

      int lenF = m_Fids.Count;
      int channelCnt = m_ChCount;

      if (baseCh >= 0 && baseCh < channelCnt)
      {
        if (lenF < 3)
        {
          m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
      "Too few Input Points");
          return null;
        }
        transforms = new float[channelCnt, 6];
        iMatrix = new float[lenF * 2, 6];
        NipSpot[] spots;

        float[] yVector = new float[lenF * 2];
        NanoMVLR linReg = new NanoMVLR(6);

        for (ch = 0; ch < channelCnt; ch++)
        {
          if (ch == baseCh)
          {
            transforms[ch, 0] = 1.0f;
            transforms[ch, 1] = 0;
            transforms[ch, 2] = 0;
            transforms[ch, 3] = 0;
            transforms[ch, 4] = 1.0f;
            transforms[ch, 5] = 0;
          }
          else
          {
            for (int fcnt = 0, off = 0; fcnt < lenF; fcnt++)
            {
              // Each fiducial's spot array is indexed by channel.
              spots = ((NipFid)fiducials[fcnt]).m_Spots;

              float chX = spots[ch].GetCentroidX();
              float chY = spots[ch].GetCentroidY();

              iMatrix[off, 0] = chX;
              iMatrix[off, 1] = chY;
              iMatrix[off, 2] = 1.0f;
              iMatrix[off, 3] = iMatrix[off, 4] = iMatrix[off, 5] = 0.0f;
              yVector[off] = spots[baseCh].GetCentroidX();
              iMatrix[1 + off, 0] = iMatrix[1 + off, 1] = 0.0f;
              iMatrix[1 + off, 2] = 0.0f;
              iMatrix[1 + off, 3] = chX;
              iMatrix[1 + off, 4] = chY;
              iMatrix[1 + off, 5] = 1.0f;
              yVector[1 + off] = spots[baseCh].GetCentroidY();
              off += 2;
            }

            if (!linReg.Solve(iMatrix, yVector))
            {
              m_Error = linReg.Error;
              return null;
            }

            for (j = 0; j < 6; j++)
              transforms[ch, j] = (float)linReg.ArrOut[j];
          }
        }

        if (!linReg.Equals(null))
          linReg.Dispose();

        if (m_Nip.m_Settings.m_LogTransforms == true)
        {
          float val;
          string logstr;

          for (int i = 0; i < channelCnt; i++)
          {
            // One log line per channel: the channel code followed by its six coefficients.
            logstr = "Transform," + (IO.Constants.ChannelCode)i;
            for (t = 0; t < 6; t++)
            {
              val = transforms[i, t];
              logstr += ("," + val);
            }
            m_Nip.LogString(logstr);
          }
        }
        return transforms;
      }

      m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
      "Invalid Base Channel");
      return null;
    }

    /// <summary>
    /// Maps a fiducial's four spots into base coordinates to measure their largest squared spread,
    /// then restores the original centroids, so spot data is unchanged on return; m_Transforms must
    /// be set.
    /// </summary>
    private float GetMaxSpotResidualSquared(NipFid fid)
    {
      int j;
      float maxDSq;

      NipSpot[] spots = fid.m_Spots;

      j = 4;
      while (j-- > 0)
        TransformCentroid(spots[j]);

      maxDSq = NanoImageProcessor.GetMaxSpotDistanceSquared(spots);

      j = 4;
      while (j-- > 0)
      {
        NipSpot fidSpot = spots[j];
        fidSpot.SetCentroidX(fidSpot.GetPreRegCentroidX());
        fidSpot.SetCentroidY(fidSpot.GetPreRegCentroidY());
      }

      return maxDSq;
    }

    /// <summary>
    /// Sets every spot of each rejected fiducial to m_NegativeFidClass; always returns true.
    /// </summary>
    private bool ReclassifyNegativeFids(ArrayList negFids)
    {
      NipSpot[] spots;

      NipFid fid;
      int fcnt;
      int i;

      fcnt = negFids.Count;
      while (fcnt-- > 0)
      {
        fid = (NipFid)negFids[fcnt];
        spots = fid.m_Spots;
        i = 4;
        while (i-- > 0)
          spots[i].m_ClassID = m_NegativeFidClass;
      }

      return true;
    }

    #endregion ( PRIVATE ) ApplyAlgorithmOptions, FilterPostTransformFiducials, FindAffineTransform, ReclassifyNegativeFids, GetMaxSpotResidualSquared

    #region ( PRIVATE ) PopulateAffineMatrix, TransfromCentroid

    /// <summary>
    /// Rebuilds m_Transforms from each channel's stored six-value vector, the reverse of the copy
    /// in RegisterChannels.
    /// </summary>
    private void PopulateAffineMatrix()
    {
      int j, i;
      float[] transform;

      int numCh = m_ChCount;
      m_Transforms = new float[numCh, 6];
      for (i = 0; i < m_ChCount; i++)
      {
        transform = m_NipFov.Channels[i].m_TransformVector;
        for (j = 0; j < 6; j++)
          m_Transforms[i, j] = transform[j];
      }
    }

    /// <summary>
    /// Applies the spot's own channel row to its centroid after saving the old one as
    /// pre-registration, which is what lets GetMaxSpotResidualSquared restore it; the base
    /// channel's identity row leaves the centroid unchanged.
    /// </summary>
    private bool TransformCentroid(NipSpot spot)
    {
      int cnl = spot.m_ChannelIndex;
      float yPos;
      float xPos = spot.GetCentroidX();

      spot.SetPreRegCentroidX(xPos);
      yPos = spot.GetCentroidY();
      spot.SetPreRegCentroidY(yPos);

      double xByY;
      double xLinear;
      float xf;
      double yLinear;
      double yByY;
      float yf;

      xByY = (double)m_Transforms[cnl, 1] * yPos;
      xLinear = (double)m_Transforms[cnl, 0] * xPos + xByY;
      xf = (float)(m_Transforms[cnl, 2] + xLinear);

      yByY = (double)m_Transforms[cnl, 4] * yPos;
      yLinear = (double)m_Transforms[cnl, 3] * xPos + yByY;
      yf = (float)(m_Transforms[cnl, 5] + yLinear);

      spot.SetCentroidX(xf);
      spot.SetCentroidY(yf);

      return true;
    }

    #endregion ( PRIVATE ) PopulateAffineMatrix, TransfromCentroid

    #endregion ( PRIVATE ) Optional Methods

  }

  #endregion NanoChannelRegisterer

}
