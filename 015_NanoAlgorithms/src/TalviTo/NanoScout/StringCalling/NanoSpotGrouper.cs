/*
 * Builds spot clusters (groups) across every channel of one field of view by growing each cluster
 * outward from an unassigned seed spot. GroupSpots walks all channels and hands each spot whose
 * reporter ID and class ID are both zero to StartNewCluster, which repeatedly takes the queued
 * spot closest to the cluster's running centroid, looks up its neighbors through the spot browser,
 * applies the optional split, bleed-through and validation checks, and queues nearby unassigned
 * neighbors. Clusters too small to complete may be bridged onto an existing group through a single
 * dim spot; otherwise they are refined, sorted and appended to the field of view's group list. The
 * constructor must read the settings through ApplyAlgorithmOptions before grouping, and Dispose
 * releases the unmanaged per-channel pointer table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.Utilities;


namespace TalviTo.NanoScout.StringCalling
{
    /// <summary>
    /// This class sorts spots into localized clusters around a starting point
    /// </summary>
    class NanoSpotGrouper : IDisposable
    {
        private NanoImageProcessor m_Nip = null;
        private NipFOV m_NipFov = null;
        /// <summary>
        /// Unmanaged array of per-channel image pointers, allocated with AllocHGlobal in
        /// ApplyAlgorithmOptions and indexed by channel ID; the garbage collector does not reclaim
        /// it, so it must be released through Dispose.
        /// </summary>
        unsafe private int** m_ImageBinaryDataPts;
        private int m_Rows = 0;
        private int m_Cols = 0;
        private int m_ChCount = 0;

        private NanoSpotBalancer              m_Balancer = null;
        private NanoSpotSorter                m_SpotSorter = null;
        private NipSpotBrowser                m_SpotBrowser = null;

        /// <summary>
        /// Working queues for one cluster: the valid queue holds candidates still to be absorbed,
        /// and the invalid queue collects rejected spots that may later bridge the cluster to an
        /// existing group; both are cleared at the start of each StartNewCluster call.
        /// </summary>
        private ArrayList                     m_LocalDiscoveryQueue;
        private ArrayList                     m_LocalInvalidQueue;
        private List<NipSpot>                 m_LocalValidQueue;
        /// <summary>
        /// Spots with class ID -7 met while a cluster grows, considered by the five-member speckle
        /// rule near the end of StartNewCluster.
        /// </summary>
        private List<NipSpot>                 m_BrightSpeckles = null;

        /// <summary>
        /// Pool of reusable neighbor lists handed out by GetNbsListRef, with m_NbsListLen as the
        /// count already in use.
        /// </summary>
        private List<ArrayList>               m_NbsListSet = null;
        private IncStat                       m_NbsCountStat = null;
        private string                        m_Error = "";

        private float[]                       m_ChannelSpecificSigmas = null;
        private float[]                       m_SpotIntensityMin = null;
        /// <summary>
        /// Bleed-through ratio thresholds indexed as [neighbor channel, examined spot channel]; a
        /// value of zero or less disables the check for that channel pair.
        /// </summary>
        private float[,]                      m_BleedThroughMap = null;
        private float                         m_BldThrToleranceRadius;

        /// <summary>
        /// Extra join slack added to the maximum join distances until the cluster reaches the
        /// expected spot count; StartNewCluster then subtracts it.
        /// </summary>
        private float                         m_SpotToClusterBufHorizontal;
        private float                         m_SpotToClusterBufVertical;

        private float                         m_SpotToClusterMaxVertical;
        private float                         m_SpotToClusterMaxHorizontal;

        private bool                          m_AppendSrcIntyToBldThruLogs;
        private bool                          m_QueueLocalInvalidSpots;
        private int                           m_NbsListLen = 0;
        private int                           m_SearchDistHorizontal = 3;
        private int                           m_SearchDistVertical = 7;
        private int                           m_SpotCountMax = 24;

        /// <summary>
        /// Static switches that, when set, tag spots with extra class IDs (2, 3 or 4) marking
        /// split, speckle or clumped clusters.
        /// </summary>
        public static bool                    FLAG_SPLIT_SPOTS = false;
        public static bool                    FLAG_BRIGHT_SPECKLES = false;
        public static bool                    FLAG_CLUSTERED_GROUPS = false;

        public NanoSpotGrouper(NanoImageProcessor nip)
        {
            // ApplyAlgorithmOptions, called below, overwrites several of these defaults from the
            // processor's settings; if it returns early, the values assigned here stay in force.
            m_Nip = nip;
            unsafe { m_ImageBinaryDataPts = null; }

            m_AppendSrcIntyToBldThruLogs = true;

            m_BldThrToleranceRadius = 1f;

            m_SearchDistHorizontal = 3;
            m_SearchDistVertical = 7;
            m_SpotCountMax = 24;

            m_SpotToClusterBufHorizontal = 0.5f;
            m_SpotToClusterBufVertical = 0.75f;

            m_SpotToClusterMaxVertical = 2.9f;
            m_SpotToClusterMaxHorizontal = 1.2f;

            m_BleedThroughMap = null;
            m_ChannelSpecificSigmas = null;
            m_SpotIntensityMin = null;

            m_Balancer              = new NanoSpotBalancer(nip);                      

            m_SpotBrowser           = new NipSpotBrowser(nip.m_NipFov);
            // The sorter is built from the reporter orientation, so each sort with it orders spots
            // along the reporter's axis.
            m_SpotSorter            = new NanoSpotSorter(m_Nip.m_Settings.m_ReporterOrientationBasic);
            
            m_BrightSpeckles        = new List<NipSpot>();

            m_LocalValidQueue       = new List<NipSpot>(32);
            m_LocalInvalidQueue     = new ArrayList();
            m_LocalDiscoveryQueue   = new ArrayList();

            m_NbsCountStat          = new IncStat();
            m_NbsListSet            = new List<ArrayList>(32);

            ApplyAlgorithmOptions();
            m_Error = "";

        }//hang on to instance variables

        /// <summary>
        /// Releases the owned helpers and the unmanaged pointer table; the table itself is freed,
        /// but the channel image buffers it points to are not.
        /// </summary>
        unsafe private void dx()
        {
            m_Nip = null;
            m_NipFov = null;

            if(m_SpotSorter          is IDisposable){ ((IDisposable)m_SpotSorter).Dispose(); }
            if(m_LocalDiscoveryQueue is IDisposable){ ((IDisposable)m_LocalDiscoveryQueue).Dispose(); }
            if(m_LocalInvalidQueue   is IDisposable){ ((IDisposable)m_LocalInvalidQueue).Dispose(); }
            if(m_LocalValidQueue     is IDisposable){ ((IDisposable)m_LocalValidQueue).Dispose(); }
            if(m_NbsCountStat        is IDisposable){ ((IDisposable)m_NbsCountStat).Dispose(); }
            if(m_SpotBrowser         != null){ m_SpotBrowser.Dispose(); }
            if(m_Balancer            != null){ m_Balancer.Dispose(); }

            Marshal.FreeHGlobal((IntPtr)m_ImageBinaryDataPts);
            m_ImageBinaryDataPts = null;

        }//clean up resources

        public string GetError()
        {
            return m_Error;
        }

        public void SetError(string value)
        {
            m_Error = value;
        }

        /// <summary>
        /// Fills 'locals' with spots from every channel inside a box of radiusNS by radiusEW pixels
        /// around baseSpot, as reported by the spot browser. In research mode it also adds the
        /// neighbor count to the running statistics logged by GroupSpots. It always returns true.
        /// </summary>
        public bool FindLocalSpots(NipSpot baseSpot, ArrayList locals, int radiusNS, int radiusEW)
        {

            //set the SpotBrowser to search a ROI [radiusNS X radiusEW] pixels wide around SpotID
            m_SpotBrowser.SetROI(baseSpot, radiusNS, radiusEW);

            //find all unassigned local spots within the ROI
            for (int chan = 0; chan < m_ChCount; chan++)
            {
                m_SpotBrowser.AppendLocalSpots(locals, chan);
            }

            if (m_Nip.m_Settings.m_ResearchMode) { m_NbsCountStat.Include((double)locals.Count); }

            return true;

        }//find local spots to add to cluster

        /// <summary>
        /// Each spot that is not yet linked to a group (reporter ID 0) and not yet classified
        /// (class ID 0) seeds a new cluster, so spots absorbed by earlier clusters are skipped. The
        /// first failing cluster stops the whole pass with false.
        /// </summary>
        public bool GroupSpots()
        {
            if(m_NipFov.Groups == null) { m_NipFov.Groups = new ArrayList(); }

            // The balancer is initialized before any cluster is built because StartNewCluster uses
            // it for mixture-model scoring and centroid refinement.
            m_Balancer.Initialize();

            for (int chan = 0; chan < m_ChCount; chan++)
			{
                NipChannel channel = m_NipFov.Channels[chan];

                for (int s = 0; s < channel.Spots.Count; s++)
                {
                    NipSpot     nSpot = channel[s];

                    if (nSpot.GetReporterID() == 0 && nSpot.m_ClassID == 0)
                    {
                        if (!StartNewCluster(nSpot)) { return false; }
                    }
                }
            }

            m_Balancer.Uninitialize();

            if (m_Nip.m_Settings.m_ResearchMode)
            {
                // Logs the count, mean and standard deviation of the neighbor counts gathered by
                // FindLocalSpots during this pass.
                m_Nip.LogString(String.Format("NbsCount,{0},{1:0.0},{2:0.00}", m_NbsCountStat.ToCnt(), m_NbsCountStat.ToAvg(), m_NbsCountStat.ToStd()));
            }

            return true;

        }//group all remaining unassigned spots to the nearest group

        /// <summary>
        /// Grows one cluster from primaryDot and appends it to m_NipFov.Groups, or merges it into
        /// an existing group through a bridging dim spot. It returns false only when bleed-through
        /// scoring fails during bridging or when an exception is caught.
        /// </summary>
        public bool StartNewCluster(NipSpot primaryDot)
        {
            bool        PASS = true;
            bool        gotMemberSpot = false;
            bool        isClumpCluster = false;
            bool        hasSplitSpot = false;

            float       baseX = primaryDot.GetCentroidX();
            float       baseY = primaryDot.GetCentroidY();

            // Join box half-widths: the maximum spacing plus the buffer. For example, a buffer of
            // 0.5 with a maximum of 1.2 allows 1.7 pixels horizontally until the cluster is full.
            float       dxByBispotBuffer = m_SpotToClusterBufHorizontal + m_SpotToClusterMaxHorizontal;
            float       dyByBispotBuffer = m_SpotToClusterBufVertical   + m_SpotToClusterMaxVertical;

            NipSpot     nSpot = null;
            NipSpot     nbSpot;
            
            ArrayList   groups = m_NipFov.Groups;
            ArrayList   spotsInCluster = new ArrayList();
            
            m_BrightSpeckles.Clear();
            m_LocalInvalidQueue.Clear();
            
            m_LocalValidQueue.Clear();
            m_NbsListLen = 0;
            // Pending members carry the reporter ID -1 - groups.Count, which encodes the index
            // this cluster will take in groups. With 3 existing groups the ID is -4, and
            // Math.Abs(-4) - 1 gives back index 3 during bridging.
            primaryDot.SetReporterID(-1 - groups.Count);
            m_LocalValidQueue.Add(primaryDot);

            while (m_LocalValidQueue.Count > 0)
            {
                // Spots are absorbed in order of their scaled distance to the running centroid,
                // and each chosen spot is removed from the queue, so the loop ends once no new
                // neighbors are queued.
                nSpot = FindNearestSpot(m_LocalValidQueue, baseX, baseY, true);

                if (nSpot.m_ClassID == 0)
                {
                    // Neighbor lists come from the shared pool, so a spot's list is reused and
                    // cleared once the pool counter is reset, either for the next cluster or for
                    // the bridging step below.
                    ArrayList nSpotNbs = GetNbsListRef();
                    nSpotNbs.Clear();

                    nSpot.SetNeighbors(nSpotNbs);
                    FindLocalSpots(nSpot, nSpotNbs, m_SearchDistVertical, m_SearchDistHorizontal);
                }

                if (m_Nip.m_Settings.m_SplitMergedSpots)//flag sus spots in the queue
                {
                    // Only unclassified spots with a zero residual are tested. If the mixture
                    // model returns sub-spots, the parent is marked -1, its pixels and area are
                    // cleared, and the parts are queued instead.
                    if (nSpot.m_ClassID == 0 && nSpot.m_MMFNormalizedResidual == 0)
                    {
                        ArrayList spots = new ArrayList();
                        m_Balancer.ScoreMixtureModel(nSpot, spots);

                        if (spots != null && spots.Count > 0)
                        {
                            nSpot.m_ClassID = -1;
                            nSpot.GetPixelIndices().Clear();
                            nSpot.SetArea(0);

                            foreach (NipSpot spot in spots)
                            {
                                m_LocalValidQueue.Add(spot);
                                // The parts inherit the parent's residual; the split test above
                                // only runs when the residual is zero, so a nonzero value copied
                                // here keeps the parts from being split again.
                                spot.m_MMFNormalizedResidual = nSpot.m_MMFNormalizedResidual;
                            }


                            hasSplitSpot = FLAG_SPLIT_SPOTS || hasSplitSpot;
                        }
                    }
                }

                if (m_Nip.m_Settings.m_ApplyBleedThroughFilter)//flag bldr spots in the queue
                {
                    // May mark nSpot as bleed-through (class ID -3), which keeps it out of the
                    // cluster below.
                    PASS = ScoreBleedThrough(nSpot);//check if dot has bledThrough
                }

                if (m_Nip.m_Settings.m_ValidateAndGroupAllSpots)//force spot validation
                {
                    // Overrides any class ID set by the split and bleed-through checks above, so
                    // every dequeued spot is accepted.
                    nSpot.m_ClassID = 0;
                }

                if (nSpot.m_ClassID == 0)
                {
                    nSpot.m_ClassID = 1;
                    spotsInCluster.Add(nSpot);
                    
                    bool verticalBias = true; 

                    // Incremental mean of the member centroids: with a base of 10 and a first
                    // member at 10, the centroid stays at 10; a second member at 12 divides its
                    // offset by 2, giving 11.
                    baseX = baseX + (Single)((nSpot.GetCentroidX() - baseX) / spotsInCluster.Count);
                    baseY = baseY + (Single)((nSpot.GetCentroidY() - baseY) / spotsInCluster.Count);

                    if (verticalBias)
                    {
                        // Once the cluster holds the expected number of spots, the buffers are
                        // removed, so later spots must lie within the bare maximum spacing to
                        // join.
                        if (spotsInCluster.Count == m_Nip.m_Settings.m_NSpotType)//decrease join distance
                        {
                            dxByBispotBuffer = dxByBispotBuffer - m_SpotToClusterBufHorizontal;
                            dyByBispotBuffer = dyByBispotBuffer - m_SpotToClusterBufVertical;
                        }
                    }

                    // Neighbors are collected only while the cluster has fewer than m_SpotCountMax
                    // members; beyond that, queued spots are still absorbed but add no new
                    // candidates.
                    if (spotsInCluster.Count < m_SpotCountMax)
                    {
                        //grab local spots neighboring 'nSpot' for centroid adjustment
                        float                       nsx = nSpot.GetCentroidX(); //cache variables for better performance
                        float                       nsy = nSpot.GetCentroidY(); //cache variables for better performance

                        ArrayList                   localstemp = nSpot.GetNeighbors();

                        for (int n = 0; n < localstemp.Count; n++)
                        {
                            nbSpot = (NipSpot)localstemp[n];

                            // A nearby spot with class ID -6, within (SpotToSpotExp + 1) squared
                            // in distance, reclassifies the current spot as -10.
                            if (nbSpot.m_ClassID == -6)//then it is a muliti spot
                            {
                                float   mrad = m_Nip.m_Settings.m_SpotToSpotExp + 1f;
                                
                                if (nbSpot.GetDistanceSquared(nSpot) < (mrad * mrad))
                                {
                                    nSpot.m_ClassID = -10;
                                }
                            }

                            // Only neighbors not yet linked to any group are considered; assigning
                            // the reporter ID below stops the same spot from being claimed twice.
                            if (nbSpot.GetReporterID() == 0)//spot hasn't been an assigned with a cluster 
                            {
                                bool WithinBiSpotDist = false;

                                float c = Math.Abs(nsx - nbSpot.GetCentroidX());

                                // A neighbor joins if it lies inside the axis-aligned join box or,
                                // failing that, within the circular SpotToSpotExp radius.
                                if (c < dxByBispotBuffer && Math.Abs(nsy - nbSpot.GetCentroidY()) < dyByBispotBuffer)
                                {
                                    WithinBiSpotDist = true;
                                }

                                Double p = m_Nip.m_Settings.m_SpotToSpotExp + 0f;

                                if (WithinBiSpotDist == false && !(nbSpot.GetDistanceSquared(nSpot) < (p * p)))
                                {
                                    continue;
                                }

                                nbSpot.SetReporterID(-1 - groups.Count);//link to the group

                                // Only unclassified neighbors become candidates; classified ones
                                // are kept in the invalid queue for bridging when bridging is
                                // enabled.
                                if (nbSpot.m_ClassID == 0)
                                {
                                    m_LocalValidQueue.Add(nbSpot);
                                    // With clumping detection on, a candidate that joined only
                                    // through the circular radius marks the cluster as clumped and
                                    // sets the current spot's class ID to 2.
                                    if (FLAG_CLUSTERED_GROUPS) 
                                    {
                                        if (WithinBiSpotDist == false) 
                                        {
                                            isClumpCluster = true;
                                            nSpot.m_ClassID = 2;
                                        }
                                    }
                                }
                                else if (m_QueueLocalInvalidSpots)
                                {
                                    m_LocalInvalidQueue.Add(nbSpot);
                                }

                                if (gotMemberSpot == true && nbSpot.m_ClassID == -7)
                                {
                                    m_BrightSpeckles.Add(nbSpot);
                                }
                            }
                        }
                    }
                }
                else if (m_QueueLocalInvalidSpots)
                {
                    // A rejected dequeued spot is still linked to this cluster's pending ID, and
                    // the Contains check keeps it from being listed twice.
                    nSpot.SetReporterID(-1 - groups.Count);
                    
                    if (!m_LocalInvalidQueue.Contains(nSpot))
                    {
                        m_LocalInvalidQueue.Add(nSpot);
                    }
                }
            }

            // Bridging applies only to clusters with more than 2 but fewer than NSpotType members,
            // and only when dim-spot bridging is enabled.
            if (spotsInCluster.Count < (int)m_Nip.m_Settings.m_NSpotType && spotsInCluster.Count > 2 && m_QueueLocalInvalidSpots)//look for dim spots that bridge to an existing group
            {
                ArrayList   localStemps1 = new ArrayList();
                ArrayList   localStemps2 = new ArrayList();

                m_NbsListLen = 0;
                foreach (NipSpot lSpot in m_LocalInvalidQueue)
                {
                    // Each rejected spot is unlinked, gets a fresh neighbor list from the
                    // restarted pool, and is rescored; spots found to be bleed-through are
                    // skipped.
                    lSpot.SetReporterID(0);

                    ArrayList   lSpotNbs = GetNbsListRef();
                    lSpotNbs.Clear();

                    lSpot.SetNeighbors(lSpotNbs);

                    FindLocalSpots(lSpot, lSpotNbs, m_SearchDistVertical, m_SearchDistHorizontal);
                    PASS = ScoreBleedThrough(lSpot);//check if dot has bledThrough

                    if (PASS == false) { return false; }
                    if (lSpot.m_ClassID == -3) { continue; }

                    foreach (NipSpot lNbSpot in lSpotNbs)
                    {
                        // A neighbor already in a finished group (positive class ID, reporter
                        // index within range) is a candidate bridge if the cluster, that group and
                        // this spot together make exactly NSpotType. For example, with NSpotType
                        // 6, a cluster of 3 and a group of 2 give 3 + 2 + 1 = 6.
                        if (lNbSpot.m_ClassID > 0)
                        {
                            int gindex = Math.Abs(lNbSpot.GetReporterID()) - 1;

                            if (gindex >= 0 && gindex < groups.Count)
                            {
                                try
                                {
                                    ArrayList group = ((ArrayList)groups[gindex]);
                                    int groupCount = spotsInCluster.Count + group.Count + 1;

                                    if (groupCount == (int)m_Nip.m_Settings.m_NSpotType)
                                    {
                                        localStemps1.Add(lSpot);
                                        localStemps2.Add(group);
                                    }
                                    else if (m_Nip.m_Settings.m_ResearchMode)
                                    {
                                        m_Nip.LogString(String.Format("BridgeFailure=,{0},{1},{2}", groupCount, lNbSpot.GetChannelID(), lNbSpot.m_ClassID));
                                    }

                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    m_Error = "NanoSpotGrouper::StartNewCluster - " + ex.Message;
                                    return(false);
                                }
                            }
                        }
                    }
                }

                // The merge goes ahead only when every candidate names the same spot and the same
                // group, so the same pair reached through several neighbors still counts, while
                // two different options block the merge.
                if (localStemps1.Count > 0 && localStemps1.Count == localStemps2.Count)
                {
                    bool allMatch1 = true;
                    NipSpot spotss = (NipSpot)localStemps1[0];
                    allMatch1 = true;
                    bool allMatch2 = true;
                    ArrayList groupss = (ArrayList)localStemps2[0];
                    for (int i = 1; i < localStemps1.Count; i++)
                    {
                        allMatch1 = allMatch1 && (NipSpot)localStemps1[i] == spotss;
                        allMatch2 = allMatch2 && (ArrayList)localStemps2[i] == groupss;
                    }
                    
                    if (allMatch1 && allMatch2)
                    {
                        ArrayList group = groupss;

                        if (m_Nip.m_Settings.m_ResearchMode)
                        {
                            m_Nip.LogString(String.Format("BridgedDimSpot=,{0},{1}", spotss.GetChannelID(), spotss.m_ClassID));
                        }

                        spotss.m_ClassID = 1;
                        spotsInCluster.Add(spotss);

                        // Members take the reporter ID of the group's first spot and are appended
                        // to that group; clearing spotsInCluster afterwards stops a separate group
                        // from being added.
                        Int32 linkId = ((NipSpot)group[0]).GetReporterID();
                        foreach (NipSpot lSpot in spotsInCluster)
                        {
                            lSpot.SetReporterID(linkId);
                            group.Add(lSpot);
                        }
                        group.Sort(m_SpotSorter);
                        PASS = true;
                        spotsInCluster.Clear();
                    }
                }
                m_LocalInvalidQueue.Clear();
                if (localStemps1 is IDisposable) { ((IDisposable)localStemps1).Dispose(); }
                if (localStemps2 is IDisposable) { ((IDisposable)localStemps2).Dispose(); }
            }


            if (spotsInCluster.Count > 0)
            {
                if (m_Nip.m_Settings.m_RefineCentroidsDuringConcatenation)
                {
                    // Mixture-model version 2 refines all members together; otherwise each
                    // member's centroid is refined against the whole cluster, from last to first.
                    if (m_NipFov.m_MixureModelVersion == 2)
                    {
                        NanoSpotMixtureModel mixtureModel = new NanoSpotMixtureModel(m_NipFov, spotsInCluster);
                        try
                        {
                            mixtureModel.m_Nip = m_Nip;
                            PASS = mixtureModel.RefineSpotModels();
                            mixtureModel.m_Nip = null;
                        }
                        catch (Exception ex)
                        {
                            m_Error = NanoFormat.ErrorMessage(MethodBase.GetCurrentMethod(), ex.Message);
                            return false;
                        }
                    }
                    else
                    {
                        for (int z = spotsInCluster.Count - 1; z >= 0; z--)
                        {
                            PASS = m_Balancer.RefineCentroid((NipSpot)spotsInCluster[z], spotsInCluster);
                        }
                    }
                }

                if (gotMemberSpot)
                {
                    // With exactly one speckle and five members, the speckle is inserted and the
                    // cluster re-sorted; it stays only if a spot two positions away in the same
                    // channel is brighter, and otherwise it is removed.
                    if (m_BrightSpeckles.Count == 1 && spotsInCluster.Count == 5)
                    {
                        NipSpot speckle = m_BrightSpeckles[0];
                        spotsInCluster.Add(speckle);
                        spotsInCluster.Sort(m_SpotSorter);

                        bool brighterNeighbor = false;
                        int speckleIndex = spotsInCluster.IndexOf(speckle);

                        if (speckleIndex - 2 >= 0)
                        {
                            NipSpot prevSpot = (NipSpot)spotsInCluster[speckleIndex - 2];
                            if (prevSpot.m_ChannelIndex == speckle.m_ChannelIndex && prevSpot.GetIntensityBS() > speckle.GetIntensityBS())
                            {
                                brighterNeighbor = true;
                            }
                        }

                        if (speckleIndex + 2 < spotsInCluster.Count)
                        {
                            NipSpot nextSpot = (NipSpot)spotsInCluster[speckleIndex + 2];
                            if (nextSpot.m_ChannelIndex == speckle.m_ChannelIndex && nextSpot.GetIntensityBS() > speckle.GetIntensityBS())
                            {
                                brighterNeighbor = true;
                            }
                        }

                        if (brighterNeighbor)
                        {
                            if (FLAG_BRIGHT_SPECKLES) { speckle.m_ClassID = 3; }
                        }
                        else
                        {
                            spotsInCluster.Remove(speckle);
                        }
                    }
                }

                // Members are stored in the sorter's order; an empty list, such as one cleared
                // after a bridge merge, is not added as a group.
                spotsInCluster.Sort(m_SpotSorter);
                PASS = true;

                if (spotsInCluster.Count > 0)
                {
                    groups.Add(spotsInCluster);
                }
            }

            if (FLAG_CLUSTERED_GROUPS)
            {
                if(isClumpCluster && spotsInCluster.Count > 0)
                {
                    ((NipSpot)spotsInCluster[0]).m_ClassID = 4;
                }
            }

            // Checked after the clumped-cluster tag, so when both flags apply, the first member
            // ends with class ID 2 rather than 4.
            if (FLAG_SPLIT_SPOTS)
            {
                if (hasSplitSpot && spotsInCluster.Count > 0)
                {  ((NipSpot)spotsInCluster[0]).m_ClassID = 2; }
            }

            return true;

        }//!FUNCTION: StartNewCluster()

        /// <summary>
        /// Hands out the next pooled list and grows the pool by one 16-slot list when needed; lists
        /// are not cleared here, so callers clear them before use.
        /// </summary>
        private ArrayList GetNbsListRef()
        {
            if(m_NbsListLen >= m_NbsListSet.Count)
            {
                m_NbsListSet.Add(new ArrayList(16));
            }

            return(m_NbsListSet[m_NbsListLen++]);
        }//get a reusable neighbor list

        /// <summary>
        /// Copies the field of view, channel pointers and the grouping settings into fields. It
        /// returns false as soon as the field of view or one of the required settings arrays is
        /// null, leaving the later fields at their previous values.
        /// </summary>
        private bool ApplyAlgorithmOptions()
        {
            if(m_Nip == null) { return false; }
              
            m_NipFov = m_Nip.m_NipFov;

            if(m_NipFov == null) { return false; }

            int count   = m_NipFov.Channels.Count;
            
            m_Rows    = m_NipFov.Height;
            m_Cols    = m_NipFov.Width;
            m_ChCount = count;

            unsafe { m_ImageBinaryDataPts = (int **)Marshal.AllocHGlobal(m_ChCount * sizeof(int*)).ToPointer(); }

            // Get all the channel image data pointers
            foreach (NipChannel channel in m_NipFov.Channels)
            {
                // Each channel's ID is used as its slot, so IDs must lie between 0 and the channel
                // count minus one.
                unsafe { *(m_ImageBinaryDataPts + channel.ID) = (int*)channel.ImageBinary.ImageDataPtr; }
            }

            m_BleedThroughMap = m_Nip.m_Settings.m_BleedThroughMap;
            if (m_BleedThroughMap == null) { return false; }

            m_ChannelSpecificSigmas = m_Nip.m_Settings.m_SpotSigmaExpected;
            if (m_ChannelSpecificSigmas == null) { return false; }

            m_SpotIntensityMin = m_Nip.m_Settings.m_SpotIntensityMin;
            if (m_SpotIntensityMin == null) { return false; }

            m_QueueLocalInvalidSpots = m_Nip.m_Settings.m_BridgeDimSpots;
            
            // The vertical join limit is 1.2 times the maximum spot spacing, for example 2.5
            // becoming 3.0; the horizontal limit uses the same rule only for the angled layout
            // (value 2).
            m_SpotToClusterMaxVertical = m_Nip.m_Settings.m_SpotToSpotMax * 1.2f;

            NipSettings         settings = m_Nip.m_Settings;

            bool isHex = settings.m_ClassifyAngledGroups == 2;

            if (isHex)
            {
                m_SpotToClusterMaxHorizontal = settings.m_SpotToSpotMax * 1.2f;
            }
            else
            {
                m_SpotToClusterMaxHorizontal = settings.m_SpotShareDist; 
            }

            // Four-spot reporters double the horizontal join limit.
            if (m_Nip.m_Settings.m_NSpotType == 4)
            {
                m_SpotToClusterMaxHorizontal = m_SpotToClusterMaxHorizontal * 2f;
            }

            if (isHex)
            {
                m_SearchDistVertical = m_Nip.m_AlgorithmOptions.GetSearchDistVert();
                m_SearchDistHorizontal = m_Nip.m_AlgorithmOptions.GetSearchDistHorz();
            }
            else
            {
                // Outside the angled layout, the vertical search reach is the ceiling of the
                // maximum spacing plus one, so 2.3 gives 4 pixels; the horizontal reach keeps its
                // default.
                Double sd = m_Nip.m_Settings.m_SpotToSpotMax;
                Single ceilSpotToSpotMax = (Single)Math.Ceiling(sd);

                m_SearchDistVertical = (int)ceilSpotToSpotMax + 1;
            }

            // When the reporter orientation is a multiple of 180 degrees, every vertical and
            // horizontal parameter is swapped, so the "vertical" values follow the reporter axis.
            if (m_Nip.m_Settings.m_ReporterOrientationBasic % 180 == 0)
            {
                float    fTemp = 0;
           
                fTemp = m_SpotToClusterBufVertical;
                m_SpotToClusterBufVertical = m_SpotToClusterBufHorizontal;
                m_SpotToClusterBufHorizontal = fTemp;

                fTemp = m_SpotToClusterMaxVertical;
                m_SpotToClusterMaxVertical = m_SpotToClusterMaxHorizontal;
                m_SpotToClusterMaxHorizontal = fTemp;

                int     iTemp = m_SearchDistVertical;
                m_SearchDistVertical= m_SearchDistHorizontal;
                m_SearchDistHorizontal = iTemp;
            }

            return true;

        }//read algorithm options from the image processor

        /// <summary>
        /// Squared distance with each axis scaled by its join limit, so the ellipse edge equals 1.
        /// With limits of 1.2 and 2.9, an offset of (1.2, 0) or (0, 2.9) scores 1.0.
        /// </summary>
        private float FindAdjDistSqr(NipSpot spot, float x, float y)
        {
            float   dX = (float)((spot.GetCentroidX() - x) / m_SpotToClusterMaxHorizontal);
            float   dY = (float)((spot.GetCentroidY() - y) / m_SpotToClusterMaxVertical);

            return (float)((Double)dX * dX + (Double)dY * dY);

        }//do MN math

        /// <summary>
        /// Scans the list from the end, and the strict comparison keeps the highest index on ties.
        /// The list must be non-empty; StartNewCluster only calls this while its queue has entries.
        /// </summary>
        private NipSpot FindNearestSpot(List<NipSpot> spots, float x, float y, [MarshalAs(UnmanagedType.U1)] bool remove)
        {
            float       mind = Single.MaxValue;
            float       d;
            Int32       spot = 0;
            Int32       index;

            index = spots.Count;

            if(index != 0) { do
            {
                index = index - 1;

                NipSpot     temp = spots[index];
                d = FindAdjDistSqr(temp, x, y);

                if(d < mind)
                {
                    spot = index;
                    mind = d;
                }

            }while(index != 0); }

            NipSpot     retval = spots[spot];

            if(remove) { spots.RemoveAt(spot); }

            return retval;

        }//find nearest spot

        /// <summary>
        /// Marks the spot -3 when a neighbor within the tolerance radius is much brighter than the
        /// spot in a channel pair with a positive threshold. It returns false only when the spot
        /// has no neighbor list.
        /// </summary>
        bool ScoreBleedThrough(NipSpot spot)
        {
            ArrayList neighbors = spot.GetNeighbors();
            if (neighbors == null)
            {
                m_Error = NanoFormat.ErrorMessage(MethodInfo.GetCurrentMethod(), "Null Neighbor List");
                return false; 
            }

            float       btRad1 = m_BldThrToleranceRadius * m_BldThrToleranceRadius;
            float       areaTollerance = 4f;
            float       srcInteny = (Single)spot.GetIntensityBS();
            
            // Spots smaller than 4 pixels have their intensity scaled by area/4, so a 2-pixel spot
            // of intensity 100 counts as 50.
            if (spot.GetArea() < (UInt32)areaTollerance) //really small dim spot -- possible bleed through
            {
                srcInteny = spot.GetArea() * (1f / areaTollerance) * srcInteny;
            }

            int nbCount = neighbors.Count;
            while (nbCount != 0)
            {
                nbCount = nbCount - 1;
                NipSpot nbSpot = (NipSpot)neighbors[nbCount];
                float mThreSqrd = m_BleedThroughMap[nbSpot.m_ChannelIndex, spot.m_ChannelIndex];

                if (mThreSqrd > 0)
                {
                    float dist = spot.GetDistanceSquared(nbSpot);
                    float intensity = 0;

                    if (dist < btRad1)
                    {
                        intensity = (Single)nbSpot.GetIntensityBS();
                        Single threRatio = srcInteny / intensity;

                        // For example, a scaled intensity of 50 beside a neighbor of 1000 gives a
                        // ratio of 0.05, which is flagged under a threshold of 0.1. The loop stops
                        // at the first match.
                        if (threRatio < mThreSqrd)//got em'
                        {
                            spot.m_ClassID = -3;

                            if (m_Nip.m_Settings.m_LogBldThrStats)
                            {
                                string logline = null;

                                // The log line is "<neighbor channel>2<spot channel>=,ratio",
                                // optionally followed by the neighbor's intensity and the distance
                                // between them.
                                logline = String.Format("{0}2{1}=,{2}", nbSpot.GetChannelID(), spot.GetChannelID(), threRatio);

                                if (m_AppendSrcIntyToBldThruLogs)
                                {
                                    logline = logline + String.Format(",{0}", intensity);

                                    Single  distr = (Single)Math.Sqrt(dist);

                                    logline = logline + String.Format(",{0}", distr);
                                }

                                m_Nip.LogString(logline);
                            }

                            break;
                        }
                    }
                }
            }
            return (true);
        }//will check if dot has bledthrough as its nb

        /// <summary>
        /// Sorts the list in place with the orientation-based sorter and always returns true.
        /// </summary>
        private bool SortSpotsByHeight(ArrayList spots)
        {
            spots.Sort(m_SpotSorter);

            return true;
        }//sort the local spots by height

        /// <summary>
        /// Only an explicit dispose (A_0 true) releases resources, including the unmanaged pointer
        /// table.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                dx();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }//!CLASS: NanoSpotGrouper
}//!NAMESPACE: TalviTo.NanoScout.StringCalling
