/*
 * Scans one lane by turning a checker scan pattern into a sequence of fields of view (fovs),
 * grouped into blocks, and choosing a focus Z for each. Initialize reads the pattern and builds
 * the stepper. The caller then alternates MoveNext, which creates each fov and opens a new block
 * on a block's first item, with DetermineBestZ, which moves the stage, rough- or auto-focuses, and
 * refits the block's Z plane. Each block's plane is seeded from the previous block, the lane
 * center or a triggered rough focus, then refined by regression over autofocused fovs.
 * FinalizeBlock grades each finished block and can stop the scan after too many empty blocks or a
 * hardware failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.Utilities;

namespace TalviTo.DigitalAnalyzer.SC2
  {
  /// <summary>
  /// Holds per-lane scan state. m_Blocks and the two block pointers only grow or rotate through
  /// MoveNext and are never reset here, so a new lane needs a new instance.
  /// </summary>
  public class SurfaceController
    {
    /// <summary>
    /// Action codes compared with fov.Item.Action: an expose fov takes its Z from the block plane,
    /// and an autofocus (FAF) fov is focused and feeds the plane fit.
    /// </summary>
    private const int           ACTION_EXPOSE = 1;
    private const int           ACTION_FAF    = 2;

    /// <summary>
    /// Both stay null until ReadSPF succeeds, and most public methods dereference m_Stepper, so
    /// Initialize must return true before stepping.
    /// </summary>
    private NanoCheckerStepper  m_Stepper;
    private NanoCheckerBoard    m_Board;

    /// <summary>
    /// Lane chosen by Initialize; supplies the center position and AvgGoodZ, and carries counters
    /// (empty blocks, surface attempts) that persist across blocks.
    /// </summary>
    private LaneModel           m_Model;

    private MainController      m_Controller;

    /// <summary>
    /// m_BlockPrev is null while the lane's first block is current, which SetupZPlane,
    /// DetermineBestZ and UpdateZFocusPlane treat as a special case.
    /// </summary>
    private LaneBlock           m_BlockNow;
    private LaneBlock           m_BlockPrev;

    private List<LaneBlock>     m_Blocks;
    /// <summary>
    /// Autofocused fovs of the current block in focus order; MoveNext clears it when a block starts
    /// so seeding never reaches into the previous block.
    /// </summary>
    private List<LaneFov>       m_FocusFovNow;

    /// <summary>
    /// Cleared by FinalizeBlock on the empty-lane limit or a hardware failure; callers poll it
    /// through ContinueScanning.
    /// </summary>
    private bool                m_ContinueScanning;
    private CartridgeLogger     m_Logger;

    private NanoMVLR            m_MVLR;
    private String              m_Error;
    private ScanErrorType       m_ErrorType;
  
    public SurfaceController (MainController controller)
      {
      m_Controller      = controller;
      m_Stepper         = null;
      m_Logger          = null;
      m_Model           = null;
      m_BlockNow        = null;
      m_BlockPrev       = null;
      m_Blocks          = new List<LaneBlock>();
      m_FocusFovNow     = new List<LaneFov>();
      m_ContinueScanning  = true;

      m_Error           = null;
      m_ErrorType       = ScanErrorType.OK;

      // Single regression helper reused for every full plane fit in EstimatePlane.
      m_MVLR            = new NanoMVLR(3);
      }


    private Settings Settings
      {
      get { return m_Controller.Settings; }
      }

    private FocusController FocusController
      {
      get { return m_Controller.FocusController; }
      }
 
    public LaneBlock BlockNow
      {
      get { return m_BlockNow; }
      }

    public LaneModel LaneNow
      {
      get { return m_Model; }
      }

    public CartridgeLogger Logger
      {
      get { return m_Logger ; }
      set { m_Logger = value ; }
      }

    public NanoCheckerBoard Board
      {
      get { return m_Board; }
      }

    public ScanErrorType ErrorType
      {
      get { return m_ErrorType; }
      }

    public String Error
      {
      get { return m_Error; }
      }

    public bool ContinueScanning ()
      {
      return m_ContinueScanning ;        
      }

    /// <summary>
    /// On a block's first fov it moves the stage to X/Y (Z 0), prepares the block plane and
    /// rough-focuses if needed. Every FAF fov is then autofocused from a seeded start, and every
    /// expose fov reads its Z from the plane. If the last processed fov was FAF, the plane is
    /// refit, and finally the fov is appended to the block. Returns false with Error or ErrorType
    /// set when any stage fails.
    /// </summary>
    public bool DetermineBestZ (LaneFov fov)
      {
      bool bFocusMatch    = true;

      // Stage setup and plane setup happen once per block, keyed on the stepper's item index
      // rather than the block's fov count.
      if (m_Stepper.ItemIndex == 0)
        {
        // move to 1st fov in list         
        if (m_Controller.MoveAbs (MoveAxisType.MoveBOTHAxes, fov.Coords.X, fov.Coords.Y, 0) != IRESULT.IRES_OK)
          {
          return SetError (ScanErrorType.FailHW) ;        
          }

        // SetupZPlane must run before the IsTriggered test below, because it is what calls
        // TriggerRF.
        if (! SetupZPlane (fov))
          {
          return false;        
          }

        bool bAlignmentInvalidated = IsCartAlignmentInvalidated ();

        // Rough focus runs when SetupZPlane triggered it, on the lane's first block, or after
        // cartridge alignment was invalidated; ProcessRF also writes the found Z into the plane's
        // constant term.
        if (m_BlockNow.IsTriggered || m_BlockPrev == null || bAlignmentInvalidated)
          {
          if (! ProcessRF (fov))
            {
            return false;
            }

          if (bAlignmentInvalidated)
            {
            // The flag is cleared only after a successful rough focus, so a failed attempt leaves
            // it set for the next block.
            ReValidateCartAlignment ();
            }
          }

        else
          {
          fov.Coords.Z = m_BlockNow.m_ZPlane.Evaluate (fov.Coords.X, fov.Coords.Y);
          }
        }

      if (fov.Item.Action == ACTION_FAF)
        {
        // The first FAF fov of a block has no earlier focus result, so it keeps the Z set above or
        // the AvgGoodZ placeholder from MoveNext.
        if (bFocusMatch && m_FocusFovNow.Count > 0)
          {
          LaneFov fovLastFocussed = GetPrevAF ();
          fov.Coords.Z = fovLastFocussed.Coords.Z;

          if (Settings.ScanLogic.UsePreviousZPlane && m_BlockPrev != null)
            {
            double prevPlaneFovZ   = m_BlockPrev.m_ZPlane.Evaluate (fovLastFocussed.Coords.X, fovLastFocussed.Coords.Y);
            double thisPlaneFovZ   = fovLastFocussed.Coords.Z;
            double prevPlaneFov2Z  = m_BlockPrev.m_ZPlane.Evaluate (fov.Coords.X, fov.Coords.Y);

            // Starts from the previous plane's shape plus this block's offset. Example: the
            // previous plane gives 100 at the last focused fov and 104 here, and that fov focused
            // at 101, so the start is 104 + (101 - 100) = 105.
            fov.Coords.Z = prevPlaneFov2Z + (thisPlaneFovZ - prevPlaneFovZ);
            }
          }

        if (! ProcessAF (fov))
          {
          return false;        
          }

        m_FocusFovNow.Add (fov);
        }

      else if (fov.Item.Action == ACTION_EXPOSE)
        {
        fov.Coords.Z = m_BlockNow.m_ZPlane.Evaluate (fov.Coords.X, fov.Coords.Y);
        }

      // The refit runs before this fov is appended, so it only uses fovs already in FovList; the
      // current fov joins the next call's fit.
      LaneFov fovLastMade = m_BlockNow.GetLastProcessedFov ();

      if (fovLastMade != null && fovLastMade.Item.Action == ACTION_FAF)
        {
        if (! UpdateZFocusPlane ())
          {
          return false;
          }
        }

      m_BlockNow.FovList.Add (fov);
      return true;
      }

    public List<LaneBlock> GetBlocks () 
      {
      return m_Blocks;
      }

    /// <summary>
    /// Predicts where the upcoming stepper item will be, in plate coordinates, so the stage can be
    /// positioned ahead; returns null when there is no next item.
    /// </summary>
    public NanoCoordinate GetNextPos ()
      {
      NanoCoordinate nextPosRef = null;

      if (m_Stepper.ItemNext != null)
        {
        nextPosRef = m_Board.GetOffsetTo (m_Stepper.ItemNext);

        // Adjust from checker-relative to cartPlate-relative
        nextPosRef.X += m_Model.m_CenterPos.X; 
        nextPosRef.Y += m_Model.m_CenterPos.Y; 

        // Before the first MoveNext no block exists, so the lane's average good Z is used instead
        // of a plane.
        if (m_BlockNow != null)
          {
          nextPosRef.Z = m_BlockNow.m_ZPlane.Evaluate (nextPosRef.X, nextPosRef.Y);
          }
        else
          {
          nextPosRef.Z = m_Model.AvgGoodZ;
          }
        }

      return nextPosRef;
      }

    public bool Initialize (int physLaneInd)
      {
      return Initialize (physLaneInd, null);
      }
 
    /// <summary>
    /// The SPF path is resolved in this order: an explicit argument, then the lane's custom SPF
    /// name under the system folder's SPF directory, then a path chosen by SettingsReader from the
    /// lane's fov count. Returns false with Error set if the lane or pattern cannot be loaded.
    /// </summary>
    public bool Initialize (int physLaneInd, String spfPath)
      {
      CartridgeModel cartModel = m_Controller.GetScanningCartridgeModel ();

      if (cartModel != null)
        {
        m_Model = cartModel.m_Lanes [physLaneInd] ;       
        }

      if (cartModel == null || m_Model == null)
        {
        m_Error = "Failed to find associated lane model" ;

        return false;
        }

      if (String.IsNullOrEmpty (spfPath))
        {
        if (String.IsNullOrEmpty (m_Model.m_CustomSPF))
          {
          SettingsReader reader = new SettingsReader ();
          spfPath = reader.DetermineSPFPath (Settings, m_Model.FovCount);
          }
        else
          {
          // For example, a custom SPF named lane.spf resolves to "{System}\SPF\lane.spf", where
          // {System} is Settings.Folders.System.
          spfPath = String.Format ("{0}\\SPF\\{1}", Settings.Folders.System, m_Model.m_CustomSPF);
          }
        }

      if (m_Logger != null)
        {
        m_Logger.LogInfoMSG ("SPF", Path.GetFileName (spfPath));
        }

      return ReadSPF (spfPath);
      }
 
    /// <summary>
    /// Upper bound on fovs left in the pattern: maximum step count minus steps already taken.
    /// </summary>
    public int DetermineMaxRemainingFovCount ()
      {
      return m_Stepper.StepCountMax - m_Stepper.StepCount;
      }

    public bool IsFirstFovOfBlock ()
      {
      return m_Stepper.ItemIndex == 0 ;      
      }

    /// <summary>
    /// Advances the stepper directly, not through this.MoveNext, so no LaneFov is created and no
    /// block is finalized for the stepped-over items. Marking the block skipped makes FinalizeBlock
    /// mark it not good without grading, logging or empty counting.
    /// </summary>
    public int SkipRestOfBlock ()
      {
      int skipped  = 0;
  
      while (m_Stepper.HasNextItemInBlock ())
        {
        m_Stepper.MoveNext ();

        skipped++;
        }

      m_BlockNow.m_Skipped = true ;

      return skipped;
      }

    /// <summary>
    /// Skips the rest of the current block plus nFollowingBlocks whole blocks. For example, with 1
    /// it skips the current remainder (blocksLeft 1, not &gt;= 2), then MoveNext enters the next
    /// block, whose remainder is skipped (blocksLeft 2), and the loop stops. The first item of each
    /// entered block is consumed by MoveNext and is not in the returned count.
    /// </summary>
    public int SkipRestOfBlock (int nFollowingBlocks)
      {
      int skipped      = 0; 
      int blocksLeft  = 0;

      while (true)
        {
        skipped += SkipRestOfBlock ();
        blocksLeft++;

        // test for >= to include remainder of current block in calc
        if (blocksLeft >= nFollowingBlocks + 1)
          {
          break;          
          }

        MoveNext ();
        }

      return skipped;
      }
              
    /// <summary>
    /// Finalizes a just-finished block before stepping, then builds the next fov at board offset
    /// plus lane center, with AvgGoodZ as a placeholder Z. Returns null when the stepper has no
    /// more items.
    /// </summary>
    public LaneFov MoveNext ()
      {
      // A negative BlockIndex means nothing has been stepped yet, so there is no block to
      // finalize.
      if (m_Stepper.BlockIndex >= 0 && ! m_Stepper.HasNextItemInBlock ())
        {
        // Block just completed, update badness/advice
        FinalizeBlock ();
        }

      if (! m_Stepper.MoveNext ())
        {
        return null;        
        }

      LaneFov newFov = new LaneFov ();

      // The ID is the stepper's StepCount after the move, so a StepCount of 5 gives the name "F5".
      newFov.ID              = m_Stepper.StepCount;
      newFov.Name            = String.Format ("F{0}", newFov.ID);
      newFov.Item            = m_Stepper.ItemCurrent;
      newFov.IgnoreFQ        = m_Board.IgnoreFQ (newFov.Item);
      newFov.TimeStart       = DateTime.Now ;

      newFov.Coords          = m_Board.GetOffsetTo (newFov.Item);
      newFov.Coords.X        += m_Model.m_CenterPos.X; 
      newFov.Coords.Y        += m_Model.m_CenterPos.Y; 
      newFov.Coords.Z        = m_Model.AvgGoodZ ;

      if (m_Stepper.ItemIndex == 0)
        {
        // First fov of block, make new block in list

        m_BlockPrev            = m_BlockNow;
        m_BlockNow             = new LaneBlock ();
        // Zero-based position in m_Blocks; LogBlockInfo and ReportBlock add 1 for display.
        m_BlockNow.m_Index     = m_Blocks.Count;
        m_BlockNow.m_Checker   = m_Stepper.BlockCurrent ;

        m_FocusFovNow.Clear ();

        m_Blocks.Add (m_BlockNow);
        }
  
      return newFov;
      }

    /// <summary>
    /// Skipped blocks are marked not good and return at once. Otherwise, extended rough focus is
    /// switched off once the lane has enough in-focus fovs. The block is then graded, logged and
    /// reported. A not-good block may count as empty, stopping the lane at the configured limit,
    /// and otherwise triggers a hardware check.
    /// </summary>
    private bool FinalizeBlock ()
      {
      if (m_Stepper.HasNextItemInBlock ())
        {
        m_Error = "Cannot finalize an incomplete block";

        return false;
        }

      if (m_BlockNow.m_Skipped)
        {
        m_BlockNow.m_Good = false;
        return true;        
        }

      if (m_Model.m_ApplyRFFL)
        {
        // Counts in-focus fovs from the lane model's statistic, so the threshold can be reached
        // over several blocks.
        int nInFocusFovs = (int) m_Model.m_GoodFovZStat.ToCnt ();

        if (nInFocusFovs >= m_Controller.Settings.RoughFocusExt.InFocusFovThreshold)
          {
          m_Model.m_SurfaceFound   = true;
          m_Model.m_ApplyRFFL      = false;
          }
        }

      // A block is good while its bad-fov count stays below FovPerPoorBlock; with a threshold of
      // 3, two bad fovs still pass and three fail.
      m_BlockNow.m_Good = ! IsBlockBad ();

      LogBlockInfo ();

      ReportBlock ();

      if (! m_BlockNow.m_Good)
        {
        if (IsBlockEmpty ())
          {
          // The lane model holds this counter and this method only increments it; it does not
          // reset it.
          m_Model.m_EmptyBlockCount++ ;

          m_Logger.LogInfoMSG (String.Format ("Empty block #{0} detected", m_Model.m_EmptyBlockCount)) ;

          if (m_Model.m_EmptyBlockCount >= Settings.ScanLogic.BlocksPerEmptyLane)
            {
            m_ContinueScanning = false ;

            m_Error = String.Format ("Aborting lane after {0} empty blocks", m_Model.m_EmptyBlockCount);

            m_Logger.LogInfoMSG (m_Error);

            // SetError returns false for any type other than OK, so this records NoLaneFocus and
            // signals failure in one step.
            return SetError (ScanErrorType.NoLaneFocus);         
            }
          }

        // Reached for every not-good block, empty or not, unless the empty-lane limit already
        // returned.
        ScanErrorType errCheckHW = m_Controller.CheckHW (HWTestContextType.BlockFailure);

        if (errCheckHW != ScanErrorType.OK)
          {
          m_ContinueScanning = false;

          return SetError (errCheckHW);         
          }
        }
     
      return true;
      }

    /// <summary>
    /// Writes one CSV surface row: sample number, 1-based block index, fov count, a literal 0, bad
    /// count, average focus quality, the plane's two slopes in exponent form, its constant, and a
    /// trailing literal 0.
    /// </summary>
    private void LogBlockInfo ()
      {
      m_Logger.LogSurf (
        String.Format ("{0},{1},{2},{3},{4},{5:0.00},{6:0.00e-0},{7:0.00e-0},{8:0.00},{9:0.###}", 
          m_Model.m_SampleNumber,
          m_BlockNow.m_Index + 1,
          m_BlockNow.FovList.Count,
          0,
          m_BlockNow.GetBadCount(),
          m_BlockNow.GetFocusQualityAvg(), 
          m_BlockNow.m_ZPlane.aX, 
          m_BlockNow.m_ZPlane.bY, 
          m_BlockNow.m_ZPlane.c, 
          0d
          )) ;
      }

    /// <summary>
    /// Returns null when the block has no autofocused fov yet; DetermineBestZ checks the count
    /// before calling.
    /// </summary>
    private LaneFov GetPrevAF ()
      {
      if (m_FocusFovNow.Count > 0)
        {
        return m_FocusFovNow [m_FocusFovNow.Count - 1];        
        }

      return null;
      }

    /// <summary>
    /// Accumulates Z only for fovs whose focus quality is strictly above MinGoodFQ, so the result
    /// can hold zero samples.
    /// </summary>
    private IncStat GetZGoodAvg (LaneBlock block)
      {
      IncStat zStat = new IncStat () ;

      foreach (LaneFov fov in block.FovList)
        {
        if (fov.FocusQuality > Settings.Fov.MinGoodFQ)
          {
          zStat.Include (fov.Coords.Z);            
          }
        }

      return zStat;
      }

    /// <summary>
    /// Walks m_Blocks from the start and uses the first good block found; it falls back to the
    /// lane's AvgGoodZ when no block is good.
    /// </summary>
    private double GetZBestPrev ()
      {
      foreach (LaneBlock block in m_Blocks)
        {
        if (block != null && block.m_Good)
          {
          return GetZGoodAvg (block).ToAvg ();
          }
        }

      return m_Model.AvgGoodZ;
      }

    /// <summary>
    /// While extended rough focus is still searching for the surface, retries alternate below and
    /// above the lane center. For example, with RetryOffset 50 and center Z 1000, attempt counts 0,
    /// 1 and 2 give 950, 1050 and 950. ProcessRF advances the count only on success.
    /// </summary>
    internal double GetZTriggered ()
      {
      if (! m_Model.m_SurfaceFound && m_Model.m_ApplyRFFL)
        {
        double baseOffset   = Settings.RoughFocusExt.RetryOffset;

        // Alternate tries above and below, offset from center pos
        if (m_Model.m_SurfaceAttempts % 2 == 0)
          {
          baseOffset *= -1 ;          
          }

        return m_Model.m_CenterPos.Z + baseOffset ;
        }

      return GetZBestPrev ();
      }

    private bool IsCartAlignmentInvalidated ()
      {
      return m_Controller.GetScanningCartridgeModel ().m_AlignmentInvalidated;
      }

    private bool IsBlockBad ()
      {
      // Boundary is inclusive: reaching FovPerPoorBlock bad fovs makes the block bad.
      return m_BlockNow.GetBadCount () >= Settings.ScanLogic.FovPerPoorBlock;      
      }

    private bool IsBlockEmpty ()
      {
      // Strictly below MaxEmptyFQ counts as empty; an average exactly equal to the limit does not.
      return m_BlockNow.GetFocusQualityAvg () < Settings.Fov.MaxEmptyFQ ;
      }

    /// <summary>
    /// The pattern may exceed the lane in height or width by at most 0.2 of that lane dimension;
    /// patterns smaller than the lane always pass this check.
    /// </summary>
    private bool IsScanAreaOK ()
      {
      NanoSize area    = m_Board.GetScanArea (); 
      NanoSize lane    = Settings.Lane.Dimensions;

      double timesAllowableDrift = 0.2 ;

      // Used only to show the allowance as a whole percentage in the message.
      int percentAllowableDrift = (int) (timesAllowableDrift * 100);

      if (area.Height > lane.Height && ((area.Height - lane.Height) / lane.Height) > timesAllowableDrift)
        {
        m_Error = String.Format ("Pattern height ({0:0}) exceeds scan {0} by more than {1} percent", area.Height, percentAllowableDrift);
        return false;
        }

      if (area.Width > lane.Width && ((area.Width - lane.Width) / lane.Width) > timesAllowableDrift)
        {
        m_Error = String.Format ("Pattern width ({0:0}) exceeds scan {0} by more than {1} percent", area.Width, percentAllowableDrift);
        return false;
        }

      return true;
      }

    /// <summary>
    /// Writes one AFS row per focus record, with a 1-based picture number and extra intensity
    /// fields for slice records, then flushes. It then writes one focus summary row from the best
    /// record: initial Z, final focus Z, range used and score. Always returns true.
    /// </summary>
    private bool LogFocusScores (NanoFocusArgs args, LaneFov fov)
      {
      ArrayList frecs    = args.FocusRecords ;      
      String commonStart = String.Format ("{0},{1}", m_Model.m_SampleNumber, fov.ID);
      String sRec        = null;

      for (int picNum = 0; picNum < frecs.Count; picNum++)
        {
        NanoFocusRecord frec = frecs [picNum] as NanoFocusRecord;

        if (frec is NanoFocusSlice)
          {
          AFSliceResults afR = (frec as NanoFocusSlice).Results ;

          sRec = String.Format (",{0},{1:0.00},{2:0.000},{3},{4},{5}",
            picNum + 1, 
            afR.z,
            afR.score,
            afR.maxIntensity,
            afR.avgIntensity,
            afR.minIntensity
            ) ;
          }

        else
          {
          sRec = String.Format (",{0},{1:0.00},{2:0.000}", picNum + 1, frec.Z, frec.Score) ;
          }

        m_Logger.LogAFS (commonStart + sRec);
        }

      m_Logger.FlushAFS ();

      // FocusRecordBestIndex is used as an index into the same archived record list, which
      // ArchiveFocusRecords = true in the callers asks to be kept.
      NanoFocusRecord frecBest = frecs [args.FocusRecordBestIndex] as NanoFocusRecord;

      if (frecBest is NanoFocusSlice)
        {
        AFSliceResults sr = (frecBest as NanoFocusSlice).Results;

        sRec = String.Format (",{0:0.00},{1:0.00},{2:0.00},{3:0.00},{4},{5:0.0}", 
          args.ZInitialUsed,
          args.ZFocusPos,
          args.ZRangeUsed,
          sr.score,
          sr.maxIntensity,
          sr.avgIntensity
          ) ;
        }

      else
        {
        sRec = String.Format (",{0:0.00},{1:0.00},{2:0.00},{3:0.00}", 
          args.ZInitialUsed,
          args.ZFocusPos,
          args.ZRangeUsed,
          frecBest.Score
          ) ;
        }

      m_Logger.LogFocus (commonStart + sRec);
      return true;
      }
 
    /// <summary>
    /// Autofocuses from the fov's seeded Z and writes the focused Z back into the fov only on
    /// success; on failure it copies FocusController's error message.
    /// </summary>
    private bool ProcessAF (LaneFov fov)
      {
      bool bAFPass      = true;
      Stopwatch watch   = new Stopwatch ();

      double zRangeMultFirstFov = m_Controller.Config.AutoFocus.ZRangeMult1stFov ;

      NanoFocusArgs focusArgs = new NanoFocusArgs ();

      focusArgs.ArchiveFocusRecords = true;

      focusArgs.InitialXYZ          = fov.Coords ;
      focusArgs.ZFocusPos           = fov.Coords.Z ;
      // FovList is still empty for the block's first fov, because DetermineBestZ appends after
      // focusing, so only that fov gets the configured first-fov range multiplier.
      focusArgs.ZRangeMultiplier    = m_BlockNow.FovList.Count == 0 ? zRangeMultFirstFov : 1;

      ReportFocus (focusArgs.ZFocusPos );
 
      watch.Start ();

      bAFPass = FocusController.ConfirmAutoFocus (focusArgs);

      watch.Stop ();

      // Converts whole milliseconds to seconds, for example 1534 ms becomes 1.534.
      fov.TimeFocus = watch.ElapsedMilliseconds / 1000.0 ;

      if (! bAFPass)
        {
        m_Error = FocusController.Error;
        return false;
        }

      fov.Coords.Z  = focusArgs.ZFocusPos;

      if (m_Logger != null)
        {
        LogFocusScores (focusArgs, fov);
        }

      return true;
      }
    
    /// <summary>
    /// Rough-focuses starting from the block plane's constant term. It uses the extended search
    /// while the surface is unfound and RFFL applies, otherwise the normal search scaled by the
    /// previous block's bad share. On success the result becomes both the fov's Z and the plane
    /// constant.
    /// </summary>
    private bool ProcessRF (LaneFov fov)
      {
      bool bRFPass      = true;
      Stopwatch watch   = new Stopwatch ();

      NanoFocusArgs focusArgs = new NanoFocusArgs ();

      focusArgs.ArchiveFocusRecords = true;

      focusArgs.ZRangeMultiplier             = 1 ;
      focusArgs.ZFocusPos                    = m_BlockNow.m_ZPlane.c ;

      watch.Start ();

      if (! m_Model.m_SurfaceFound && m_Model.m_ApplyRFFL)
        {
        m_Logger.LogInfoMSG (String.Format ("Rough focusing (ext) at Z={0:0.00}", focusArgs.ZFocusPos));

        bRFPass = FocusController.ConfirmRoughFocusExt (focusArgs);
        }

      else
        {
        m_Logger.LogInfoMSG (String.Format ("Rough focusing at Z={0:0.00}", focusArgs.ZFocusPos));

        if (m_BlockPrev != null)
          {
          if (! m_BlockPrev.m_Skipped)
            {
            // The multiplier is the previous block's bad share with a floor of 0.25; for example,
            // 0.1 gives 0.25 and 0.6 gives 0.6. A skipped previous block keeps the multiplier at
            // 1.
            double percBadPrev        = m_BlockPrev.GetBadPercent ();
            double zRangeMultMinBlock = 0.25 ;  

            if (percBadPrev < zRangeMultMinBlock)
              {
              focusArgs.ZRangeMultiplier = zRangeMultMinBlock ;                
              }

            else
              {
              focusArgs.ZRangeMultiplier = percBadPrev;                
              }
            }

          m_Logger.LogInfoMSG (String.Format ("Multiplying Z range by {0:0.00}", focusArgs.ZRangeMultiplier));
          }

        bRFPass = FocusController.ConfirmRoughFocus (focusArgs);
        }

      watch.Stop ();

      if (! bRFPass)
        {
        m_Error = FocusController.Error;
        return false;
        }

      fov.Coords.Z                           = focusArgs.ZFocusPos; 
      m_BlockNow.m_ZPlane.c                  = focusArgs.ZFocusPos;
      // Counted only after a pass, which drives the above/below alternation in GetZTriggered.
      m_Model.m_SurfaceAttempts              += 1 ;

      m_Controller.TimeLogic.Watcher.RecordRF (watch.Elapsed.TotalSeconds);

      if (m_Logger != null)
        {
        LogFocusScores (focusArgs, fov);
        }

      return true;
      }

    /// <summary>
    /// The stepper is created last, so it stays null if reading, the fov-count check or the area
    /// check fails; m_Board is assigned before those checks.
    /// </summary>
    private bool ReadSPF (String spfPath)
      {
      NanoCheckerReader reader = new NanoCheckerReader ();

      if (! reader.Read (spfPath))
        {
        m_Error = reader.Error;
        return false;
        }

      m_Board = reader.Board;

      int spfFovCount = m_Board.DetermineActiveItemCount ();

      // The pattern must have at least as many active items as the lane needs; for example, 40
      // required against 36 active fails, while 36 against 36 passes.
      if (m_Model.FovCount > spfFovCount)
        {
        m_Error = String.Format ("FOV count {0} too large for scan pattern {1}", 
          m_Model.FovCount, spfFovCount);

        return false;        
        }

      if (! IsScanAreaOK ())
        {
        return false;        
        }

      m_Stepper = new NanoCheckerStepper (m_Board);
      
      return true;      
      }

    /// <summary>
    /// Reports the finished block's plane coefficients only when a scan task exists.
    /// </summary>
    private void ReportBlock ()
      {
      if (m_Controller.ScanTask != null)
        {
        string msg = String.Format ("Block={0}, aX={1:0.00e-0}, bY={2:0.00e-0}, c={3:0.00}", 
          m_BlockNow.m_Index + 1,
          m_BlockNow.m_ZPlane.aX, 
          m_BlockNow.m_ZPlane.bY, 
          m_BlockNow.m_ZPlane.c);

        m_Controller.ScanTask.ReportInfo ("ZPlane", msg);
        }
      }

    private void ReportFocus (double zPosition)
      {
      if (m_Controller.ScanTask != null)
        {
        string msg = String.Format ("Auto focusing at Z={0:0.00}", zPosition);

        m_Controller.ScanTask.ReportInfo ("Lane", msg);
        }
      }

    private void ReValidateCartAlignment ()
      {
      // Clears the cartridge-wide flag, so later blocks stop forcing a rough focus for alignment.
      m_Controller.GetScanningCartridgeModel ().m_AlignmentInvalidated = false;
      }

    private bool SetError (ScanErrorType errorType)
      {
      m_ErrorType = errorType;

      // Returns true only for OK, so callers can return the result directly as their pass/fail
      // value.
      return errorType == ScanErrorType.OK;
      }

    /// <summary>
    /// After a good previous block, the plane is copied, or started flat at the previous plane's
    /// height under the first fov. After a not-good previous block, a rough focus is triggered. On
    /// the first block, the plane starts at the lane's center Z. A pending pause is then honoured,
    /// and the rough focus is triggered again after resuming.
    /// </summary>
    private bool SetupZPlane (LaneFov firstFov)
      {
      if (m_BlockPrev != null)
        {
        if (m_BlockPrev.m_Good)
          {
          if (Settings.ScanLogic.UsePreviousZPlane)
            {
            m_BlockNow.m_ZPlane.aX          = m_BlockPrev.m_ZPlane.aX;
            m_BlockNow.m_ZPlane.bY          = m_BlockPrev.m_ZPlane.bY;
            m_BlockNow.m_ZPlane.c           = m_BlockPrev.m_ZPlane.c;
            }

          else
            {
            NanoCoordinate firstCoord       = firstFov.Coords;

            m_BlockNow.m_ZPlane.aX          = 0;
            m_BlockNow.m_ZPlane.bY          = 0;
            m_BlockNow.m_ZPlane.c           = m_BlockPrev.m_ZPlane.Evaluate (firstCoord.X, firstCoord.Y);
            }
          }

        else
          {
          double zAvg             = GetZTriggered ();

          if (m_BlockPrev.m_Skipped && m_Model.m_SurfaceFound && m_BlockPrev.FovList.Count > 0)
            {
            // A skipped block can still hold fovs focused before the skip, so its first fov's Z
            // becomes the rough-focus start once the surface is known.
            zAvg                  = m_BlockPrev.FovList [0].Coords.Z ;            
            }

          m_BlockNow.TriggerRF (zAvg); 
          }
        }

      else
        {
        m_BlockNow.m_ZPlane.c      = m_Model.m_CenterPos.Z;       
        }

      // Check for pause during RF generation since RF period is vulnerable to arm collisions.
      // Return false if resuming fails.
      if (m_Controller.ScanTask.m_PausePending)
        {
        if (!m_Controller.WaitForResume (0))
          {
          return false;
          }

        // May need to redo rough focus.
        m_BlockNow.TriggerRF (GetZTriggered ());
        }

      return true;
      }

    /// <summary>
    /// Sets the plane constant to the mean Z of all the block's fovs and leaves it unchanged for an
    /// empty block.
    /// </summary>
    private void UpdateZPlaneC (LaneBlock block)
      {
      IncStat stat = new IncStat ();

      foreach (LaneFov fovIter in block.FovList)
        {
        stat.Include (fovIter.Coords.Z);
        }

      if (stat.ToCnt () > 0)
        {
        block.m_ZPlane.c = stat.ToAvg ();        
        }
      }

    /// <summary>
    /// Each FAF fov's offset from the previous block's plane is scaled by (1 + focus quality) / 2
    /// when processed. For example, plane 100, found 104 and quality 0.5 give 4 × 0.75 = 3, so the
    /// point becomes 103. More than three points refit the plane from these points; two or three
    /// shift the constant by the mean unscaled offset; zero or one leave it unchanged.
    /// </summary>
    private bool UpdateZFocusPlane ()
      {
      // Special case for initial block & triggered RF
      if (m_BlockPrev == null || m_BlockNow.IsTriggered)
        {
        return UpdateZFocusPlaneFlat ();        
        }

      // Build up array of new focused Z fov coords, relative to previous block's plane
      ArrayList relZFocussedCoords = new ArrayList ();

      IncStat averageDelta = new IncStat ();

      foreach (LaneFov fov in m_BlockNow.FovList)
        {
        if (fov.Item.Action == ACTION_FAF)
          {
          NanoCoordinate prevZ            = new NanoCoordinate (fov.Coords);
          prevZ.Z                         = m_BlockPrev.m_ZPlane.Evaluate (prevZ.X, prevZ.Y);

          double diffZ                    = fov.Coords.Z - prevZ.Z;

          averageDelta.Include (diffZ);

          if (fov.Processed)
            {
            diffZ                         = diffZ * ((1 + fov.FocusQuality) / 2.0);
            }

          prevZ.Z                         += diffZ ;

          relZFocussedCoords.Add (prevZ);
          }
        }
    
      if (averageDelta.ToCnt () > 3)
        {
        double [] abcEstimates = EstimatePlane (relZFocussedCoords);
       
        m_BlockNow.m_ZPlane.ApplyMVLR (abcEstimates);
        }

      else if (averageDelta.ToCnt () > 1)
        {
        m_BlockNow.m_ZPlane.c += averageDelta.ToAvg () ;        
        }

      return true;
      }

    /// <summary>
    /// Uses raw focused coordinates, because there is no previous plane to compare with or a
    /// triggered rough focus made it irrelevant. A fit from more than three points is kept only if
    /// its first coefficient is non-zero. Otherwise, with at least two points, the constant becomes
    /// their mean Z; for example, Z values 100 and 102 give 101.
    /// </summary>
    private bool UpdateZFocusPlaneFlat ()
      {
      // Compute plane based on raw Z values
      
      IncStat rierZStat     = new IncStat ();
      ArrayList focusCoords = new ArrayList ();

      foreach (LaneFov fov in m_BlockNow.FovList)
        {
        if (fov.Item.Action == ACTION_FAF)
          {
          rierZStat.Include (fov.Coords.Z);
          focusCoords.Add (fov.Coords);
          }
        }

      if (rierZStat.ToCnt () > 3)
        {
        double [] abcEstimates = EstimatePlane (focusCoords);
        
        if (abcEstimates [0] != 0 )
          {
          m_BlockNow.m_ZPlane.ApplyMVLR (abcEstimates);

          return true;
          }   
        }

      if (rierZStat.ToCnt () > 1)
        {
        m_BlockNow.m_ZPlane.c = rierZStat.ToAvg ();        
        }

      return true ;
      }

    /// <summary>
    /// Returns the max minus min of each axis over the points. Callers pass only lists with more
    /// than three points, so the sentinel start values are always replaced.
    /// </summary>
    private NanoCoordinate DeterminePlanarSpread (ArrayList coords)
      {
      NanoCoordinate minCoords = new NanoCoordinate (double.MaxValue, double.MaxValue, double.MaxValue);
      NanoCoordinate maxCoords = new NanoCoordinate (double.MinValue, double.MinValue, double.MinValue); 
      NanoCoordinate spread = new NanoCoordinate ();

      for (int ci = 0; ci < coords.Count; ci++)
        {
        NanoCoordinate c        = (NanoCoordinate) coords [ci];

        // Find min and max in all 3 axes
        if (c.X < minCoords.X)
          {
          minCoords.X             = c.X;          
          }
        if (c.X > maxCoords.X)
          {
          maxCoords.X             = c.X;
          }

        if (c.Y < minCoords.Y)
          {
          minCoords.Y             = c.Y;          
          }
        if (c.Y > maxCoords.Y)
          {
          maxCoords.Y             = c.Y;
          }

        if (c.Z < minCoords.Z)
          {
          minCoords.Z             = c.Z;          
          }
        if (c.Z > maxCoords.Z)
          {
          maxCoords.Z             = c.Z;
          }
        }

      // Calc results plus forgo negatives until needed
      spread.X = Math.Abs (maxCoords.X - minCoords.X);
      spread.Y = Math.Abs (maxCoords.Y - minCoords.Y);
      spread.Z = Math.Abs (maxCoords.Z - minCoords.Z);

      return spread ;
      }

    /// <summary>
    /// Uses a full regression when both X and Y spread at least AXIS_SPREAD_MIN. When only one axis
    /// spreads enough, it fits a line along that axis; when neither does, it returns all zeros,
    /// which UpdateZFocusPlaneFlat treats as no fit.
    /// </summary>
    private double [] EstimatePlane (ArrayList coords)
      {
      ArrayList data = coords;

      NanoCoordinate planarSpread = DeterminePlanarSpread (coords);

      if (IsPlaneUnderdefined (planarSpread))
        {
        bool xVariance = planarSpread.X > NanoZPlane.AXIS_SPREAD_MIN;
        bool yVariance = planarSpread.Y > NanoZPlane.AXIS_SPREAD_MIN;

        if (! xVariance && ! yVariance)
          {
          // No axis exhibits enough variation to report
          return (new double [3]);
          }

        return EstimatePlaneFromLine (coords, xVariance);
        }

      // Calc MVLR plane
      m_MVLR.EstimatePlaneXYZ (data, null);

      return m_MVLR.ArrOut; 
      }

    /// <summary>
    /// Regresses Z on X when bXorY is true, otherwise on Y. The intercept goes to element 0 and the
    /// slope to element 1 for X or element 2 for Y, leaving the other slope at 0. The array stays
    /// all zeros if the regression cannot be evaluated.
    /// </summary>
    private double [] EstimatePlaneFromLine (ArrayList xyzCoords, bool bXorY)
      {
      LinearRegression lrX    = new LinearRegression ();

      for (int pntIndex = 0; pntIndex < xyzCoords.Count ; pntIndex++)
        {
        NanoCoordinate pnt = (NanoCoordinate) xyzCoords [pntIndex];

        if (bXorY)
          {
          lrX.DataPoints.Add (new RegressionCoordinate (pnt.X, pnt.Z));
          }

        else
          {
          lrX.DataPoints.Add (new RegressionCoordinate (pnt.Y, pnt.Z)); 
          }
        }

      double [] abcOut = new double [3];

      if (lrX.Evaluate ())
        {
        if (bXorY)
          {
          abcOut [1] = lrX.Result.Slope;        
          }

        else
          {
          abcOut [2] = lrX.Result.Slope;                    
          }

        abcOut [0] = lrX.Result.Intercept;
        }

      return abcOut;      
      }

    /// <summary>
    /// A plane needs enough spread on both axes; a shortfall on either one routes EstimatePlane to
    /// the line fit or to zeros.
    /// </summary>
    private bool IsPlaneUnderdefined (NanoCoordinate planarSpread)
      {
      if (planarSpread.X < NanoZPlane.AXIS_SPREAD_MIN)
        {
        return true;
        }

      if (planarSpread.Y < NanoZPlane.AXIS_SPREAD_MIN)
        {
        return true;
        }

      return false;
      }
    }
  }
