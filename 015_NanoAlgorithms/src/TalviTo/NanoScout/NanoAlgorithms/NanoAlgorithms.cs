/*
 * Gathers fiducial intensity statistics from a directory of per-FOV dotStats CSV files, and scores
 * image focus with a frequency-domain measure. NanoFidStatsCollector.GatherStats lists the
 * matching files and reads each through NanoResultsFile. It turns every fiducial reporter into a
 * NanoFidRecord, writes the records to a population CSV and feeds them into IncStat accumulators,
 * which yield a NanoFidStats. Path and PopFilePath, plus FovFocusActionList when adjusting focus
 * fields, must be set first; failures return null and leave a message in Error. NanoFreqWindower
 * needs SetWindow before ComputeFreqScore, which copies and edge-smooths an image window, runs a
 * DFT and averages squared magnitudes.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;

using TalviTo.Utilities;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.IO;

namespace TalviTo.NanoScout.NanoAlgorithms
{
	#region NanoFidRecord
	public class NanoFidRecord
	{
		/// <summary>
		/// Per-channel integer intensities, indexed in B, Y, R, G order by GetFovFids rather than
		/// spot order.
		/// </summary>
		private int[]	m_ChnIbs;						
		private int		m_Fov;							
		private int		m_StringIndex;					
		

		
		public NanoFidRecord(int chnCnt)
		{
			m_ChnIbs	= new int[chnCnt];
			m_Fov		= 0;
			m_StringIndex	= 0;
		}
		

		public int[] ChnIbs
		{
			get { return m_ChnIbs; }
			set { m_ChnIbs = value; }
		}
		
		public int Fov
		{
			get { return m_Fov; }
			set { m_Fov = value; }
		}
		
		public int StringIndex
		{
			get { return m_StringIndex; }
			set { m_StringIndex = value; }
		}
	}
	#endregion

	#region NanoFidStats	
	/// <summary>
	/// Result of one GatherStats run; arrays are sized by channel count and stay zero when no
	/// fiducials were found.
	/// </summary>
	public class NanoFidStats
	{
		private double[]	m_ChnIbsAvg;					// Avg channel ibs
		private double[]	m_ChnIbsStd;					// Std channel ibs
		/// <summary>
		/// Average of per-FOV medians, not a median over all fiducials.
		/// </summary>
		private double[]	m_ChnIbsMed;					// Median channel ibs
		private int			m_FidCnt;						// Fid count
		
		
		#region Constructor
		public NanoFidStats(int chnCnt)
		{
			m_ChnIbsAvg	= new double[chnCnt];
			m_ChnIbsStd	= new double[chnCnt];
			m_ChnIbsMed	= new double[chnCnt];
			m_FidCnt	= 0;
		}
		#endregion

		
		#region Accessors
		public double[] ChnIbsAvg
		{
			get { return m_ChnIbsAvg; }
			set { m_ChnIbsAvg = value; }
		}
		
		public double[] ChnIbsStd
		{
			get { return m_ChnIbsStd; }
			set { m_ChnIbsStd = value; }
		}
		
		public double[] ChnIbsMed
		{
			get { return m_ChnIbsMed; }
			set { m_ChnIbsMed = value; }
		}
		
		public int FidCnt
		{
			get { return m_FidCnt; }
			set { m_FidCnt = value; }
		}
		#endregion
	}
	#endregion

	#region NanoFidStatsCollector
	public class NanoFidStatsCollector
	{
		private int					m_ChnCnt;					// Channel count
		private string				m_Error;					// Error message
		private string				m_DotStatsDir;				// dotStats directory path
		private string				m_DotStatsLaneKey;			// dotStats filename lanekey
		private string				m_FidPopFileDst;			// Fiducial file destination
		private bool				m_AdjustFocusFields;		// Adjust focus fields
		private double[]			m_ChnMultipliers;			// Channel adjustment multipliers
		/// <summary>
		/// Maps FOV ID to a NanoFocusAction; IsFocusField looks it up with an int key.
		/// </summary>
		private SortedList			m_FovFocusActionList;		// Per field focus action list
		/// <summary>
		/// Per-channel accumulators over every fiducial value; rebuilt on each GatherStats call.
		/// </summary>
		private IncStat[]			m_ChnStats;					// Channel intensity stats
		/// <summary>
		/// Per-channel accumulators that receive one median per FOV file.
		/// </summary>
		private IncStat[]			m_ChnStatsMed;				// Channel intensity stats
	
		#region Constructor
		public NanoFidStatsCollector()
		{
			m_ChnCnt				= 4;
			m_Error					= null;
			m_DotStatsDir			= null;
			m_DotStatsLaneKey		= null;
			m_FidPopFileDst			= null;
			m_AdjustFocusFields		= false;	
			// One multiplier per spot position, defaulting to 1.0 so that division leaves
			// intensities unchanged.
			m_ChnMultipliers		= new Double[4];
			for (int i = 0; i < 4; i++)
				m_ChnMultipliers[i] = 1.0;
			m_FovFocusActionList	= null;
			m_ChnStats				= null;
			m_ChnStatsMed			= null;
		}
		#endregion
	
		#region Accessors
		public string Path
		{
			get { return m_DotStatsDir; }
			set { m_DotStatsDir = value; }
		}
		
		public string LaneKey
		{
			get { return m_DotStatsLaneKey; }
			set { m_DotStatsLaneKey = value; }
		}

		public string PopFilePath
		{
			get { return m_FidPopFileDst; }
			set { m_FidPopFileDst = value; }
		}

		public string Error
		{
			get { return m_Error; }
			set { m_Error = value; }
		}
		
		public double[] ChnMultipliers
		{
			get { return m_ChnMultipliers; }
			set { m_ChnMultipliers = value; }
		}
		
		public SortedList FovFocusActionList
		{
			get { return m_FovFocusActionList; }
			set { m_FovFocusActionList = value; }
		}
		#endregion
		
		#region GatherStats
		/// <summary>
		/// Checks run in order (directory, destination, then the focus list only when adjusting),
		/// each setting Error and returning null. Any exception inside the try becomes an Error
		/// message and a null return. The finally block closes the writer, so a failure partway
		/// still leaves a partly written population file.
		/// </summary>
		public NanoFidStats GatherStats([MarshalAs(UnmanagedType.U1)]bool adjustFocusFields)
		{
			int				i = 0;
			ArrayList		fileList;
			NanoFidStats	fidStats = null;
			StreamWriter	writer = null;

			m_AdjustFocusFields = adjustFocusFields;
			
			if (String.IsNullOrEmpty(m_DotStatsDir)) {
				m_Error = "dotStats directory must be specified";
				return null;
			} 
			if (String.IsNullOrEmpty(m_FidPopFileDst)) {
				m_Error = "fid population file destination must be specified";
				return null;
			}
			
			if (m_AdjustFocusFields) {
				if (m_FovFocusActionList == null || m_FovFocusActionList.Count == 0) {
					m_Error = "focus action list cannot be empty";
					return null;
				}
			}
				
			try { 
				m_ChnStats	= new IncStat[m_ChnCnt];
				m_ChnStatsMed	= new IncStat[m_ChnCnt];
				for (i = 0; i < m_ChnCnt; i++)
				{
					m_ChnStats[i] = new IncStat();
					m_ChnStatsMed[i] = new IncStat();
				}
					
				// dotStats filename convention:
				//			YYYYMMDD_HHMMSS_CCC_FFF_C#_R#_dotStats.csv	
				// 0		YYYYMMDD -> acquire date
				// 1		HHMMSS   -> acquire time
				// 2		CCC		 -> assay check symbol
				// 3		FFF		 -> acquire FOV
				// 4		C#		 -> channel (number of channels varies from one to four as determined by the assay)
				// 5		R#		 -> recipe blue or green, multi recipes possible
				// 6		dotStats -> def
				// 7		.csv		
				
				writer = new StreamWriter(m_FidPopFileDst, false);
				// The header names four intensity columns, matching the fixed channel count of
				// four used by AppendFids.
				string titles = "Fov#,String#,IbsB,IbsY,IbsR,IbsG";
				writer.WriteLine(titles);
				
				fileList = GetFovFiles(m_DotStatsDir, m_DotStatsLaneKey);
				// GetFovFiles has already set Error; the finally block still closes the writer.
				if (fileList == null)
					return null;
				for (int j = 0; j < fileList.Count; j++)
				{
					FileInfo	info = (FileInfo)fileList[j];
					ArrayList	fovFids;
	
					fovFids = GetFovFids(info.FullName);
					if (fovFids == null)
						return null;
					// Each FOV's records are written before being accumulated, so the CSV and the
					// stats cover the same fiducials.
					AppendFids(writer, fovFids);
					IncludeFids(fovFids);
				}
				fidStats				= new NanoFidStats(m_ChnCnt);				
				// Every record adds one value per channel, so channel 0's count equals the
				// fiducial count.
				fidStats.FidCnt			= (int)m_ChnStats[0].ToCnt();
				if (fidStats.FidCnt > 0)
				{
					for (i = 0; i < m_ChnCnt; i++)
					{
						fidStats.ChnIbsAvg[i]	= m_ChnStats[i].ToAvg();
						fidStats.ChnIbsStd[i]	= m_ChnStats[i].ToStd();
						fidStats.ChnIbsMed[i]	= m_ChnStatsMed[i].ToAvg();
					}
				}
			}
			catch (Exception e)
			{
				m_Error = "Fid stat collection failed - "+e.Message;
				return null;
			}
			finally {
				if (writer != null)
				{
					writer.Flush();
					writer.Close();
				}
			}
			
			return fidStats;
		}

		public NanoFidStats GatherStats()
		{
			return GatherStats(false);
		}


		#endregion
		
		#region AppendFids
		/// <summary>
		/// Writes one line per record: FOV, string index, then the channel intensities in B, Y, R,
		/// G order, e.g. "12,3,840,910,0,0".
		/// </summary>
		private void AppendFids(StreamWriter writer, ArrayList fids)
		{
			int	chn		= 0;
			string entry;
			
			foreach (NanoFidRecord fidRec in fids)
			{
				entry = String.Format("{0},{1}", fidRec.Fov, fidRec.StringIndex);
				for (chn = 0; chn < m_ChnCnt; chn++)
				{
					entry += String.Format(",{0}", fidRec.ChnIbs[chn]);
				}
				writer.WriteLine(entry);
			}
		}
		#endregion
		
		#region GetFovFids
		/// <summary>
		/// Returns null with Error set when the file cannot be read. Channels a fiducial has no
		/// spot for stay 0 in its record.
		/// </summary>
		private ArrayList GetFovFids(string filename)
		{
			NanoResultsFile				file;
			ArrayList					fidRecords = new ArrayList();
			ArrayList					chnIDs			= new ArrayList();
			// The list's order fixes the ChnIbs slot for each channel code: B=0, Y=1, R=2, G=3.
			chnIDs.Add(TalviTo.IO.Constants.ChannelCode.B);
			chnIDs.Add(TalviTo.IO.Constants.ChannelCode.Y);
			chnIDs.Add(TalviTo.IO.Constants.ChannelCode.R);
			chnIDs.Add(TalviTo.IO.Constants.ChannelCode.G);
			NanoFOV						fovStruct;
			ArrayList					reporters;
			NanoReporter				reporter;
			int							fovID;
			bool						adjust;

			file = new NanoResultsFile(filename);
			if (file.Read(false) == false) // Dot Stats, not necessary to do valid spectral class check
			{
				m_Error = "Read failed: "+file.GetError();
				return null;
			}
			
			fovStruct		= file.GetFOV();
			reporters		= fovStruct.GetReporters();
			fovID			= fovStruct.GetID();
			adjust			= IsFocusField(fovID);
			foreach (NanoReporter tmpReporter in reporters)
			{
				SortedList	spots;
				NanoSpot	spot;
				int			j;
                int         chnIndex;
				
				reporter		= tmpReporter;
				// Only reporters whose class ID is -2 are kept.
				if (reporter.GetClassID() != -2)	// fiducial reporters only
					continue;
				spots			= reporter.GetSpots();
				NanoFidRecord fidRecord		= new NanoFidRecord(m_ChnCnt);
				fidRecord.Fov				= fovID;
				fidRecord.StringIndex		= reporter.GetID();

				for (j = 0; j < spots.Count; j++)
				{
					spot		= (NanoSpot)spots.GetByIndex(j);
                    // A channel code not in the list gives -1, and indexing ChnIbs with it throws;
                    // GatherStats catches this and reports it through Error.
                    chnIndex    = chnIDs.IndexOf(spot.GetChannelID());
					
					// maintain channel delivery order, first, second, third, fourth
					// in adjusting focus fields, create the adjustment multiplier table
					//	in the order of the channel, not the input values.  This
					//  assumes the user inputs the focus multipliers in the order of the
					//	channels
					if (adjust) {
						double	temp;
						// Spot position j picks the multiplier, so a fifth spot would overrun the
						// four-entry array. Example: intensity 1000 with multiplier 2.5 gives 400
						// after the int cast truncates.
						temp					= spot.GetIntensityBS () / m_ChnMultipliers[j];
						fidRecord.ChnIbs[chnIndex]	= (int)temp;
					} else
						fidRecord.ChnIbs[chnIndex]	= (int)spot.GetIntensityBS();
				}
				fidRecords.Add(fidRecord);
			}
			return fidRecords;
		}
		#endregion
		
		#region GetFovFiles
		/// <summary>
		/// Matches "*dotStats.csv" in the top directory only. A null or empty laneKey keeps every
		/// match; otherwise a file is kept when its name contains the key as a substring.
		/// </summary>
		private ArrayList GetFovFiles(string dir, string laneKey)
		{
			int				i;
			DirectoryInfo	info = new DirectoryInfo(dir);
			ArrayList		list = new ArrayList();
			bool			filter;
			
			filter = !String.IsNullOrEmpty(laneKey);
			
			if (!info.Exists)
			{
				m_Error = "Directory not found";
				return null;
			}
			FileInfo[] files = info.GetFiles("*dotStats.csv");
			for (i = 0; i < files.Length; i++)
			{
				FileInfo file = files[i];
				if (filter == false || file.Name.Contains(laneKey))
					list.Add(file);
			}
			return list;	
		}
		#endregion
		
		#region IncludeFids
		/// <summary>
		/// Feeds every fiducial value into the running per-channel stats, then adds this FOV's
		/// per-channel median to the median accumulators.
		/// </summary>
		private void IncludeFids(ArrayList fids)
		{
			int			fidIndex;
			int			chn;
			int			j;
			int			fidCnt		= fids.Count;
			double		value;
			int			chnIndex;
			double[][]	chnValues	= new Double[m_ChnCnt][];
			for (j = 0; j < m_ChnCnt; j++) {
				chnValues[j] = new Double[fidCnt];
			}				

			for (fidIndex = 0; fidIndex < fidCnt; fidIndex++)
			{
				NanoFidRecord	fidRec			= (NanoFidRecord)fids[fidIndex];

				for (chnIndex = 0; chnIndex < m_ChnCnt; chnIndex++)
				{
					value	= fidRec.ChnIbs[chnIndex];
					m_ChnStats[chnIndex].Include(value);
					chnValues[chnIndex][fidIndex] = value;
				}
			}
			
			// include medians
			if (fidCnt > 0) {
				for (chn = 0; chn < m_ChnCnt; chn++)
				{
					Array.Sort(chnValues[chn]);
					// Index fidCnt/2 is the true middle for odd counts (5 values gives index 2)
					// and the upper middle for even counts (4 values gives index 2).
					m_ChnStatsMed[chn].Include(chnValues[chn][fidCnt/2]);
				}
			}
		}
		#endregion
		
		#region IsFocusField
		/// <summary>
		/// Returns true only when adjustment is enabled and the FOV has an entry whose action is
		/// not NoFocus; FOVs absent from the list are left unadjusted.
		/// </summary>
		private bool IsFocusField(int nFovID)
		{
			if (m_AdjustFocusFields == false)
				return false;
            if (m_FovFocusActionList != null && m_FovFocusActionList.ContainsKey(nFovID))
            {
                return ((TalviTo.IO.Constants.NanoFocusAction)m_FovFocusActionList[nFovID] != TalviTo.IO.Constants.NanoFocusAction.NoFocus);
            }
            return false;
        }
		#endregion
	}
	#endregion

	#region NanoFocalScore
	/// <summary>
	/// Holds a focus score and optional extras; Coord is null when built without a z value.
	/// </summary>
	public class NanoFocalScore
	{
		private ArrayList			m_ROIScores;
		private double				m_AvgIntensity;
		private double				m_Score;
		private NanoCoordinate		m_Coord;
		
		#region Constructor
		public NanoFocalScore(double score, double z)
		{
			m_ROIScores		= null;
			m_AvgIntensity	= 0;
			m_Score			= score;
			m_Coord			= new NanoCoordinate(0, 0, z);
		}
		
		public NanoFocalScore(double score)
		{
			m_ROIScores		= null;
			m_AvgIntensity	= 0;
			m_Score			= score;
			m_Coord			= null;
		}
		#endregion
		
		#region Accessors
		public double AverageIntensity
		{
			get { return m_AvgIntensity; }
			set { m_AvgIntensity = value; }
		}
		
		public double Score
		{
			get { return m_Score; }
			set { m_Score = value; }
		}
		
		public NanoCoordinate Coord
		{
			get { return m_Coord; }
			set { m_Coord = value; }
		}
		
		public ArrayList ROIScores
		{
			get { return m_ROIScores; }
			set { m_ROIScores = value; }
		}
		
		#endregion
	}
	#endregion	
	
	#region NanoDFTFocalScore
	public class NanoDFTFocalScore : NanoFocalScore
	{
		private double	m_CircCorr		= 0;
		
		public NanoDFTFocalScore(double score) : base(score)	{}
		
		#region Accessors
		public double CircularCorrelation
		{
				get { return m_CircCorr; }
				set { m_CircCorr = value; }
		}
		#endregion
	}
	#endregion

	#region NanoROI	
	public class NanoROI                                                                           
	{
		private int m_X;   
		private int m_Y;  
		private int m_H;   
		private int m_W;  

		
		public NanoROI(int x, int y, int h, int w)
		{
			m_X	= x;
			m_Y	= y;
			m_H	= h;
			m_W	= w;
		}

		#region Accessors
		public int X
		{
			set { m_X = value; }
			get { return m_X; }
		}
		
		public int Y
		{
			set { m_Y = value; }
			get { return m_Y; }
		}
		
		public int H
		{
			set { m_H = value; }
			get { return m_H; }
		}
		
		public int W
		{
			set { m_W = value; }
			get { return m_W; }
		}
		#endregion
	}
	#endregion	

	#region NanoListLink
	unsafe class NanoListLink : IDisposable
	{
		public float				m_fValue;
		public NanoListLink		m_Next;
		public NanoListLink		m_Prev;
	
		#region Constructors
		public NanoListLink()
		{
			m_fValue	= 0;
			m_Next	= null;
			m_Prev	= null;
		}
		#endregion
		
		#region Dispose
		/// <summary>
		/// Holds no resources, so disposing only suppresses finalization.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (!disposing)
				return;
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
	#endregion
	
	public class NanoFreqWindower
	{
		/// <summary>
		/// The two 2-channel 32-bit images hold interleaved real/imaginary floats for the DFT input
		/// and output; the 1-channel image receives squared magnitudes.
		/// </summary>
		SafeIplImage			m_DftSrc,
								m_DftDst,
								m_DftDstMagSqr;
		int						m_WindowH,
								m_WindowW;
	
		#region Constructor
		public NanoFreqWindower()
		{
			m_WindowH				= 0;
			m_WindowW				= 0;
			m_DftSrc				= null;
			m_DftDst				= null;
			m_DftDstMagSqr			= null;
		}
		#endregion
		
		#region SetWindow
		/// <summary>
		/// Images are created as width w by height h; ComputeFreqScore copies a window of exactly
		/// this size from the source.
		/// </summary>
		public void SetWindow(int h, int w)
		{
			m_WindowH				= h;
			m_WindowW				= w;
			m_DftSrc				= SafeIplImage.CreateNew(w, h, 32, 2); 
			m_DftDst				= SafeIplImage.CreateNew(w, h, 32, 2);
			m_DftDstMagSqr			= SafeIplImage.CreateNew(w, h, 32, 1);
		}
		#endregion
		
		#region Close
		public void Close()
		{
			m_DftSrc.Close();
			m_DftDst.Close();
			m_DftDstMagSqr.Close();
		}
		#endregion
		
		#region ComputeFreqScore
		/// <summary>
		/// Returns null if the window cannot be extracted. The x and y arguments give the window's
		/// top-left corner in the source image, which must hold 16-bit pixels and extend at least h
		/// by w beyond it.
		/// </summary>
		public NanoFocalScore ComputeFreqScore(NanoImage nImage, int x, int y)
		{
			unsafe 
			{
				SafeIplImage	src			= nImage.IplImagePtr;
				SafeIplImage	window		= m_DftSrc;
				SafeIplImage	freqImage	= m_DftDst;
				SafeIplImage	freqMagSqr	= m_DftDstMagSqr;
				float			*dftPtr;
				float			*magPtr;
				float			real, img;
				int				i, j;
				float			r, mag;
				float			total = 0;
				NanoFocalScore	focalScore;
				
				if (ExtractDFTSourceROI(src, window, x, y) == false)
					return null;
				
				Module1.cvGetOptimalDFTSize(m_WindowW);
				NanoCxCore.DFT (window, freqImage, 2, m_WindowW);
				
				focalScore		= new NanoFocalScore(0);
				dftPtr			= (float*)freqImage.imageData;
				magPtr			= (float*)freqMagSqr.imageData;
				
				for (i = 0; i < m_WindowH; i++)
				{
					for (j = 0; j < m_WindowW; j++)
					{
						real		= *dftPtr++;
						img			= *dftPtr++;
						// Any bin whose real part exceeds 100 is stored in AverageIntensity, with
						// later bins overwriting earlier ones. That bin's real part is then
						// zeroed, so only its imaginary part adds to the total.
						if (real > 100)
						{
							focalScore.AverageIntensity	= real;
							real						= 0;
						}
								
						r			= real;
						mag			= (float)(((double)img * img) + ((double)r * r));
						*magPtr++	= mag;
						total		+= mag;
					}
				}
				
				// The score is the mean squared magnitude over all h*w bins.
				focalScore.Score	= (double)total / (float)(m_WindowH * m_WindowW);
				return focalScore;
			}
		}
		#endregion
		
		
		#region ExtractDFTSourceROI
		private unsafe bool ExtractDFTSourceROI(SafeIplImage src, SafeIplImage dst, int x, int y)
		{
			int			xxx,
						yyy,
						i,
						j;
			int			edgeVal		= 3;
			float		avg;
			float		*dp;


			int			x1 			= x,
						y1 			= y,
						xx,
						yy,
						dh 			= dst.height,
						dw 			= dst.width;
			int			ww			= src.width;
			uint		size		= (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(ushort));

			unsafe 
			{
				// The pointer starts at pixel (x1, y1) in a row-major 16-bit image whose row
				// length is ww.
				ushort 	*src_data 	= (ushort *)src.imageData + (y1 * ww + x1);
				float	*dst_data	= (float *)dst.imageData;

				for (yy = y1; yy < y1 + dh; yy++)
				{
					for (xx = x1; xx < x1 + dw; xx++)
					{
						*dst_data++	= (float)*src_data++;						
						*dst_data++	= 0;
					}
					// Advances by ww - dw, which is the image width minus the dw pixels just
					// copied, landing on the same column in the next row.
					src_data		+= ww - (x1 + dw - x1);
				}
				
				dp						= (float *)dst.imageData;
				for (yyy = 0; yyy < dh; yyy++)
				{
					for (xxx = 0; xxx < dw; xxx++)
					{
						// Adding dw keeps (i + xx) % dw non-negative for i = -3, so the neighbors
						// wrap around. With dw=64 and xxx=0, the averaged columns are 61, 62, 63,
						// 0, 1, 2 and 3.
						xx				= xxx + dw;
						avg				= 0;
						
						for (i = -edgeVal; i <= edgeVal; i++)
							avg			+= (float)*(dp + (((i + xx) % dw  + yyy * dw) * size));
						avg				/= (2 * edgeVal + 1);
						
						*(dp + ((yyy * dw + xxx) * size)) = avg;
						
						// After column 3 the loop jumps to dw-4 and then increments, so only
						// columns 0-3 and dw-3 to dw-1 of each row are smoothed.
						if (xxx == edgeVal)
							xxx 		= dw - edgeVal - 1;
					}
				}

				// The vertical pass repeats the same 7-point wraparound average over the first
				// four and last three rows of each column, working on the output of the horizontal
				// pass.
				for (xxx = 0; xxx < dw; xxx++)
				{
					for (yyy = 0; yyy < dh; yyy++)
					{
						yy				= yyy + dh;
						avg				= 0;
						
						for (j = -edgeVal; j <= edgeVal; j++)
							avg			+= (float)*(dp + (((j + yy) % dh * dw + xxx) * size));
						avg				/= (2 * edgeVal + 1);
						*(dp + ((yyy * dw + xxx) * size)) = avg;
						if (yyy == edgeVal)
							yyy	 		= dh - edgeVal - 1;
					}
				}
			}	
			return true;
		}
		#endregion
	}	
}
