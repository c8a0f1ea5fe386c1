using System;
using System.Linq;
using System.Collections.Generic;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;
using DateFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.DateFilterType;
using TalviTo.Gen3.Services;

namespace WebAppModern
{
	public class SampleList
	{
		public const int MAX_CHANNELS = 12;
		public List<Sample> SampleItems = new List<Sample>();

		/// <summary>
		/// Highest LaneID among the samples, or 0 when there are none. For example, lanes 1, 3 and
		/// 7 give 7.
		/// </summary>
		public int MaxChannel
		{
			get
			{
				int max = 0;
				if (SampleItems.Count > 0)
				{
					max = SampleItems.Max(inner => inner.LaneID);
				}
				return max;
			}
		}

		/// <summary>
		/// Get the list of samples that go in the selected run. It is a good idea to check for null.
		/// </summary>
		/// <returns>A list of samples, or null if nothing was available.</returns>
		public List<Sample> LoadFromSelectedRun(Run SelectedRun)
		{
			if (SelectedRun.SampleList != null)
			{
				// get any RCC and MTX for the samples
				if (!string.IsNullOrEmpty(SelectedRun.Name))
				{
					// Runs only with a run name. Otherwise samples keep whatever RCCFile and
					// MTXFile they already had.
					SampleFile[] rcc = ServiceLocator.Instance.Database.GetFilesByFilter(
						FilterType.RunName, SelectedRun.Name, FileType.RCC, DateFilterType.All);
					SampleFile[] mtx = ServiceLocator.Instance.Database.GetFilesByFilter(
						FilterType.RunName, SelectedRun.Name, FileType.MTX, DateFilterType.All);
					if (rcc != null || mtx != null)
					{
						//s is a Sample object from the SelectRun, and the inner lambda is an anonymous inner Func
						foreach (Sample s in SelectedRun.SampleList)
						{
							if (rcc != null)
							{
								// The first file with the sample's ID wins. A sample without a
								// match keeps its previous value.
								SampleFile f = rcc.FirstOrDefault(inner => inner.SampleID == s.ID);
								if (f != null)
								{
									s.RCCFile = f.Name;
								}
							}
							if (mtx != null)
							{
								SampleFile f = mtx.FirstOrDefault(inner => inner.SampleID == s.ID);
								if (f != null)
								{
									s.MTXFile = f.Name;
								}
							}
						}
					}
				}

				foreach (Sample sample in SelectedRun.SampleList)
				{
					// The FOV column class names are set on every sample, shown only when FOV is
					// user defined.
					if (Utility.UserDefinedFOV())
					{
						sample.FOVVisibleClass = "FOVVisible";
						sample.FOVCommentsWidth = "FOVCommentsWidth";
						sample.FOVCommentsColumnWidth = "FOVCommentsColumnWidth";
					}
					else
					{
						sample.FOVVisibleClass = "FOVHidden";
						sample.FOVCommentsWidth = "DefaultCommentsWidth";
						sample.FOVCommentsColumnWidth = "DefaultCommentsColumnWidth";
					}
				}

				// The new list holds the same Sample objects, so the file names and classes set
				// above are also visible through the run.
				return SelectedRun.SampleList.ToList();
			}
			else
			{
				return null;
			}
		}

		protected static SampleAttribute[] GetSampleAttributesForAssay(Assay assay)
		{
			if (assay == null || assay.Attributes == null)
			{
				return null;
			}
			// One SampleAttribute per assay attribute, in the assay's order.
			var sampleAttributes = assay.Attributes.Select((assayAttribute) => { return new SampleAttribute { AttributeInfo = assayAttribute }; });
			return sampleAttributes.ToArray();
		}

		/// <summary>
		/// Create an empty sample for the new run. Initialized with the attributes of the first assay.
		/// </summary>
		public static Sample CreateEmptySample(int laneID)
		{
			//initialize attributes
			Sample s = new Sample {
			   Attributes = GetSampleAttributesForAssay(AssayList.FirstAssay) ,
			   UserInfo = new TalviTo.Gen3.Database.UserAccount { Name = "TalviTo" },
			   LaneID = laneID,
			   FovCount = Utility.DefaultFOV()
			};

			ScanTypeInfo[] scanTypes = ServiceLocator.Instance.Database.GetScanTypes();
			RunList.HandleDBError(false);

			// The first scan type returned is the default for a new sample.
			s.ScanInfo = scanTypes[0];
			return s;
		}

		/// <summary>
		/// Lane ID is ignored because every created sample has one. Attributes, FOV and scan type
		/// are not checked either.
		/// </summary>
		public static bool IsSampleBlank(Sample sample)
		{
			//ignore lane ID
			return string.IsNullOrEmpty(sample.Name) &&
				string.IsNullOrEmpty(sample.Comments) &&
				sample.CodeSetInfo == null;
		}
	}
}
