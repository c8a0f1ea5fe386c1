using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TalviTo.IO;
using TalviTo.Utilities;


namespace TalviTo.NanoScout.StringCalling
{
	/// <summary>
	/// Turns spot groups and fiducials into reporters, assigns each a class and appends it to
	/// m_NipFov.Reporters. Classes above zero count as valid; negative classes give the reason for
	/// rejection, and fiducials get -2.
	/// </summary>
	internal class NanoReporterFilter : IDisposable
	{
		private NipFOV m_NipFov;				// This object reference is a convenience and may be copied from the NanoImageProcessor instance.
		private NanoImageProcessor m_Nip;		// This reference is required by NIP for future calls to the NanoReporterFilter
		private NipRepInfo m_RepInfo;			// This object is a temporary placeholder to collect spots assigned to a uniue code.


		// The code builder is used to generate a string tag that is later used to insert spots into either the 
		// reporter class or the fiducial class.
		StringBuilder m_CodeBuilder;
		// Performes the linear regression algorithms on the spot XY centroid data.
		TalviTo.Utilities.LinearRegression m_LinReg;


		bool m_ESQC;							// Use "enhanced signal quality control" for core spots and adjusted their gap distance thresholds by angle.
		bool m_GroupRecoveredsSeparately;		// Recovered spots are given their own group if true, all into good group if false.
		bool m_UseDynamicSpeckleFilter;			// Use the speckle filter is true, don't apply this filter when false.
		bool m_UseRlfRecovery;					// Apply the RLF recovery if true, skip recovery if false.
		bool m_ValidState;						// A hard indicator that the algorithm parameters were AOK and in good order. 
												// This can be checked by caller and decide to use this class or skip over it.

		sbyte[] m_ChannelToCodeMap;				// Maps the ID from the channel to a character code for the given spot.
		float[] m_BlobBackgroundThresholds;		// Keep big intensity spots that look like fiducials away from reporters.
		float[] m_ESSpotToSpotScalars;			// Optional condition used to adjust the spot-to-spot allowed approach angle at a given position in the reporter.
		float[] m_SpotIntensityMin;				// Reduce speckles from making it to reporter classification stage.

		int[] m_SpotCounts;						// Raw spot counts by channel id.
		int[] m_ActiveReportIDs;				// Assigned when a reporter may be active in a specific assay.

		// This double value is simply a convenience to reduce future calculations of degress to radians and back again.
		double m_DegreesPerRadian;

		float m_AC;								// The last enhanced signal quality scalar applied.
		float m_BlobBackgroundThresholdOffset;	// Add to spot mean to determine a blob boundary.
		float m_RepLenExp;						// See notes at ApplyAlgorithmOptions()
		float m_RepLenSpotToSpotExp;			// See notes at ApplyAlgorithmOptions()
		float m_RepLenUnstretchedThres;			// Used to label reporters "unstretched".
		float m_RepLenUnderStretchedThres;
		float m_RepLenVarExp;					// Allowed deviation from the expected reporter length for well stretched reporters.
		float m_SpotToSpotAngleMax;				// Maximum allowed angle between a spot pair and the reporter regression line.

		int m_RlfRecoveryMethod;


		private string m_Error;					// Error message for caller.



		// PUBLIC INTERFACE
		public NanoReporterFilter(NanoImageProcessor nip)
		{
			m_Nip = nip;
			m_RepInfo = new NipRepInfo();
			m_LinReg = new TalviTo.Utilities.LinearRegression();
			m_CodeBuilder = new StringBuilder(32);

			// Initialize all program options.
			m_ChannelToCodeMap = new sbyte[] { 66, 71, 89, 82 };
			m_SpotCounts = null;
			m_ActiveReportIDs = null;
			m_BlobBackgroundThresholds = null;
			m_ESSpotToSpotScalars = null;
			m_SpotIntensityMin = null;

			m_ESQC = false;
			m_GroupRecoveredsSeparately = true;
			m_UseDynamicSpeckleFilter = false;
			m_UseRlfRecovery = true;
			m_RlfRecoveryMethod = 1;
			// 360 / 2π, about 57.2958 degrees per radian.
			m_DegreesPerRadian = 360.0f / (2 * Math.PI);

			m_AC = 0.0f;
			m_BlobBackgroundThresholdOffset = 400.0f;
			m_RepLenUnderStretchedThres = 6.0f;
			m_RepLenUnstretchedThres = 4.2f;
			m_RepLenExp = 12.5f;
			m_RepLenSpotToSpotExp = 2.05f;
			m_RepLenVarExp = 1.5f;
			m_SpotToSpotAngleMax = 33.4248f;
			// Program options initialized!


			// Allocate program data buffers.
			m_ValidState = ApplyAlgorithmOptions();
			m_Error = "";
		}


		/// <summary>
		/// Drops the references held by this object and disposes the regression helper if it is
		/// disposable.
		/// </summary>
		void du()
		{
			m_Nip = null;
			m_NipFov = null;
			m_ChannelToCodeMap = null;

			if(m_LinReg is IDisposable) ((IDisposable)m_LinReg).Dispose();
		}


		public string GetError()
		{
			return m_Error;
		}

		public void SetError(string value)
		{
			m_Error = value;
		}


