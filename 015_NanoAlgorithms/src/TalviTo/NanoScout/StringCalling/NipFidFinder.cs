/*
 * Finds fiducials: groups of one spot per channel that sit close together in a field of view. Each
 * group is then filtered by spacing, intensity ratios and spot width. FindFiducials starts from
 * each base-channel spot, gathers the brightest qualifying nearby spot in every channel into a
 * NipFid, and keeps groups that pass ClassifyFiducial, marking their spots as fiducial; in cleanup
 * mode some rejected groups are squelched into new negative-ID groups instead. FindNewYellowSpots
 * later reselects the yellow-channel member of found fiducials. Optional predefined channel
 * transforms map coordinates, and the transform helpers share one two-element scratch array for
 * their results.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TalviTo.NanoScout.StringCalling
{
	public class NipFidFinder : IDisposable
	{
		private const int FidChannelCount = 4;
		private const int YellowChannelIndex = 2;
		private const int UnclassifiedClassID = 0;
		private const int FiducialClassID = -2;
		private const int SquelchedClassID = 20;

		public float[] m_IntensityMinBS;
		
		public float[] m_IntensityMaxBS;
		
		public float[] m_IntensityExpBS;
		
		public float m_AcceptanceRadius;
		
		public float m_ContaminentPctIbsThreshold;
		
		public float m_NIRUnityStdThreshold;
		
		public int m_FidSpotAreaMin;
		
		public int m_SearchRadiusNS;
		
		public int m_SearchRadiusEW;
		
		public bool m_FilterByFurthestSpacing;
		
		public bool m_FilterSpotsBySigma;
		private NanoImageProcessor m_Nip;

		private NipSpotBrowser m_SpotBrowser;

		private ArrayList m_LocalFidCompQueue;

		private string m_Error;

		private float[] m_ZeroHourCentroidsTemp;

		private int m_BaseChnInd;

		private int m_ChnCnt;

		private Stopwatch m_Stopwatch;

		private bool m_Collect_ExtraSpotsFound;

		private bool m_Collect_SpotsTooBright;

		private float m_Collect_ContaminentObs;

		private bool m_UseChnTforms;
	    public NipFidFinder(NanoImageProcessor nip)
	    {
	      m_Nip                       = nip;
	      m_SpotBrowser               = new NipSpotBrowser(nip.m_NipFov);
	      m_LocalFidCompQueue         = new ArrayList();

	      // The channel count comes from the FOV, but the defaults below write indices 0 to 3
	      // directly, so at least four channels are needed.
	      float[] m_mins  = m_IntensityMinBS = new float[m_ChnCnt = nip.m_NipFov.Channels.Count];
	      float[] m_maxes = m_IntensityMaxBS = new float[m_ChnCnt];
	      float[] m_exps  = m_IntensityExpBS = new float[m_ChnCnt];
	      m_mins[0] = m_mins[1] = m_mins[2] = m_mins[3] = 50f;
	      m_maxes[0] = m_maxes[1] = m_maxes[2] = m_maxes[3] = 4000f;
	      m_exps[0] = m_exps[1] = m_exps[2] = m_exps[3] = 50f;

	      m_AcceptanceRadius             = 5f;
	      m_ContaminentPctIbsThreshold   = 0.1f;
	      m_NIRUnityStdThreshold         = 0.2f;

	      NipSettings settings = nip.m_Settings;
	      m_BaseChnInd = settings.m_BaseChannelIndex;
	      m_FidSpotAreaMin = 3;
	      m_SearchRadiusNS = 2;
	      m_SearchRadiusEW = 2;
	      m_FilterByFurthestSpacing = true;
	      m_FilterSpotsBySigma      = false;
	      m_ZeroHourCentroidsTemp   = new float[2];
	      if (settings.m_LogTimeEvents)
	        m_Stopwatch             = new Stopwatch();

	      m_UseChnTforms = false;
	    }

	    public void Dispose()
	    {
	      Dispose(true);
	      GC.SuppressFinalize(this);
	    }

	    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	    {
		if (disposing)
		    ReleaseManaged();
	    }
	    private void ReleaseManaged()
	    {
	      m_Nip = null;
	      IDisposable dispable;
	      
	      dispable = m_SpotBrowser;
	      if (dispable != null)
		dispable.Dispose();
	      
	      dispable = m_LocalFidCompQueue as IDisposable;
	      if (dispable != null)
		dispable.Dispose();
	    }

	    public string GetError()
	    {
	      return m_Error;
	    }

	    public int TimeElapsed
	    {
	      get
	      {
		return m_Stopwatch == null ? 0 : (int) m_Stopwatch.ElapsedMilliseconds;
	      }
	    }

	    /// <summary>
	    /// Cleanup mode turns predefined channel transforms off; otherwise the registration option
	    /// decides.
	    /// </summary>
	    public ArrayList FindFiducials([MarshalAs(UnmanagedType.U1)] bool bCleanup)
	    {
	      if (!bCleanup)
		m_UseChnTforms = m_Nip.m_AlgorithmOptions.Registration.StartWithPreDefTransforms;
	      else
		m_UseChnTforms = false;

	      ArrayList result              = new ArrayList();
	      ArrayList baseSpots           = m_Nip.m_NipFov.Channels[m_BaseChnInd].Spots;
	      NipFid fid                    = new NipFid(m_ChnCnt);
	      Stopwatch stopwatch           = m_Stopwatch;
	      if (stopwatch != null)
		stopwatch.Start();

	      ArrayList groups              = m_Nip.m_NipFov.Groups;
	      int i;
	      
	      for (i = 0; i < baseSpots.Count; ++i)
	      {
		NipSpot baseSpot            = (NipSpot) baseSpots[i];
		// A result equal to FidChannelCount requires candidates in channels 0 through 3.
		if (CollectFiducialComponents(fid, baseSpot) == FidChannelCount)
		{
		  // A group is accepted only if no rival spot reached the contamination ratio, no spot was
		  // over its maximum, and every enabled classification filter passed.
		  if (!m_Collect_ExtraSpotsFound && !m_Collect_SpotsTooBright
		       && ClassifyFiducial(fid) > 0)
		  {
		    FinalizeFiducial(fid);
		    result.Add(fid);
		    // The accepted NipFid is now held in result, so a fresh one replaces it; rejected
		    // groups reuse the same object for the next base spot.
		    fid = new NipFid(m_ChnCnt);
		  }
		  else if (bCleanup && m_Collect_ContaminentObs < 0.3f)
		  {
		    // The ID is taken before the add, so each squelched group gets a new negative reporter
		    // ID, e.g. -6 when five groups exist.
		    int rid = -1 - groups.Count;
		    int j;
		    ArrayList grp;
		    
		    grp = new ArrayList();
		    j = FidChannelCount;
		    while (--j >= 0)
		    {
		      NipSpot spot = fid.m_Spots[j];
		      spot.m_ClassID = SquelchedClassID;
		      spot.SetReporterID(rid);
		      grp.Add(spot);
		    }
		    groups.Add(grp);
		  }
		}
	      }

	      stopwatch = m_Stopwatch;
	      if (stopwatch != null)
		stopwatch.Stop();
	      
	      return result;
	    }

	    [return: MarshalAs(UnmanagedType.U1)]
	    public bool FindNewYellowSpots(ArrayList fidList)
	    {
	      m_UseChnTforms = false;

	      ArrayList groups  = m_Nip.m_NipFov.Groups;
	      ArrayList spots   = new ArrayList();

	      int i;
	      for (i = 0; i < fidList.Count; ++i)
	      {
		NipFid fid = (NipFid) fidList[i];
		if (!CollectYellowSpots(fid, spots))
		  return false;

		// Starting at float.MinValue lets any collected spot win, so maxInd stays -1 only when no
		// yellow spot was found near the fiducial.
		float max = float.MinValue;
		int maxInd = -1;
		int j;
		float intensBS;
		
		for (j = 0; j < spots.Count; ++j)
		{
		  intensBS = (float) ((NipSpot) spots[j]).GetIntensityBS();
		  if (intensBS > max)
		  {
		    max = intensBS;
		    maxInd = j;
		  }
		}

		if (maxInd >= 0)
		{
		  NipSpot spot = fid.m_Spots[YellowChannelIndex];
		  NipSpot newSpot = (NipSpot) spots[maxInd];
		  // The replacement keeps the old yellow spot's intensity values and is marked fiducial.
		  newSpot.SetIntensity(spot.GetIntensity());
		  newSpot.SetIntensityBS(spot.GetIntensityBS());
		  newSpot.m_ClassID = FiducialClassID;
		  fid.m_Spots[YellowChannelIndex] = newSpot;
		}
		else
		{
		  ArrayList grp;
		  // With no yellow candidate, the other three spots are squelched into a new group and the
		  // yellow slot is skipped.
		  int rid = -1 - groups.Count;
		  
		  grp = new ArrayList();
		  j = FidChannelCount;
		  while (--j >= 0)
		  {
		    if (j == YellowChannelIndex)
		      continue;
		    NipSpot spot = fid.m_Spots[j];
		    spot.m_ClassID = SquelchedClassID;
		    spot.SetReporterID(rid);
		    grp.Add(spot);
		  }
		  groups.Add(grp);
		}
	      }

	      return true;
	    }

	    public static void CalcCentroid(NipFid fid, TalviTo.IO.NanoCoordinate centroid, [MarshalAs(UnmanagedType.U1)] bool preReg)
	    {
	      // Takes the plain mean of all member centroids, and preReg picks the pre-registration
	      // coordinates. Example: X values 10, 12, 14 and 16 give 13.
	      NipSpot[] spots = fid.m_Spots;
	      int i = spots.Length;
	      float avgX = 0;
	      float avgY = 0;
	      int j;
	      
	      for (j = i; --j >= 0;)
	      {
		NipSpot spot = spots[j];
		if (preReg)
		{
		  avgX += spot.GetPreRegCentroidX();
		  avgY += spot.GetPreRegCentroidY();
		}
		else
		{
		  avgX += spot.GetCentroidX();
		  avgY += spot.GetCentroidY();
		}
	      }
	      float n = i;
	      ((TalviTo.IO.NanoXY) centroid).X = (double) avgX / n;
	      ((TalviTo.IO.NanoXY) centroid).Y = (double) avgY / n;
	    }

	    [return: MarshalAs(UnmanagedType.U1)]
	    private bool AssertFiducialIntensityRatios(NipFid fid)
	    {
	      NipSpot[] spots = fid.m_Spots;
	      NipSettings settings = m_Nip.m_Settings;
	      float[] exps = m_IntensityExpBS;
	      float exp;
	      float ibsMeanDevThres = settings.m_FidNIRPctAvgDevThres;
	      float ibsStdThres     = settings.m_FidNIRPctStdDevThres;
	      TalviTo.Utilities.IncStat stat = new TalviTo.Utilities.IncStat();
	      int i = 0;
	      int ind = 0;
	      
	      // Visits every pair i < j once. With four channels that is six pairs, stored at indexes
	      // 0 to 5 in the order (0,1), (0,2), (0,3), (1,2), (1,3), (2,3).
	      int first = m_ChnCnt;
	      while (i < first)
	      {
		int j = i + 1;
		while (j < m_ChnCnt)
		{
		  exp               = exps[i] / exps[j];
		  double intensityBS        = (float) spots[i].GetIntensityBS();
		  float ratio       = (float) (intensityBS / (float) spots[j].GetIntensityBS());
		  // The metric is the observed intensity ratio divided by the expected one. With the
		  // default equal expectations of 50 it equals the observed ratio.
		  float metric      = ratio / exp;
		  stat.Include(metric);
		  fid.m_IntensityRatios[ind]            = ratio;
		  fid.m_IntensityRatiosNormalized[ind]  = metric;
		  ++ind;
		  ++j;
		}
		++i;
		first = m_ChnCnt;
	      }
	      fid.m_NormIbsRatio_Avg = (float) stat.ToAvg();
	      float normIbsRatio_Std = (float) stat.ToStd();
	      fid.m_NormIbsRatio_Std = normIbsRatio_Std;
	      float normIbsRatio_Avg = fid.m_NormIbsRatio_Avg;
	      // Passes when the mean metric lies within the mean threshold of 1 and its coefficient of
	      // variation is below the std threshold. Equal intensities in all channels give mean 1
	      // and std 0.
	      if (Math.Abs(normIbsRatio_Avg - 1.0) < (double) ibsMeanDevThres
	          && normIbsRatio_Std / normIbsRatio_Avg < (double) ibsStdThres)
	      {
		if (m_Nip.m_Settings.m_LogTransforms)
		{
		  string output = string.Format("FidRatio,{0},{1}", normIbsRatio_Avg, normIbsRatio_Std);
		  int chIdx = 0;
		  while (chIdx < m_ChnCnt)
		  {
		    output += string.Format(",{0}", fid.m_Spots[chIdx].SigmaX);
		    ++chIdx;
		  }
		  m_Nip.LogString(output);
		}
		return true;
	      }
	      return false;
	    }

	    private int ClassifyFiducial(NipFid fid)
	    {
	      // Filters run in order and the first failure returns -1, so only a group passing every
	      // enabled filter returns 1.
	      if (m_FilterByFurthestSpacing)
	      {
		if (m_UseChnTforms)
		  fid.m_MaxInterSpotDistSq = GetZeroHourMaxSpotDistanceSquared(fid.m_Spots);
		else
		  fid.m_MaxInterSpotDistSq = NanoImageProcessor.GetMaxSpotDistanceSquared(fid.m_Spots);
		// With the default radius of 5, the limit on the squared distance is 25.
		if (fid.m_MaxInterSpotDistSq > m_AcceptanceRadius * (double) m_AcceptanceRadius)
		  return -1;
	      }

	      if (m_Nip.m_Settings.m_FilterFiducialIntensityRatios && !AssertFiducialIntensityRatios(fid))
		return -1;

	      if (m_FilterSpotsBySigma)
	      {
		int i = FidChannelCount;
		while (--i >= 0)
		{
		  // Only SigmaX is tested, against 1.9.
		  if (fid.m_Spots[i].SigmaX > 1.9)
		    return -1;
		}
	      }
	      return 1;
	    }

	    private int CollectFiducialComponents(NipFid fid, NipSpot baseSpot)
	    {
	      float baseIntensBS = (float) baseSpot.GetIntensityBS();
	      // These flags are reset on each call and read by FindFiducials. A dim or small base spot
	      // returns 0 before any channel is searched.
	      m_Collect_ExtraSpotsFound = false;
	      m_Collect_SpotsTooBright  = false;
	      m_Collect_ContaminentObs  = 0f;
	      
	      if (baseIntensBS <= m_IntensityMinBS[m_BaseChnInd]
	          || (int) baseSpot.GetArea() <= m_FidSpotAreaMin)
		return 0;

	      if (baseIntensBS >= m_IntensityMaxBS[m_BaseChnInd])
		m_Collect_SpotsTooBright = true;

	      ArrayList localQueue = m_LocalFidCompQueue;
	      float dist2 = (float) (m_AcceptanceRadius * (double) m_AcceptanceRadius);
	      int chanId;
	      
	      for (chanId = 0; chanId < m_ChnCnt; ++chanId)
	      {
		int candidates = 0;
		localQueue.Clear();
		if (m_UseChnTforms)
		{
		  // With transforms, the search window is centred on the base spot shifted by the reversed
		  // offset into the target channel.
		  GetZeroHourReverseTformXY(baseSpot, chanId);
		  float[] zh = m_ZeroHourCentroidsTemp;
		  m_SpotBrowser.SetROI(zh[0], zh[1],
				       m_SearchRadiusNS, m_SearchRadiusEW);
		}
		else
		  m_SpotBrowser.SetROI(baseSpot, m_SearchRadiusNS, m_SearchRadiusEW);

		m_SpotBrowser.AppendLocalSpots(localQueue, chanId);
        for (int i = 0; i < localQueue.Count; ++i)
        {
          NipSpot spot = (NipSpot)localQueue[i];
          float intensBS = (float)spot.GetIntensityBS();

          // A candidate must be unclassified, in this channel, brighter than the channel minimum,
          // strictly inside the acceptance radius and larger than the minimum area. This skips
          // spots already marked fiducial or squelched.
          if (spot.m_ClassID != UnclassifiedClassID || spot.m_ChannelIndex != chanId
              || intensBS <= (double)m_IntensityMinBS[chanId] || (double)GetDistanceSquared(baseSpot, spot) >= (double)dist2
              || (int)spot.GetArea() <= m_FidSpotAreaMin)
            continue;

          if (intensBS > (double)m_IntensityMaxBS[chanId])
            m_Collect_SpotsTooBright = true;
          ++candidates;
          // For each further candidate, the dimmer-to-brighter intensity ratio is computed and the
          // brighter spot takes the slot, so the slot ends with the brightest candidate. A ratio
          // of at least 0.1 flags extra spots, and the largest such ratio is kept.
          if (candidates > 1)
          {
            float intensBS2 = (float)fid.m_Spots[chanId].GetIntensityBS();
            float pct;
            bool nextExtraSpot = true;

            if (intensBS > (double)intensBS2)
            {
              pct = intensBS2 / intensBS;
            }
            else
            {
              nextExtraSpot = false;
              pct = intensBS / intensBS2;
            }

            if (pct >= (double)m_ContaminentPctIbsThreshold)
            {
              m_Collect_ExtraSpotsFound = true;
              if (pct > (double)m_Collect_ContaminentObs)
              {
                m_Collect_ContaminentObs = pct;
              }
            }

            if (!nextExtraSpot)
              continue;
          }
          fid.m_Spots[chanId] = spot;
        }

		// No candidate in this channel returns chanId - 1, e.g. -1 when channel 0 fails; full
		// success returns the channel count.
		if (candidates < 1)
		  return chanId - 1;
	      }

	      return chanId;
	    }

	    [return: MarshalAs(UnmanagedType.U1)]
	    private bool CollectYellowSpots(NipFid fid, ArrayList yellowSpots)
	    {
	      // Searches around the fiducial's current yellow spot with no class, intensity or
	      // distance filter.
	      m_SpotBrowser.SetROI(fid.m_Spots[YellowChannelIndex],
	                           m_SearchRadiusNS, m_SearchRadiusEW);
	      yellowSpots.Clear();
	      m_SpotBrowser.AppendLocalSpots(yellowSpots, YellowChannelIndex);
	      return true;
	    }

	    private void FinalizeFiducial(NipFid fid)
	    {
	      // The fiducial class ID keeps these spots out of later collection, which accepts only
	      // unclassified spots.
	      NipSpot[] spots = fid.m_Spots;
	      int i = m_ChnCnt;
	      while (--i >= 0)
		spots[i].m_ClassID = FiducialClassID;
	    }

	    private float GetDistanceSquared(NipSpot baseSpot, NipSpot spot2)
	    {
	      if (m_UseChnTforms)
	      {
		// The candidate is mapped through its own channel's transform, while the base spot keeps
		// its raw centroid.
		GetZeroHourTformXY(spot2);
		float[] zh = m_ZeroHourCentroidsTemp;
		return baseSpot.GetDistanceSquared(zh[0], zh[1]);
	      }
	      else
		return baseSpot.GetDistanceSquared(spot2);
	    }

	    private void GetZeroHourTformXY(float x, float y, int ch)
	    {
	      // Applies an affine map with six coefficients per channel row: x' = t2 + t0*x + t1*y and
	      // y' = t5 + t3*x + t4*y. The result goes to the shared scratch array, so callers must
	      // read it before the next transform call.
	      float[,] tforms = m_Nip.m_AlgorithmOptions.GetPredefinedChannelTransforms();
	      float[] zh = m_ZeroHourCentroidsTemp;
	      zh[0] = (float) (tforms[ch, 2] + tforms[ch, 0] * (double) x + tforms[ch, 1] * (double) y);
	      zh[1] = (float) (tforms[ch, 5] + tforms[ch, 3] * (double) x + tforms[ch, 4] * (double) y);
	    }

	    private void GetZeroHourTformXY(NipSpot spot)
	    {
	      int ch  = spot.m_ChannelIndex;
	      float cx = spot.GetCentroidX();
	      float cy = spot.GetCentroidY();
	      GetZeroHourTformXY(cx, cy, ch);
	    }

	    private void GetZeroHourReverseTformXY(NipSpot baseSpot, int dstChn)
	    {
	      float cx = baseSpot.GetCentroidX();
	      float cy = baseSpot.GetCentroidY();
	      GetZeroHourTformXY(cx, cy, dstChn);

	      float[] zh = m_ZeroHourCentroidsTemp;
	      float x, y;
	      x = zh[0];
	      y = zh[1];
	      // Reflects the forward displacement about the original point. If cx is 100 and the
	      // forward map gives 103, the result is 97.
	      zh[0] = (float) (cx - (x - cx));
	      zh[1] = (float) (cy - (y - cy));
	    }

	    private float GetZeroHourMaxSpotDistanceSquared(NipSpot[] spots)
	    {
	      float maxDistSq = 0;
	      int counts = spots.Length;
	      int i, j;
	      
	      for (i = 0; i < counts; ++i)
	      {
		GetZeroHourTformXY(spots[i]);
		float[] zh = m_ZeroHourCentroidsTemp;
		// x0 and y0 are copied out because the inner call overwrites the scratch array.
		float x0   = zh[0];
		float y0   = zh[1];
		
		// j starts at i, so self-pairs add distance 0 and never raise the maximum.
		for (j = i; j < counts; ++j)
		{
		  GetZeroHourTformXY(spots[j]);
		  zh           = m_ZeroHourCentroidsTemp;
		  float deltaX = (float) (x0 - zh[0]);
		  float deltaY = (float) (y0 - zh[1]);
		  float dist2  = (float) (deltaX * deltaX + deltaY * deltaY);
		  if (dist2 > maxDistSq)
		    maxDistSq = dist2;
		}
	      }
	      return maxDistSq;
	    }
	}
}