		/// <summary>
		/// Consumes m_NipFov.Groups: every group is removed from it and archived as a reporter.
		/// Runs only if construction-time option loading succeeded.
		/// </summary>
		public bool FilterGroups()
		{
			//==============================================================//
			//										   Data Overview		//
			//																	//
			// STEP 1 - RUN SETUP METHODS SUCH AS                               //
			//              1.a Dynamic speckle filter                          //
			//              1.b Standard RLF recovery                           //
			//																	//
			// STEP 2 - GET THE SPOT GROUPS AND ANALYZE BY GROUP	   			//
			//              2.a Silence spots lying on fiducials                //
			//              2.b Every single group gets an NipRep object		//
			//				2.c Classify group by NipRep information			//
			//              2.d Do the secondary test for recovered groups		//
			//              2.e Fiducials are archived as reporters too			//
			//              2.f Store finalized spot counts						//
			//              2.g Optional crop to all-color boundaries			//
			//																	//
			// STEP 3 - EVALUATE REPORTER INTENSITIES                           //
			//																	//
			//==============================================================//

			// STEP 1.a RUN SETUP METHODS
			if(!m_ValidState)
			{
				m_Error = "NanoReporterFilter::FilterGroups - Invalid object state";
				return false;
			}

			// Apply dynamic speckle filter. First, adjust speckle thresholds if we are using the dynamic speckle filter.
			if(m_UseDynamicSpeckleFilter)
			{
				// The thresholds must be adjusted before speckles are filtered, because the filter
				// reads m_SpotIntensityMin. That array is the settings array itself, so the new
				// thresholds are written back into the settings.
				AdjustSpeckleThresholds();
				FilterSpecklesFromGroups();
			}

			// Perform standard RLF recovery. Next, if we are using standard RLF recovery, read standard RLF for this system.
			if(m_UseRlfRecovery && ReadStandardRlf() == false)
			{
				return false;
			}

			// STEP 2.a SILENCE FIDUCIAL GROUPS Second, adjust fiducial spots to minimize possibility that
			// if we have a spot on top of a fiducial it might be mistaken for
			// part of a reporter
			int fidCount;
			int rix;
			int spotsInGroup;
			float distSqr;
			double fiducialKillThreshold;
			ArrayList stringGroups = m_NipFov.Groups;
			ArrayList subgroup;
			ArrayList newGroup;
			ArrayList fiducials;
			NanoImageProcessor nip = m_Nip;
			NipFid fid;
			NipSpot spot;
			NipSpot otherSpot;
			NipRep rep;
			NipSpot[] fidspots;
			int[] idlist;

			NanoSpotSorter fsrt = new NanoSpotSorter(m_Nip.m_Settings.m_ReporterOrientationBasic);

			if(nip.m_Settings.m_FilterFiducialStrings)
			{
				NipSettings Settings = nip.m_Settings;
				NanoSpotGrouper nsg = new NanoSpotGrouper(nip);
				// The search box is the fiducial radius truncated plus one, e.g. 3.7 gives 4. The
				// exact radius is then applied by the squared-distance test below.
				int searchRadius = (int)Settings.m_FidFubarRadius + 1;
				fiducials = m_NipFov.Fiducials;
				newGroup = new ArrayList();
				for(fidCount = 0; fidCount < fiducials.Count; fidCount++)
				{
					spot = ((NipFid)fiducials[fidCount]).m_Spots[0];

					nsg.FindLocalSpots(spot, newGroup, searchRadius, searchRadius);
					spotsInGroup = newGroup.Count;
					if(spotsInGroup != 0)
					{
						do
						{
							otherSpot = (NipSpot)newGroup[--spotsInGroup];
							distSqr = spot.GetDistanceSquared(otherSpot);
							fiducialKillThreshold = Settings.m_FidFubarRadius;
							if(distSqr < fiducialKillThreshold * fiducialKillThreshold)
							{
								// -10 marks a spot lying on a fiducial. ClassifyReporter rejects
								// any group containing one as -11.
								otherSpot.m_ClassID = -10;
							}
						}
						while(spotsInGroup != 0);
					}
					newGroup.Clear();
				}
			}

			if(m_Nip.m_Settings.m_LogNonLinearReps)
			{
				m_Nip.LogString(String.Format("NanoReporterFilter::ClassifyReporter inputs:"));
				m_Nip.LogString(String.Format("spotShareDist={0}",m_Nip.m_Settings.m_SpotShareDist));
				m_Nip.LogString(String.Format("spotToSpotAngleMax={0}",m_SpotToSpotAngleMax));
				m_Nip.LogString(String.Format("spotToSpotMin={0}",m_Nip.m_Settings.m_SpotToSpotMin));
				m_Nip.LogString(String.Format("spotToSpotMax={0}",m_Nip.m_Settings.m_SpotToSpotMax));
				m_Nip.LogString(String.Format("spotToLinRegMax={0}",m_Nip.m_Settings.m_SpotToLinRegMax));
			}


			// Classify spot groups: // STEP 2.b Every single group gets an NipRep object
			while(stringGroups.Count != 0)
			{
				// Taking the last group makes RemoveAt cheap and drains the list from the end.
				subgroup = (ArrayList) stringGroups[stringGroups.Count - 1];
				stringGroups.RemoveAt(stringGroups.Count - 1);

				rep = ConvertToReporter(subgroup);

				// STEP 2.c Classify group by NipRep information
				ClassifyReporter(rep);

				// STEP 2.d Do the secondary test for recovered groups
				if(m_UseRlfRecovery && rep.GetClassID() < 0)
				{
					ApplyRlfRecovery(rep);
				}

				// Rejected groups are archived as well. Any spots dropped by recovery have already
				// been archived before the group itself.
				ArchiveReporter(rep);
			}

			fiducials = m_NipFov.Fiducials;
			for(fidCount = 0; fidCount < fiducials.Count; fidCount++)
			{
				fid = (NipFid)fiducials[fidCount];

				// STEP 2.e (ALL FIDUCIAL GROUPS BECOME NIP REPORTERS LIKE ALL REGULAR SPOT GROUPS)
				fidspots = fid.m_Spots;

				// Now order incoming spots using the reporter code sorting technique.
				Array.Sort(fidspots, fsrt);
				// Then set the code for that object
				rep = ConvertToReporter(fidspots);
				// Fiducials are archived after all groups, so their ids follow every group
				// reporter's id.
				rep.SetClassID(-2);

				ArchiveReporter(rep);
			}

			// STEP 2.f Store finalized spot counts
			for(rix = 0; rix < m_SpotCounts.Length; rix++)
			{
				// m_SpotCounts has one entry per channel, sized when the options were applied, and
				// holds counts from every archived reporter.
				idlist = m_SpotCounts;
				m_NipFov.Channels[rix].m_SpotCountFinal = idlist[rix];
			}

			// Clear out reports that don't fall in the all-color area.
   			if(m_Nip.m_Settings.m_ApplyAllColorBoundary)
			{
				// This runs after all reporters are archived, so the boundary is built from the
				// spots of every reporter, including rejected ones and fiducials.
				DiscardRepsBeyondTheAllColorBoundary();
			}

			// Evaluate the relevant intensity data for the full final list of reporters.
			if(EvaluateReporterIntensities())
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// A null list gives 0.
		/// </summary>
		public int GetValidReporterCount(ArrayList repList)
		{
			int repIndex;
			int validCount = 0;

			if(repList != null)
			{
				for (repIndex = repList.Count; repIndex-- != 0; )
				{
					if(((NipRep)repList[repIndex]).GetClassID() > 0)
					{
						++validCount;
					}
				}
			}
			
			return validCount;
		}



		// PRIVATE MEMBER FUNCTIONS
		private bool ArchiveReporter(NipRep rep)
		{
			// Assign a numerical identifier to this reporter.
			rep.SetID(m_NipFov.Reporters.Count);

			// Add this reporter to the list.
			m_NipFov.Reporters.Add(rep);

			// Mark counts for all the spots in this reporter.
			NipSpot spot;
			int[] indices;
			List<NipSpot> spots = rep.GetSpots();
			for (int spotIndex = 0; spotIndex < spots.Count; spotIndex++)
			{
				spot = spots[spotIndex];

				// Raw spot counts used for monitoring.
				indices = m_SpotCounts;
				// Every spot of every archived reporter is counted, whatever its class.
				// m_ChannelIndex must be below the channel count.
				indices[spot.m_ChannelIndex]++;
			}

			return true;
		}


		/// <summary>
		/// Returns false without allocating any buffers if the image processor, its field of view
		/// or the minimum intensities are missing. Settings are read only here, so later settings
		/// changes are not picked up.
		/// </summary>
		private bool ApplyAlgorithmOptions()
		{
			//=============================================//
			//	 1. This loads Settings from the NIP		 //
			//	 and copies them to the local use member	 //
			//												 //
			//	 2. This also sets the option flags to be	 //
			//	 ready for whatever options were set		 //
			//	 defining the system for this            	 //
			//												 //
			//  3. This function allocates the data buffers //
			//=============================================//

			// Get a reference to the Nano image processor.
			NanoImageProcessor nip = m_Nip;
			if(nip == null)
				return false;

			// Get a reference to the field of view data of the image processor.
			m_NipFov = nip.m_NipFov;
			if(m_NipFov == null)
				return false;

			// Get the minimum spot intensities by channel from the settings.
			m_SpotIntensityMin = nip.m_Settings.m_SpotIntensityMin;
			if(m_SpotIntensityMin == null)
				return false;

			// Configure this test
			if(nip.m_Settings.m_ReporterStretchingMethod == 1)
			{
				m_ESQC = true;
			}

			// Method determines reporter stretching
			m_RepLenUnstretchedThres = nip.m_Settings.m_UnstretchedThres;
			m_RepLenSpotToSpotExp = nip.m_Settings.m_SpotToSpotExp;
			
			// Fall back to a default spot-to-spot distance by spot count.
			if(m_RepLenSpotToSpotExp < float.Epsilon)
			{
				switch(nip.m_Settings.m_NSpotType)
				{
					case 4: m_RepLenSpotToSpotExp = 4.1f; break;
					case 6: m_RepLenSpotToSpotExp = 2.75f; break;
					case 7: m_RepLenSpotToSpotExp = 2.05f; break;
				}
			}
			// Expected reporter length, e.g. 7 spots x 2.05 = 14.35. Spot types other than 4, 6
			// and 7 with no spacing configured leave this at 0.
			m_RepLenExp = (float)nip.m_Settings.m_NSpotType * m_RepLenSpotToSpotExp;

			// Method determines reporter stretching
			m_RepLenUnderStretchedThres = nip.m_Settings.m_UnderstretchedThres;
			if(m_RepLenUnderStretchedThres < float.Epsilon)
			{
				NipSettings st = nip.m_Settings;
				// Example: 7 spots with a minimum spacing of 1.5 gives 6 x 1.5 = 9.0.
				m_RepLenUnderStretchedThres = (float)((float)(st.m_NSpotType - 1) * st.m_SpotToSpotMin);
			}

			// Enhanced Signal Quality Control
			if (m_ESQC && nip.m_Settings.m_NSpotType == 7)
			{
				// Indexed by the right-hand spot of each pair (1 to 6) in ClassifyReporter, so
				// entry 0 is never used. Only set for 7-spot codes.
				m_ESSpotToSpotScalars = new float[]
				{
					0.0f, 0.985f, 0.965f, 0.934f, 0.882f, 0.777f, 0.521f
				};
			}

			//===== End of reporter stretching ============//

			// Allocate all the data buffers.
			m_ActiveReportIDs = new int[1 << ((int)(nip.m_Settings.m_NSpotType << 1))];
			// m_ActiveReportIDs, allocated above, has 1 << (2 x NSpotType) entries, two bits per
			// spot: 16,384 for 7 spots. GetUniqueRepIndex must stay below that. Each blob
			// threshold is the channel background mean plus 400.
			m_BlobBackgroundThresholds = new float[m_NipFov.Channels.Count];
			for (int chit = m_NipFov.Channels.Count; chit-- != 0; )
			{
				m_BlobBackgroundThresholds[chit] = (float)m_NipFov.Channels[chit].m_BackgroundMean + m_BlobBackgroundThresholdOffset;
			}

			// This is indexed by channel index.
			m_SpotCounts = new int[m_NipFov.Channels.Count];

			return true;
		}


		/// <summary>
		/// Tries to make a rejected group valid by dropping extra spots. Groups that have too few
		/// spots pass the length check, but CheckDescendingOneOffCodes returns null for them, so
		/// they are left unchanged.
		/// </summary>
		private bool ApplyRlfRecovery(NipRep rep)
		{
			//================================================================//
			//	RLF RECOVERY -- Here we try to remove an extra spot from
			// a group if and only if there's an active reporter code
			// that matches the remaining spots.
			//================================================================//

			List<NipSpot> oldGroup;
			List<NipSpot> newGroup;
			int spot;

			int spotcd = rep.GetSpotCount();
			int coderr = Math.Abs(spotcd - (int)m_Nip.m_Settings.m_NSpotType);
			m_RlfRecoveryMethod = 2;

			// Only groups that are one or two spots off the expected code length are tried.
			if(coderr >= 1 && coderr <= 2)
			{
				// Each dropped spot is archived as its own one-spot reporter with class -17, and
				// the code is rebuilt from the spots that remain.
				oldGroup = rep.GetSpots();

				List<NipSpot> trial = new List<NipSpot>(oldGroup);
				List<NipSpot> loseGroup = CheckDescendingOneOffCodes(trial, 0, true);
				if(loseGroup == null)
					return false;

				if(loseGroup.Count > 0)
				{
					foreach(NipSpot sillySpot in loseGroup)
					{
						List<NipSpot> set = new List<NipSpot>();
						int sillyIndex = oldGroup.IndexOf(sillySpot);

						set.Add(oldGroup[sillyIndex]);
						oldGroup.RemoveAt(sillyIndex);

						NipRep gb = ConvertToReporter(set);
						gb.SetClassID(-17);
						ArchiveReporter(gb);
					}
					if(loseGroup is IDisposable) ((IDisposable)loseGroup).Dispose();

					string newsap = "";
					newGroup = new List<NipSpot>(oldGroup.Count);

					for(spot = 0; spot < oldGroup.Count; spot++)
					{
						newsap += (char)m_ChannelToCodeMap[oldGroup[spot].m_ChannelIndex];
						newGroup.Add(oldGroup[spot]);
					}
					rep.SetSpots(newGroup);
					rep.SetCode(newsap);
				}
			}

			// Reclassification happens only when spots were actually removed.
			if(rep.GetSpotCount() != spotcd)
			{
				ClassifyReporter(rep);

				// If the "ValidateAllRecoveries" parameter is enabled then every recovery is accepted.
				if(m_Nip.m_Settings.m_ValidateAllRecoveries)
				{
					// This forces a positive class before the grading below, so forced recoveries
					// still receive class 2 or 3 by dropped count.
					rep.SetClassID(1);
				}

				if(rep.GetClassID() > 0)
				{
					// One dropped spot gives class 2 (or 1 when recovereds are not grouped
					// separately). Two dropped spots give class 3 only when second-degree recovery
					// is enabled, otherwise -15.
					int dropped = Math.Abs(rep.GetSpotCount() - spotcd);
					if(dropped == 1)
					{
						rep.SetClassID(m_GroupRecoveredsSeparately ? 2 : 1);
					}		
					else if(dropped == 2)
					{
						if(m_Nip.m_Settings.m_Apply2ndDegreeRlfRecovery)
						{
							rep.SetClassID(m_GroupRecoveredsSeparately ? 3 : 1);
						}
						else
						{
							rep.SetClassID(-15);
						}
					}
					else
					{
						rep.SetClassID(-13);
					}
				}
				else
				{
					rep.SetClassID(-13);
				}
			}

			return true;
		}


		private bool AdjustSpeckleThresholds()
		{
			//==============================================================//
			//												   Data Overview	//
			//                                                                  //
			//  STEP 1 - COLLECT GROUP SPOT INFORMATION                         //
			//          1.a Read intensity and area of the spots in groups		//
			//              with fewer than two spots                           //
			//          1.b Spots smaller than the channel area limit are		//
			//              counted as core spots, all others as split spots	//
			//          1.c Keep a running mean intensity per channel			//
			//																	//
			// STEP 2 - DETERMINE THE SPECKLE FILTER THRESHOLD                  //
			//																	//
			//==============================================================//

			// STEP 1 - COLLECT GROUP SPOT INFORMATION 

			const int itemFixedCount = 4;
			// SpotAreaMin is compared with the core spot count: a channel needs more than 50 core
			// spots before its threshold changes.
			const int SpotAreaMin = 50;

			int spotArea;
			int ichk;
			int channelIndex;

			// These indices are hardcoded with magic numbers 0,1,2,3 to represent channel IDs.
			float[] intensityMaxima = new float[itemFixedCount]
			{
				100.0f, 100.0f, 100.0f, 50.0f
			};

			int[] spotRestrCharacter = new int[itemFixedCount]
			{
				9, 9, 9, 6
			};

			float[] core_mean = new float[itemFixedCount];
			float[] core_count = new float[itemFixedCount];
			float[] split_mean = new float[itemFixedCount];
			float[] split_count = new float[itemFixedCount];


			// Go through every group with fewer than 2 spots
			// and add its spots to the core spot statistics or to the split spot statistics.
			ArrayList groups = m_NipFov.Groups;
			foreach(ArrayList group in groups)
			{
				// Only groups of zero or one spot contribute.
				if(group.Count >= 2) continue;

				foreach(NipSpot spot in group)
				{
					float spotIntensity = (float)spot.GetIntensityBS();
					channelIndex = spot.m_ChannelIndex;
					spotArea = (int)spot.GetArea();

					// The per-channel arrays have four entries, so channel indices must be 0 to 3.
					// An area below 9 (6 for channel 3) counts as a core spot.
					if(spotArea < spotRestrCharacter[channelIndex])
					{
						// Update the running mean and increment the spot count.
						float coreMeanTemp = core_mean[channelIndex];
						float coreCountTemp = core_count[channelIndex];

						// Running mean: old + (x - old) / (n + 1). Example: a mean of 10 over 2
						// spots plus a new 16 gives 10 + 6 / 3 = 12.
						core_mean[channelIndex] = (coreCountTemp != 0) ? (float)((spotIntensity - (double)coreMeanTemp) / (coreCountTemp + 1) + coreMeanTemp) : spotIntensity;
						core_count[channelIndex] = core_count[channelIndex] + 1;
					}
					else
					{
						// Update the running mean and increment the spot count.
						float splitMeanTemp = split_mean[channelIndex];
						float splitCountTemp = split_count[channelIndex];

						split_mean[channelIndex] = (splitCountTemp != 0) ? (float)((spotIntensity - (double)splitMeanTemp) / (splitCountTemp + 1) + splitMeanTemp) : spotIntensity;
						split_count[channelIndex] = split_count[channelIndex] + 1;
					}
				}
			}

			// STEP 2 - DETERMINE THE SPECKLE FILTER THRESHOLD

			for(ichk = itemFixedCount; ichk-- != 0; )
			{
				if((int)core_count[ichk] > SpotAreaMin)
				{
					double newintmin = core_mean[ichk] * (double)1.2f;
					float crat = intensityMaxima[ichk];

					// The new minimum is 1.2 x the core mean, capped per channel. A core mean of
					// 90 gives 108, which is capped to 100.
					m_SpotIntensityMin[ichk] = newintmin < crat ?
						(float)newintmin : crat;
				}
			}

			return true;
		}


		/// <summary>
		/// Both arctangents lie within ±90 degrees, so the raw difference is 0 to 180, and the
		/// folding below maps it onto 0 to 90.
		/// </summary>
		private float CalcAxialDeflection(NipSpot spotA, NipSpot spotB, NipRepInfo repInfo)
		{
			//========================================================//
			//	Calculate the angle between a spot pair and the
			//  regression line of the reporter.
			//========================================================//

			double distanceBetween;
			double localSlope;
			double globalSlope;

			// The slope of line formed by this spot pair is simply the ratio between
			// the distance difference in y matched to the distance difference in x.
			localSlope = CalcSlope(spotA, spotB);
			globalSlope = repInfo.m_RegressionSlope;

			// That allows us to get the angle of elevation by taking 
			// the inverse of the tangent function of the slope.
			localSlope = Math.Atan(localSlope);
			globalSlope = Math.Atan(globalSlope);

			// Calculate the angle between this spot pair and the reporter group linear regression
			// in degrees.
			distanceBetween = Math.Abs(localSlope - globalSlope) * m_DegreesPerRadian;

			// Fold the angle into the range of 0 to 90 degrees.
			if (distanceBetween > 180.0) distanceBetween -= 180.0f;
			// Example: 120 becomes -60, which the next line turns into 60.
			if (distanceBetween > 90.0) distanceBetween -= 180.0f;
			if (distanceBetween < 0.0) distanceBetween *= -1.0f;

			return (float)distanceBetween;
		}


		/// <summary>
		/// Compares the pair direction with the fixed reporter orientation in degrees. Example: a
		/// pair at 85 against orientation 270 gives 185, which folds to 5.
		/// </summary>
		private float CalcAxialDeflection(NipSpot spotA, NipSpot spotB)
		{
			double distanceBetween;
			double localSlope;

			localSlope = CalcSlope(spotA, spotB);
			localSlope = Math.Atan(localSlope);
			distanceBetween = Math.Abs((m_DegreesPerRadian * localSlope) - m_Nip.m_Settings.m_ReporterOrientationBasic);
			if (distanceBetween > 180.0f) distanceBetween -= 180.0f;
			if (distanceBetween > 90.0f) distanceBetween -= 180.0f;
			if (distanceBetween < 0.0f) distanceBetween *= -1.0f;

			return (float)distanceBetween;
		}


		/// <summary>
		/// A vertical pair returns float.MaxValue, whose arctangent is about 90 degrees.
		/// </summary>
		private float CalcSlope(NipSpot spotA, NipSpot spotB)
		{
			float dX;
			float dY;
			double Xb = spotB.GetCentroidX();
			double Xa = spotA.GetCentroidX();
			dX = (float)(Xb - Xa);

			double Yb = spotB.GetCentroidY();
			double Ya = spotA.GetCentroidY();
			dY = (float)(Yb - Ya);

			// Check for a vertical case and immediately return;
			if (dX == 0.0f) return float.MaxValue;

			// Return regular case.
			return (float)((double)dY / dX);
		}


		/// <summary>
		/// Finds spots whose removal leaves an active code. At each level it tries dropping either
		/// spot of the closest adjacent pair. A result is kept only when exactly one of the two
		/// branches succeeds; if both or neither do, the list is emptied. Null means the search
		/// gave up: a pair was wider than the share distance or an index was invalid.
		/// </summary>
		private List<NipSpot> CheckDescendingOneOffCodes(List<NipSpot> codeSpots, int iosls, bool root)
		{
			// Copy this for mutatable purposes.
			List<NipSpot> check = new List<NipSpot>(codeSpots);

			List<NipSpot> miL = null;
			List<NipSpot> moL = null;
			int spotCount;
			int inx;
			List<NipSpot> good = null;
			NipSpot badSpot = null;

			if(root)
			{
				// At root level there must be more spots than a code holds.
				if(codeSpots.Count <= m_Nip.m_Settings.m_NSpotType) return null;
			}
			else
			{
				if(iosls >= 0 && iosls < codeSpots.Count)
				{
					// Remove the candidate speckle
					check.RemoveAt(iosls);
					badSpot = codeSpots[iosls];
				}
				else return null;
			}

			// The spot count only drops by one per level and starts above NSpotType, so this level
			// is always reached.
			if(check.Count == m_Nip.m_Settings.m_NSpotType)
			{
				// The remaining spots form a full code; return the removed spot
				// only if that code is an active one.
				good = new List<NipSpot>();
				inx = NanoImageProcessor.GetUniqueRepIndex(check);
				if(m_ActiveReportIDs[inx] != 0)
				{
					good.Add(badSpot);
				}
			}
			else
			{
				// 1. Find smallest spacing
				inx = IndexOfSmallestLeftSpacing(check);

				// 2. Only spots closer than the share distance are candidates
				float sqrd = check[inx].GetDistanceSquared(check[inx-1]);
				// Only a pair closer than the share distance is treated as one spot split in two.
				double shareDist = m_Nip.m_Settings.m_SpotShareDist;
				if(sqrd < shareDist * shareDist)
				{
					// Get left
					miL = CheckDescendingOneOffCodes(check, inx - 1, false);
					// Get right
					moL = CheckDescendingOneOffCodes(check, inx, false);
				}
				else
				{
					return null;
				}

				if(miL != null && moL != null)
				{
					spotCount = 0;
					if(miL.Count > 0)++spotCount;
					if(moL.Count > 0)++spotCount;
					good = miL;
					miL.AddRange(moL);
					if(badSpot != null) miL.Add(badSpot);
					if(spotCount != 1) miL.Clear();

					return good;
				}
				return null;
			}

			return good;
		}


		/// <summary>
		/// Drops one spot of the closest pair when exactly one of the two removals gives an active
		/// code, and when that position matches firstOneOffIndex (or firstOneOffIndex is -1,
		/// meaning any position). The code string must have one character per spot and the reporter
		/// at least two spots.
		/// </summary>
		private bool CheckOneOffCodes(NipRep rep, int firstOneOffIndex)
		{
			SortedList existingCodes = m_Nip.m_ReporterCodes;
			if(existingCodes == null)
				return true;
			if(existingCodes.Count == 0)
				return true;

			// Take the rejected code, remove one of the two closest spots
			// and see whether the rest matches an active code.
			string rejCode = rep.GetCode();
			string cd;
			string cdb;
			string newCode = null;
			int spot;
			NipRep replace;
			List<NipSpot> spotList = rep.GetSpots();
			int spaceFirst = 0;
			int iosls = IndexOfSmallestLeftSpacing(spotList);
			int overlap = 0;

			cdb = rejCode.Remove(iosls, 1);
			if(m_ActiveReportIDs[NanoImageProcessor.GetUniqueRepIndex(cdb)] != 0)
			{
				overlap = 1;
				spaceFirst = iosls;
				newCode = cdb;
			}
			cd = rejCode.Remove(iosls - 1, 1);
			if(m_ActiveReportIDs[NanoImageProcessor.GetUniqueRepIndex(cd)] != 0)
			{
				overlap += 1;
				spaceFirst = iosls - 1;
				newCode = cd;
			}

			if(overlap == 1 && (spaceFirst == firstOneOffIndex || firstOneOffIndex == -1))
			{
				// Chop it out!
				List<NipSpot> codeSpots = rep.GetSpots();

				List<NipSpot> holdGroup = new List<NipSpot>();
				NipSpot rejSpot = codeSpots[spaceFirst];
				holdGroup.Add(rejSpot);

				replace = ConvertToReporter(holdGroup);
				replace.SetClassID(-17);
				ArchiveReporter(replace);

				// Okay now pull it out!
				codeSpots.RemoveAt(spaceFirst);

				List<NipSpot> captureGroup = new List<NipSpot>(codeSpots.Count);

				// Set the group container to this new group.
				for(spot = 0; spot < codeSpots.Count; spot++)
				{
					captureGroup.Add(codeSpots[spot]);
				}

				rep.SetSpots(captureGroup);
				rep.SetCode(newCode);

				if(m_GroupRecoveredsSeparately)
				{
					rep.SetClassID(2);
				}
				else
				{
					rep.SetClassID(1);
				}
			}
			return true;
		}


		/// <summary>
		/// Tests are applied in a fixed order and the first failing one sets the class. The
		/// reporter must hold at least one spot.
		/// </summary>
		private bool ClassifyReporter(NipRep rep)
		{
			//============ Variable declarations ============================//

			int spotCount;
			int spotIndex;

			m_RepInfo.Clear();
			m_RepInfo.m_Rep = rep;

			List<NipSpot> spots = rep.GetSpots();
			spotCount = spots.Count;

			// A single spot never forms a reporter.
			if(spotCount == 1)
			{
				rep.SetClassID(-16);
				return true;
			}

			//============ Test result counters ==========//
			int blobSpotCount = 0;
			int spacingErrorCount = 0;
			int sharedSpotCount = 0;
			int largeAngleCount = 0;
			int clippedSpotCount = 0;
			int speckleSpotCount = 0;
			int fiducialSpotCount = 0;
			int nonLinearCount = 0;
			bool hasSpsfSpot = false;
			bool hasSplitSpot = false;
			bool hasBrightSpeckle = false;
			bool hasClusteredSpot = false;

			// Shorthand variables
			float spotShareDist = m_Nip.m_Settings.m_SpotShareDist;
			float spotToSpotAngleMax = m_SpotToSpotAngleMax;
			float spotToSpotMin = m_Nip.m_Settings.m_SpotToSpotMin;
			float spotToSpotMax = m_Nip.m_Settings.m_SpotToSpotMax;
			float spotToLinRegMax = m_Nip.m_Settings.m_SpotToLinRegMax;

			// Holders to restore the thresholds changed by enhanced signal quality control.
			float savedAngleMax = 0.0f;
			float savedSpotToSpotMin = 0.0f;

			float dSpotDistSqLast;


			//============ Head to tail distance ===============//
			NipSpot spotHead = spots[0];
			// Head-to-tail distance stays squared; the thresholds are squared before comparing.
			NipSpot spotTail = spots[spotCount - 1];
			float dSpotDistSq_head_tail = spotHead.GetDistanceSquared(spotTail);


			// Well stretched reporters of the expected spot count get relaxed thresholds.
			if(m_Nip.m_Settings.m_FavorWellStretchedReps && spotCount == m_Nip.m_Settings.m_NSpotType)
			{
				// Example: expected length 14.35, measured 13.2, deviation 1.15 < 1.5, so spacing,
				// share-distance and line-distance limits are relaxed.
				float lengthDeviation = Math.Abs((float)Math.Sqrt(dSpotDistSq_head_tail) - m_RepLenExp);
				if(lengthDeviation < m_RepLenVarExp)
				{
					spotToSpotMin = (float)(spotToSpotMin * (double)0.9f);
					spotToSpotMax = spotToSpotMax * 1.1f;
					spotShareDist = (float)(spotShareDist * (double)0.9f);
					spotToLinRegMax = spotToLinRegMax * 1.2f;
				}
			}

			// The share distance must stay below the minimum spot-to-spot distance.
			if(spotShareDist >= spotToSpotMin)
			{
				// Keeping the share distance just below the minimum spacing makes every shared
				// pair also a "too close" pair.
				double bracket = spotToSpotMin - (double)0.001f;
				spotShareDist = bracket < 0.0 ? 0.0f : (float)bracket;
			}

			// Calculate the regression line of the reporter; the slope is needed
			// for the axial deflection calculation performed later.
			if(DetermineReporterRegression(m_RepInfo) == false)
			{
				return false;
			}

			if(m_Nip.m_Settings.m_LogNonLinearReps)
			{
				m_Nip.LogString(String.Format("NanoReporterFilter::DetermineReporterRegression - Slope = {0}",m_RepInfo.m_RegressionSlope));
			}


			//============ Gather the test data =======================//

			for(spotIndex = 1; spotIndex - 1 < spotCount; spotIndex++)
			{
				// spotIndex runs one ahead: the pair is spots[spotIndex - 1] and spots[spotIndex],
				// which is also the index into the ESQC scalars.
				NipSpot currSpot = spots[spotIndex - 1];

				if(currSpot.m_ClassID == 20) hasSpsfSpot = true;
				if(NanoSpotGrouper.FLAG_SPLIT_SPOTS)
				{
					if(currSpot.m_ClassID == 2) hasSplitSpot = true;
				}
				if(NanoSpotGrouper.FLAG_BRIGHT_SPECKLES)
				{
					if(currSpot.m_ClassID == 3) hasBrightSpeckle = true;
				}
				if(NanoSpotGrouper.FLAG_CLUSTERED_GROUPS)
				{
					if(currSpot.m_ClassID == 4) hasClusteredSpot = true;
				}

				int spotClass = currSpot.m_ClassID;
				if(spotClass == -3) clippedSpotCount += 1;
				if(spotClass == -4) speckleSpotCount += 1;
				if(spotClass == -10) fiducialSpotCount += 1;

				// Spots much brighter than the background look like blobs.
				uint blobThreshold = (uint)m_BlobBackgroundThresholds[currSpot.m_ChannelIndex];
				// The threshold is truncated to a whole number. It is compared with the gap
				// between the raw and background-subtracted intensity.
				if(currSpot.GetIntensity() - currSpot.GetIntensityBS() > blobThreshold)
				{
					blobSpotCount += 1;
				}

				if(spotIndex < spotCount)
				{
					NipSpot nextSpot = spots[spotIndex];

					dSpotDistSqLast = currSpot.GetDistanceSquared(nextSpot);
					if(m_ESQC)
					{
						// ESQC tightens the thresholds for this pair only and restores them after
						// the tests.
						savedAngleMax = spotToSpotAngleMax;
						savedSpotToSpotMin = spotToSpotMin;
						if(m_Nip.m_Settings.m_NSpotType == 7 && spotCount == 7)
						{
							float scalar = m_ESSpotToSpotScalars[spotIndex];
							m_AC = scalar;
							double scalarSq = (double)scalar * scalar;
							spotToSpotMin = (float)(spotToSpotMin * scalarSq);
							// Widens the allowed angle toward 90. With scalar 0.521 the square is
							// 0.2714, giving (90 - 33.4248) x 0.7286 + 33.4248 ≈ 74.6 degrees.
							spotToSpotAngleMax = (float)((90.0 - spotToSpotAngleMax) * (1.0 - scalarSq) + spotToSpotAngleMax);
						}
					}

					if(dSpotDistSqLast < (double)spotToSpotMin * spotToSpotMin)
					{
						// Spots too close together.
						spacingErrorCount = spacingErrorCount + 1;
						if(dSpotDistSqLast < (double)spotShareDist * spotShareDist)
						{
							sharedSpotCount = sharedSpotCount + 1;
						}
					}
					else if(dSpotDistSqLast > (double)spotToSpotMax * spotToSpotMax)
					{
						// Spots too far apart.
						spacingErrorCount = spacingErrorCount + 1;
					}
					else
					{
						// The angle is tested only for pairs whose spacing is within limits.
						float axiD = CalcAxialDeflection(currSpot, nextSpot, m_RepInfo);
						if(axiD > spotToSpotAngleMax)
						{
							largeAngleCount = largeAngleCount + 1;
							if(m_Nip.m_Settings.m_LogLargeAngleReps && largeAngleCount == 1)
							{
								m_Nip.LogString(String.Format("LargeAngle:,{0},{1},m=,{2}",rep.GetCode(),spotCount,axiD));
							}
						}
					}

					if(m_ESQC)
					{
						spotToSpotAngleMax = savedAngleMax;
						spotToSpotMin = savedSpotToSpotMin;
					}
				}
			}

			float distleR = m_RepInfo.m_DistToRegMax;
			if(distleR > spotToLinRegMax)
			{
				nonLinearCount = 1;
				if(m_Nip.m_Settings.m_LogNonLinearReps == true)
				{
					m_Nip.LogString(String.Format("NonLinearCount:,{0},{1},Dist2Reg=,{2}",rep.GetCode(),spotCount,distleR));
				}
			}


			// Sets the group to be "good" until proven differently
			if(rep.GetClassID() < 1)
			{
				// A class already above zero, such as one set by recovery, is kept unless a test
				// below overrides it.
				rep.SetClassID(1);
			}

			// ITERATE THROUGH ALL THE TESTS NOW THAT WE'VE GATHERED
			// ALL THE NECESSARY INFORMATION FOR CLASSIFYING
			// THIS REPORTER
		    do
			{
				if (hasSpsfSpot)
				{
					rep.SetClassID(-20);
					break;
				}
				if (NanoSpotGrouper.FLAG_SPLIT_SPOTS && hasSplitSpot)
				{
					rep.SetClassID(3);
					break;
				}
				if (NanoSpotGrouper.FLAG_CLUSTERED_GROUPS && hasClusteredSpot)
				{
					rep.SetClassID(3);
					break;
				}

				// Groups holding blob spots are rejected.
                if(blobSpotCount != 0)
				{
					rep.SetClassID(-3);
					break;
				}

				// Reporters that are too short are unstretched.
				double lengthThres = m_RepLenUnstretchedThres;
				if(dSpotDistSq_head_tail < (lengthThres * lengthThres))
				{
					rep.SetClassID(-5);
					break;
				}

				// Reporters that are a little too short are under-stretched.
				lengthThres = m_RepLenUnderStretchedThres;
				if(dSpotDistSq_head_tail < (lengthThres * lengthThres))
				{
					rep.SetClassID(-6);
					break;
				}

				if(fiducialSpotCount != 0)
				{
					rep.SetClassID(-11);
					break;
				}

				if(clippedSpotCount == spotCount)
				{
					rep.SetClassID(-1);
					break;
				}

				if(speckleSpotCount == spotCount)
				{
					rep.SetClassID(-4);
					break;
				}

				// Spot spacing errors.
				if(spacingErrorCount != 0)
				{
					int nsp;
					nsp = m_Nip.m_Settings.m_NSpotType;
					// Example with NSpotType 7: 8 spots whose only error is one shared pair give
					// -8; 9 spots with two shared pairs give -7.
					if(spotCount == nsp)
					{
						rep.SetClassID(-14);
					}
					else if(spotCount > nsp + 1)
					{
						rep.SetClassID(-19);
					}
					else
					{
						rep.SetClassID(-1);
					}

					// All spacing errors come from shared spots that account for the extra spots.
					if(sharedSpotCount != 0)
					{
						if(spacingErrorCount == sharedSpotCount && m_Nip.m_Settings.m_NSpotType + sharedSpotCount == spotCount)
						{
							rep.SetClassID(sharedSpotCount == 1 ? -8 : -7);
						}
					}

					break;
				}

				if(spotCount != m_Nip.m_Settings.m_NSpotType)
				{
					rep.SetClassID(-12);
					break;
				}

				if(largeAngleCount != 0)
				{
					rep.SetClassID(-14);
					break;
				}

				if(nonLinearCount != 0)
				{
					rep.SetClassID(-14);
					break;
				}

				if(NanoSpotGrouper.FLAG_BRIGHT_SPECKLES && hasBrightSpeckle)
               {				
					rep.SetClassID(3);
					break;
				}	
			}while(false);	

			// Rejected groups that run diagonally to the reporter orientation are labeled as such.
			if(m_Nip.m_Settings.m_ClassifyAngledGroups > 0 && spotCount > 4 && rep.GetClassID() < 1)
			{
				NipSpot firstSpot;
				NipSpot lastSpot;

				firstSpot = spots[0];
				lastSpot = spots[spotCount - 1];

				float xDist = (float)Math.Abs(firstSpot.GetCentroidX() - lastSpot.GetCentroidX());
				float yDist = (float)Math.Abs(firstSpot.GetCentroidY() - lastSpot.GetCentroidY());

				switch(m_Nip.m_Settings.m_ReporterOrientationBasic)
				{
					case 270:
					//falls through
					case 90:
						// Uses the spacing setting directly, so the fallback spacing from
						// ApplyAlgorithmOptions does not apply. With 2.05, a sideways drift above
						// 4.1 marks the group -18.
						if(xDist > (m_Nip.m_Settings.m_SpotToSpotExp * 2.0))
						{
							rep.SetClassID(-18);
						}
						break;
					default:
						if(yDist > (m_Nip.m_Settings.m_SpotToSpotExp * 2.0))
						{
							rep.SetClassID(-18);
						}
						break;
				}
			}

			return true;
		}


		private NipRep ConvertToReporter(IList spots)
		{
			// m_CodeBuilder is shared by every call, so conversions must not overlap. Its length
			// is set to the spot count and every character is overwritten.
			int spotCount = spots.Count;

			int spotIndex;
			List<NipSpot> newGroup = new List<NipSpot>(spotCount);
			NipSpot spot;

			// The code string holds one character per spot.
			m_CodeBuilder.Length = spotCount;

			for (spotIndex = 0; spotIndex < spotCount; spotIndex++)
			{
				// Load the case this spot object.
				spot = (NipSpot)spots[spotIndex];

				// Add to the collection.
				newGroup.Add(spot);

				// Store the code for this spot in the string.
				m_CodeBuilder[spotIndex] = (char)m_ChannelToCodeMap[spot.m_ChannelIndex];
			}

			// Allocate the Reporter object.
			NipRep cp = new NipRep();
			cp.SetCode(m_CodeBuilder.ToString());
			cp.SetSpots(newGroup);
			return cp;
		}


		/// <summary>
		/// Same result as the fiducial path in FilterGroups.
		/// </summary>
		private NipRep ConvertToFiducial(NipSpot[] fidSpots)
		{
			NipRep rep = ConvertToReporter(fidSpots);
			rep.SetClassID(-2);
			return rep;
		}


		private bool DetermineReporterRegression(NipRepInfo repInfo)
		{
			float lrdx, lpop;
			int spotIndex;
			int spcnt;
			// True for any orientation not a multiple of 180, e.g. 90, 270 or 45.
			bool switchRepSoft = m_Nip.m_Settings.m_ReporterOrientationBasic % 180 != 0;
			NipSpot spot;

			List<NipSpot> spots = repInfo.m_Rep.GetSpots();
			spcnt = spots.Count;

			if (spcnt < 2)
			{
				// With fewer than two spots the slope and residual fields keep their cleared
				// values.
				return true;
			}

			m_LinReg.ResetAddIndex();
			for(spotIndex = 0; spotIndex < spcnt; spotIndex++)
			{
				spot = spots[spotIndex];

				// For vertical reporters the axes are swapped so that the regression
				// runs along the reporter.
				if (switchRepSoft)
				{
					m_LinReg.Add(spot.GetCentroidY(), spot.GetCentroidX());
				}
				else
				{
					m_LinReg.Add(spot.GetCentroidX(), spot.GetCentroidY());
				}
			}

			m_LinReg.Evaluate(spcnt);

			// Temporary holder for regression slope findings
			lpop = (float)m_LinReg.Result.Slope;

			// Switch the slope back to the image orientation.
			if(switchRepSoft)
			{
				if(lpop != 0f)
				{
					// The regression ran with the axes swapped, so the image slope is the
					// reciprocal. A zero swapped slope is a vertical line, reported as
					// float.MaxValue.
					lpop = (float)(1.0 / lpop);
				}
				else
				{
					lpop = float.MaxValue;
				}
			}

			repInfo.m_RegressionSlope = lpop;

			// Sum of squared residuals.
			float windstat = 0.0f;

			// Maximum distance to the regression line.
			lrdx = 0.0f;

			// For swapped axes the residuals are measured along the swapped axis. Example:
			// residuals 1 and 2 give a maximum of 2 and a mean square of (1 + 4) / 2 = 2.5.
			for(spotIndex = 0; spotIndex < spcnt; spotIndex++)
			{
				float xab = (float)Math.Abs(m_LinReg.DataPoints[spotIndex].Residual);
				if(xab > lrdx)
				{
					lrdx = xab;
				}

				double distsq = xab;
				windstat = (float)(distsq * distsq + windstat);
			}

			// Mean squared residual of this reporter.
			repInfo.m_RegressionCoeff = (float)((double)windstat / (float)spcnt);
			repInfo.m_DistToRegMax = lrdx;

			return true;
		}


		/// <summary>
		/// The boundary is the intersection of the per-channel spot boxes, assuming four channels
		/// and non-negative coordinates. A channel with no spots keeps min MaxValue and max 0,
		/// which empties the box, so every valid reporter is then set to -4. Only the first spot of
		/// each reporter is tested.
		/// </summary>
		private bool DiscardRepsBeyondTheAllColorBoundary()
		{
			// The all-color boundary is the rectangle in which spots of every channel were found.
			// Reporters whose first spot lies outside this rectangle are discarded.
			int channelIndex;
			float minX, minY;
			float maxX;
			float maxY;
			float tempx, tempy;
			float minA;
			double areaAdj;

			float[] minXs = new float[4];	// [ChannelIndex]
			float[] minYs = new float[4];	// [ChannelIndex]
			float[] maxXs = new float[4];	// [ChannelIndex]
			float[] maxYs = new float[4];	// [ChannelIndex]

			channelIndex = 4;
			do
			{
				--channelIndex;
				minXs[channelIndex] = float.MaxValue;
				minYs[channelIndex] = float.MaxValue;
			}
			while(channelIndex!=0);

			foreach(NipRep currRep in m_NipFov.Reporters)
			{
				foreach(NipSpot currSpot in currRep.GetSpots())
				{
					NipSpot spot = currSpot;
					channelIndex = spot.m_ChannelIndex;

					tempx = spot.GetCentroidX();
					tempy = spot.GetCentroidY();
					if(tempx < minXs[channelIndex])
					{
						minXs[channelIndex] = tempx;
					}
					if(tempy < minYs[channelIndex])
					{
						minYs[channelIndex] = tempy;
					}
					if(tempx > maxXs[channelIndex])
					{
						maxXs[channelIndex] = tempx;
					}
					if(tempy > maxYs[channelIndex])
					{
						maxYs[channelIndex] = tempy;
					}
				}
			}

			// The intersection takes the largest minimum and the smallest maximum across channels.
			minX = minXs[0];
			minY = minYs[0];
			maxX = maxXs[0];
			maxY = maxYs[0];

			channelIndex = 4;
			do
			{
				--channelIndex;

				float qof = minXs[channelIndex];
				if(qof > minX)
				{
					minX = qof;
				}

				qof = minYs[channelIndex];
				if (qof > minY)
				{
					minY = qof;
				}

				qof = maxXs[channelIndex];
				if (qof < maxX)
				{
					maxX = qof;
				}

				qof = maxYs[channelIndex];
				if (qof < maxY)
				{
					maxY = qof;
				}
			}
			while(channelIndex != 0);

			// Logging data keeper.
			m_Nip.LogString(String.Format("AllColor,{0},{1},xy_min", minX, minY));
			m_Nip.LogString(String.Format("AllColor,{0},{1},xy_max", maxX, maxY));

			// All-color area is a rectangle now so just keep track of height, width.
			minA = (maxY - minY) * (maxX - minX);
			areaAdj = (float)m_NipFov.Width;
			float fovArea = (float)((float)m_NipFov.Height * areaAdj);

			m_Nip.LogString(String.Format("AllColorArea,{0},percent non-clipping", minA / fovArea));

			foreach(NipRep currRep in m_NipFov.Reporters)
			{
				if(currRep.GetClassID() > 0)
				{
					NipSpot spot;
					spot = currRep.GetSpot(0);
					tempx = spot.GetCentroidX();
					tempy = spot.GetCentroidY();
					if(tempx < minX || tempy < minY || tempx > maxX || tempy > maxY)
					{
						currRep.SetClassID(-4);
					}
				}
			}
			return true;

		}


		/// <summary>
		/// Reporter length is the head-to-tail distance. Only valid reporters contribute. If there
		/// are no reporters at all, the settings values are left untouched. The settings arrays
		/// need one entry per channel.
		/// </summary>
		private bool EvaluateReporterIntensities()
		{
			int rep;
			int channel;
			List<NipSpot> spots;
			int spotCount;
			int spot;
			IncStat[] statsL;
			int channels = m_NipFov.Channels.Count;
			int reporters = m_NipFov.Reporters.Count;
			IncStat lengthStats = new IncStat();

			// One intensity statistic per channel.
			statsL = new IncStat[channels];
			for(channel = 0; channel < channels; channel++)
			{
				statsL[channel] = new IncStat();
			}

			// Gather the background subtracted intensities and lengths of all valid reporters.
			if(reporters > 0)
			{
				for(rep = 0; rep < reporters; rep++)
				{
					NipRep aReporter = (NipRep)m_NipFov.Reporters[rep];
					if(aReporter.GetClassID() > 0)
					{
						spots = aReporter.GetSpots();
						spotCount = spots.Count;
						NipSpot spot1 = spots[0];
						NipSpot otherSpot = spots[spotCount - 1];
						double reporterLength = Math.Sqrt(spot1.GetDistanceSquared(otherSpot));
						lengthStats.Include(reporterLength);
						for(spot = 0; spot < spotCount; spot++)
						{
							NipSpot spot1j = spots[spot];
							double obs = spot1j.GetIntensityBS();
							statsL[spot1j.m_ChannelIndex].Include(obs);
						}
					}
				}

				// Set the results of this calculation in the NIP object
				for (channel = 0; channel < channels; channel++)
				{
					m_Nip.m_Settings.m_ReporterIntensityAvgObs[channel] = (float)statsL[channel].ToAvg();
					m_Nip.m_Settings.m_ReporterIntensityStdObs[channel] = (float)statsL[channel].ToStd();
				}
				m_Nip.m_Settings.m_ReporterLengthAvgObs = (float)lengthStats.ToAvg();
				m_Nip.m_Settings.m_ReporterLengthStdObs = (float)lengthStats.ToStd();
			}


			return true;
		}


		/// <summary>
		/// Walks groups and spots from the end, so RemoveAt never shifts an entry not yet visited.
		/// </summary>
		private bool FilterSpecklesFromGroups()
		{
			//============================================================//
			//	This method removes speckles from the spot groups: spots
			// whose background subtracted intensity is below the minimum
			// spot intensity of their channel.
			//============================================================//

			int groupIndex;
			int channelIndex;

			ArrayList groups = m_NipFov.Groups;

			groupIndex = groups.Count;
			if(groupIndex != 0)
			{
				do
				{
					groupIndex = groupIndex - 1;

					ArrayList group;
					int spotCount;
					group = (ArrayList)groups[groupIndex];
					spotCount = group.Count;
					if(spotCount != 0)
					{
						do
						{
							spotCount = spotCount - 1;
							NipSpot spot = (NipSpot)group[spotCount];
							float intensity = (float)spot.GetIntensityBS();
							channelIndex = spot.m_ChannelIndex;

							if(intensity < m_SpotIntensityMin[channelIndex])
							{
								spot.m_ClassID = -4;
								group.RemoveAt(spotCount);
							}
						}
						while(spotCount != 0);
					}

					// A group left empty is removed by moving the last group into its place.
					if(group.Count == 0)
					{
						// The last group has already been visited, so moving it into this slot
						// skips nothing; group order is not kept.
						groups[groupIndex] = groups[groups.Count - 1];
 						groups.RemoveAt(groups.Count - 1);
					}
				}
				while(groupIndex != 0);
			}

			return true;
		}


		/// <summary>
		/// Returns the index of the right spot of the closest adjacent pair, or -1 for fewer than
		/// two spots. On ties the first pair wins. Example: spacings 3, 1, 1 give 2.
		/// </summary>
		private int IndexOfSmallestLeftSpacing(List<NipSpot> spots)
		{
			int smallestIndex = -1;
			float smallestDistance = float.MaxValue;
			int x;
			for (x = 1; x < spots.Count; )
			{
				float distance, distanceSquared;
				NipSpot leftSpot, rightSpot;

				leftSpot = spots[x - 1];
				rightSpot = spots[x++];
				distanceSquared = leftSpot.GetDistanceSquared(rightSpot);
				distance = (float)Math.Sqrt((double)distanceSquared);

				if(distance < smallestDistance)
				{
					smallestDistance = distance;
					smallestIndex = x - 1;
				}
			}
			return smallestIndex;
		}


		/// <summary>
		/// Marks codes in m_ActiveReportIDs and never clears it, so marks accumulate over calls.
		/// With no codes the table stays all zero and no recovery can succeed.
		/// </summary>
		private bool ReadStandardRlf()
		{
			SortedList existingCodes = m_Nip.m_ReporterCodes;
			if(existingCodes == null)
				return true;
			if(existingCodes.Count == 0)
				return true;

			// Mark every known reporter code as active.
			string rejCode;

			foreach(NanoCode rejCodeCar in existingCodes.Values)
			{
				rejCode = ((NanoCode)rejCodeCar).Code;

				if(m_Nip.m_Settings.m_ReverseRlfCodes)
				{
					rejCode = NanoImageProcessor.Reverse(rejCode);
				}

				int idx = NanoImageProcessor.GetUniqueRepIndex(rejCode);
				m_ActiveReportIDs[idx] = 1;
			}

			return true;
		}



		/// <summary>
		/// Only managed references are released, so a disposing value of false does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				du();
			}
		}



		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

}
