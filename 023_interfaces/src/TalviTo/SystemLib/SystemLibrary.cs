/*
 * Gives one entry point to the instrument's subsystems: the analyzer, power manager, bottle reader
 * and bottle manager, card reader, fan control and drawer. It builds each one from the simulation
 * flags in LibraryOptions and drives them through a lifecycle of Init, Start, Stop and Exit. Init
 * merges the library config once, checks that the board answers and initializes the subsystems.
 * Start powers up, starts them, can run fluidics startup, and sets the ready flag. Most public
 * calls wrap one subsystem call, log it and turn exceptions into RESULT codes. Board requests use
 * a lazily created static interface and wait by polling flags that their callbacks set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver.Concurrency;
using System.Reflection;
using TalviTo.AnalyzerLib;
using log4net;
using TalviTo.Utility;
using TalviTo.MicroFluidicsLib;

namespace TalviTo.SystemLib
{
  /// <summary>
  /// LibraryOptions must be constructed. Examples below:
  /// <code>
  /// var libraryOptions = new SystemLibrary.LibraryOptions()
  /// {
  ///     clientName = "Felix The Cat";
  ///     manageFluidicsStartup = true;
  ///     simulatingBottleReader = false;
  ///     simulatingBottleManager = false;
  ///     simulatingCardReader = false;
  ///     simulatingFanControl = false;
  ///     simulatingDrawer = false;
  ///     simulatingPowerManager = false;
  /// };
  /// <code>
  /// </summary>
  public class SystemLibrary
  {
    /// <summary>
    /// Power-rail devices numbered 0 to 16. The uppercase names are aliases that share those
    /// numbers, so BARCODE_1 and CardReader are the same value (1) and compare equal. ToString on a
    /// value that has several names may return either name.
    /// </summary>
    public enum SYSTEM_DEVICE
    {
      BottleReader = 0,
      CardReader = 1,
      Logo = 2,
      Camera = 3,
      Clamp = 4,
      Dichroic = 5,
      LightEngine = 6,
      XYMotors = 7,
      ZMotor = 8,
      BufferPump = 9,
      CardManifoldValves = 10,
      Heater1 = 11,
      Heater2 = 12,
      ImmobilizePump = 13,
      PumpManifoldValves = 14,
      PressurePump = 15,
      VacuumPump = 16,
      // names the API test harness (016) uses (the power rails of SystemInterfaceBoardDriver.DEVICES)
      BARCODE_1 = CardReader, BARCODE_2 = BottleReader, LOGO = Logo, CAMERA = Camera, CLAMP = Clamp,
      DICHROIC = Dichroic, ILLUMINATION = LightEngine, XY_MOTORS = XYMotors, NPOINT_CONTROLLER = ZMotor,
      BUFFER_PUMP = BufferPump, CARD_MANIFOLD = CardManifoldValves, HEATER_1 = Heater1, HEATER_2 = Heater2,
      IMMOBILIZE_PUMP = ImmobilizePump, PUMP_MANIFOLD = PumpManifoldValves, PRESSURE_PUMP = PressurePump, VACUUM_PUMP = VacuumPump,
      DEVICE_BOTTLE_BARCODE = BottleReader,
      DEVICE_LOGO_LED_POWER = Logo,
      DEVICE_LIGHTENG_POWER = LightEngine,
      DEVICE_XYSTAGE_MOTOR = XYMotors,
      DEVICE_FOCUS_MOTOR = ZMotor
    };


    /// <summary>
    /// Each simulating flag goes to the constructor of the matching subsystem.
    /// simulatingPowerManager also picks the mock board in EnableCopleyController and simulated
    /// fluidics in Start.
    /// </summary>
    public class LibraryOptions
    {
      public string clientName;
      public bool simulatingBottleReader;
      public bool simulatingBottleManager;
      public bool simulatingCardReader;
      public bool simulatingFanControl;
      public bool simulatingDrawer;
      public bool simulatingPowerManager;
      public bool manageFluidicsStartup;
      /// <summary>
      /// Defaults to true. After fluidics startup succeeds once, Start clears
      /// manageFluidicsStartup, so later Start calls skip fluidics.
      /// </summary>
      public bool manageFluidicsStartupOnce = true;
    }
    /// <summary>
    /// Holds the caller's own object when one was passed. Start's change to manageFluidicsStartup
    /// is therefore visible to the caller.
    /// </summary>
    public LibraryOptions libraryOptions { get; private set; }

    /// <summary>
    /// System library handle for log4net.
    /// </summary>
    readonly ILog _logger = LogManager.GetLogger(typeof(SystemLibrary));

    private readonly Analyzer _analyzer;

    private readonly PowerManager _powerManager;
    private readonly BottleReader _bottleReader;
    private readonly BottleManager _bottleManager;
    private readonly CardReader _cardReader;
    private readonly FanControl _fanControl;
    private readonly Drawer _drawer;
    /// <summary>
    /// Caps how many tasks _taskScheduler runs at once. The only work queued on it here is the card
    /// reader read in ReadBarcodeEnRouteTo.
    /// </summary>
    private const int MaxDegreeOfParallelism = 10;
    /// <summary>
    /// Time the card reader stays unpowered during ResetCardBarcodeScanner. Each such reset
    /// therefore adds at least 4 s to a barcode read.
    /// </summary>
    private const int CardReaderPowerCycleDelayInMilliseconds = 4000;
    /// <summary>
    /// Set to true only at the end of a successful Start. Init and Exit clear it; Stop leaves it
    /// unchanged.
    /// </summary>
    private bool _readyForUse;

    private readonly LimitedConcurrencyLevelTaskScheduler _taskScheduler;
    /// <summary>
    /// Created on the first bottle read and reused by later reads. CancelBottleBarcodeRead cancels,
    /// disposes and nulls it, so the next read starts with a new, uncancelled token.
    /// </summary>
    private CancellationTokenSource _bottleBarcodeCancellationTokenSource;

    /// <summary>
    /// Static, so all instances share it and the first method that creates it decides mock or real.
    /// Only EnableCopleyController honours simulatingPowerManager. CheckCardSensorTilt,
    /// PerformSystemReset and GetFirmwareVersion always create the real driver.
    /// </summary>
    private static SystemInterfaceBoardDriver.ISystemInterface SystemInterface;

    /// <summary>
    /// Static, so the config merge runs once per process. It is set before the merge is tried, so a
    /// failed merge is not retried by a later Init.
    /// </summary>
    static private bool _AppConfigConsumed = false;

    /// <summary>
    /// Returns false both when the door is open and when the query throws; the log is the only way
    /// to tell them apart.
    /// </summary>
    public bool IsDoorClosed()
    {
      bool locked = false;

      try
      {
        locked = _analyzer.IsDoorClosed();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsDoorClosed(). " + ex.Message);
      }

      return locked;
    }

    /// <summary>
    /// Passes the analyzer's result through with no try/catch, so exceptions reach the caller.
    /// </summary>
    public RESULT IsDoorClosed(out bool isStageDoorClosed)
    {
      return _analyzer.IsDoorClosed(out isStageDoorClosed);
    }

    /// <summary>
    /// Returns false when the query throws, the same as "not parked".
    /// </summary>
    public bool IsNestInParkPosition()
    {
      bool inPark = false;

      try
      {
        inPark = _analyzer.IsNestInParkPosition();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsNestInParkPosition(). " + ex.Message);
      }

      return inPark;
    }

    /// <summary>
    /// Returns false when the query throws.
    /// </summary>
    public bool IsDrawerToClamp()
    {
      bool success = false;

      try
      {
        success = _analyzer.IsDrawerToClamp();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsDrawerToClamp(). " + ex.Message);
      }

      return success;
    }

    /// <summary>
    /// Gives the same value as IsDoorClosed; no separate lock state is read.
    /// </summary>
    public bool IsDoorLocked()
    {
      return IsDoorClosed();
    }

    /// <summary>
    /// Returns false when the query throws, the same as "not engaged".
    /// </summary>
    public bool IsClampEngaged()
    {
      bool engaged = false;

      try
      {
        engaged = _analyzer.IsClampEngaged();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsClampEngaged(). " + ex.Message);
      }

      return engaged;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public SystemLibrary(LibraryOptions _libraryOptions)
    {
      _logger.Info("Creating System Library.");
      // Null options become defaults: every simulating flag false, manageFluidicsStartup false,
      // manageFluidicsStartupOnce true.
      if (_libraryOptions != null) {
        libraryOptions = _libraryOptions;
      } else {
        libraryOptions = new LibraryOptions();
      }

      _analyzer = new Analyzer();

      _powerManager = new PowerManager(libraryOptions.simulatingPowerManager);
      _bottleReader = new BottleReader(libraryOptions.simulatingBottleReader);
      _bottleManager = new BottleManager(libraryOptions.simulatingBottleManager);
      _cardReader = new CardReader(libraryOptions.simulatingCardReader);
      _fanControl = new FanControl(libraryOptions.simulatingFanControl);
      _drawer = new Drawer(libraryOptions.simulatingDrawer);
      _taskScheduler = new LimitedConcurrencyLevelTaskScheduler(MaxDegreeOfParallelism);
    }

    /// <summary>
    /// NOT_READY until a Start has completed every step, including fluidics when requested.
    /// </summary>
    public RESULT ReadyForUse()
    {
      return _readyForUse ? RESULT.SUCCESS : RESULT.NOT_READY;
    }

    /// <summary>
    /// Uses the firmware-version query as a liveness check. The version text is discarded, and any
    /// failure becomes COMM_ERR_CONTROL_INTERFACE_ASSOCIATED_DEVICE.
    /// </summary>
    private RESULT AssertConnectionWithSIB()
    {
      //Check to see if the Control Interface Board is there.
      string firmWare;
      RESULT result = GetFirmwareVersion(out firmWare);
      if (result != RESULT.SUCCESS)
      {
        _logger.Error("Unable to communicate with SIB.");
        return RESULT.COMM_ERR_CONTROL_INTERFACE_ASSOCIATED_DEVICE;
      }
      return RESULT.SUCCESS;
    }

    /// <summary>
    /// This base library function initializes all data and device drivers common to the library
    /// Should only have to be executed once (power on or reset)
    /// </summary>
    /// <returns></returns>
    public RESULT Init()
    {
      _logger.Info("Initializing System Library - BEGIN.");
      // Cleared first, so after an Init the library counts as ready only once a later Start
      // succeeds.
      _readyForUse = false;

      RESULT result;
      try
      {
        // Steps run in order: config, board check, bottle reader, card reader, analyzer, drawer,
        // fan control. The first failing step is returned at once and the END log line is skipped.
        result = InitializeLibraryConfig();
        if (result != RESULT.SUCCESS) {
            return result;
        }

        result = AssertConnectionWithSIB();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _bottleReader.Init();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _cardReader.Init();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _analyzer.Init();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _drawer.Init();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }
        // The fan control result is not tested on its own; it becomes the result of Init.
        result = _fanControl.Init();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during Init(). " + ex.Message);
        // Any exception thrown by a step becomes LIB_CLASS_COMM_ERR, and the END line is still
        // logged.
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Info("Initializing System Library - END.");
      return result;
    }

    /// <summary>
    /// Merges this assembly's settings file into Properties.Settings.Default under the given
    /// namespace, locating the file by the assembly CodeBase. Returns SUCCESS at once when an
    /// earlier call has already run it.
    /// </summary>
    private RESULT InitializeLibraryConfig() {
      try {
        if (!_AppConfigConsumed) {
          _AppConfigConsumed = true;
          DllAppConfigFile mergeConfig = new DllAppConfigFile();
          mergeConfig.SetCustomNamespace("TalviTo.SystemLib.Properties.Settings");

          string localCodeBase = Assembly.GetExecutingAssembly().CodeBase;
          bool success = mergeConfig.Update(Properties.Settings.Default, localCodeBase);
          if (!success) {
            return RESULT.CONSUMPTION_APP_CONFIG_FAILED;
          }
        }
      } catch (Exception ex) {
        // Exceptions here are logged at Debug level only and returned as
        // CONSUMPTION_APP_CONFIG_FAILED.
        _logger.Debug("Exception occurred during SystemLibrary config file consumption." + ex.Message);
        return RESULT.CONSUMPTION_APP_CONFIG_FAILED;
      }
      return RESULT.SUCCESS;
    }

    /// <summary>
    /// Only drawer motion is stopped; power and the other subsystems are left alone.
    /// </summary>
    public RESULT EmergencyStop()
    {
      try
      {
        return _analyzer.StopDrawerMotion();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during EmergencyStop(). " + ex.Message);
        return RESULT.LIB_CLASS_COMM_ERR;
      }
    }

    /// <summary>
    /// No try/catch, so driver exceptions reach the caller.
    /// </summary>
    public RESULT EnableCopleyController(CopleyDevice device, bool enable)
    {
      if (SystemInterface == null)
      {
        // The first caller that finds no interface decides mock or real for the whole process.
        SystemInterface = libraryOptions.simulatingPowerManager
            ? new SystemInterfaceBoardDriver.MockSystemInterfaceCreator().Create()
            : new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
      }
      // Converts between the two enums by numeric value, so the CopleyDevice and COPLEY_DEVICE
      // numbers must match.
      return SystemInterface.EnableCopleyController((SystemInterfaceBoardDriver.COPLEY_DEVICE)device, enable);
    }

    /// <summary>
    /// This base library function "starts" the system. Use if drawer is closed and we want to resume operations.
    /// Should only have to be executed once (power on or door close)
    /// </summary>
    /// <returns></returns>
    public RESULT Start(bool unlockDoorAtEnd)
    {
      // The flag is ignored; this behaves exactly like Start().
      return Start();
    }

    /// <summary>
    /// This base library function "starts" the system. Use if drawer is closed and we want to resume operations.
    /// Should only have to be executed once (power on or door close)
    /// </summary>
    /// <returns></returns>
    public RESULT Start()
    {
      _logger.Info("Starting System Library - BEGIN.");
      RESULT result;

      try
      {
        // Power is enabled before any subsystem starts. A power failure returns before anything is
        // started. The order afterwards is bottle reader, card reader, analyzer, fan control,
        // drawer, then fluidics, and the first failure is returned.
        result = EnablePower(true);
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _bottleReader.Start();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _cardReader.Start();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _analyzer.Start();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _fanControl.Start();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _drawer.Start();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        // Runs fluidics startup only when requested. Its simulation mode follows
        // simulatingPowerManager, and a new MicroFluidicsClass is created on every run.
        if (libraryOptions.manageFluidicsStartup)
        {
          bool isFluidicSimulated = libraryOptions.simulatingPowerManager;
          MicroFluidicsClass microFluidicsClass = new MicroFluidicsClass(isFluidicSimulated);
          result = microFluidicsClass.InitAndStart();
          if (result != RESULT.SUCCESS)
          {
            return result;
          }

          // Clearing the flag here means a Start that fails in fluidics keeps it set, so the next
          // Start tries fluidics again.
          if (libraryOptions.manageFluidicsStartupOnce) {
            libraryOptions.manageFluidicsStartup = false;
          }
        }

        _readyForUse = true;
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during Start(). " + ex.Message);
        // An exception becomes LIB_CLASS_COMM_ERR without touching _readyForUse.
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Info("Starting System Library - END.");
      return result;
    }

    /// <summary>
    /// This base library function "stops" the system. Use if drawer is closed and we want to pause operations.
    /// </summary>
    /// <returns></returns>
    public RESULT Stop()
    {
      _logger.Info("Stopping System Library - BEGIN.");
      RESULT result = RESULT.SUCCESS;

      try
      {
        // Every subsystem is asked to stop even after an earlier one fails: analyzer, bottle
        // reader, card reader, fan control, drawer. Each failure overwrites firstBadResult, so the
        // logged value comes from the last subsystem that failed.
        bool failure = false;
        RESULT firstBadResult = RESULT.SUCCESS;
        result = _analyzer.Stop();
        if (result != RESULT.SUCCESS)
        {
          firstBadResult = result;
          failure = true;
        }

        result = _bottleReader.Stop();
        if (result != RESULT.SUCCESS)
        {
          firstBadResult = result;
          failure = true;
        }

        result = _cardReader.Stop();
        if (result != RESULT.SUCCESS)
        {
          firstBadResult = result;
          failure = true;
        }

        result = _fanControl.Stop();
        if (result != RESULT.SUCCESS) {
          firstBadResult = result;
          failure = true;
        }

        result = _drawer.Stop();
        if (result != RESULT.SUCCESS)
        {
          firstBadResult = result;
          failure = true;
        }

        // Subsystem failures are only logged. The result of Stop is decided by the power-off
        // below.
        if (failure)
        {
          _logger.Info("Failed to gracefully stop at least one sub component: " + firstBadResult);
        }
      }
      catch (Exception ex)
      {
        // An exception is logged and control still goes on to the forced power-off.
        _logger.Error("Exception occurred during early processing of Stop: " + ex.Message);
      }


      // Did something that was powered fail to stop? Let's force a power down regardless.
      result = EnablePower(false);
      // Returns the power-off result either way. Stop reports SUCCESS whenever power-off succeeds,
      // even if a subsystem failed to stop.
      if (result != RESULT.SUCCESS)
      {
        return result;
      }

      _logger.Info("Stopping System Library - END.");
      return result;
    }


    /// <summary>
    /// This base library function cleans up any resources that are still allocated.
    /// Trying to execute any calls after calling exit is undefined.
    /// </summary>
    /// <returns></returns>
    public void Exit()
    {
      _logger.Info("Exiting System Library - BEGIN.");
      _readyForUse = false;
      // Exit calls run in sequence inside one try, so an exception in one skips the ones after it.
      // Power is not switched off here.
      try
      {
        _analyzer.Exit();
        _bottleReader.Exit();
        _cardReader.Exit();
        _fanControl.Exit();
        _drawer.Exit();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during Exit(). " + ex.Message);
      }
      _logger.Info("Exiting System Library - END.");
    }

    /// <summary>
    /// No try/catch, so analyzer exceptions reach the caller.
    /// </summary>
    public RESULT ResetCamera()
    {
      return _analyzer.ResetCamera();
    }

    /// <summary>
    /// This library function commands the drawer to open and unlatch.
    /// </summary>
    /// <returns></returns>
    public RESULT OpenDrawer()
    {
      // Opening the drawer is done by the analyzer's Unload.
      _logger.Debug("OpenDrawer() - START");
      RESULT result;

      try
      {
        result = _analyzer.Unload();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during OpenDrawer(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("OpenDrawer() - FINISH");
      return result;
    }

    /// <summary>
    /// Creates the real board interface when none exists yet. There is no try/catch, and the
    /// board's raw value is returned unchanged.
    /// </summary>
    public int CheckCardSensorTilt()
    {
      if (SystemInterface == null)
      {
        SystemInterface = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
      }
      return SystemInterface.CheckCardSensorTiltValue();
    }

    /// <summary>
    /// Used to read card barcode while carrier is moving. Takes multiple moves, reads and reset attempts.
    /// It moves carrier in steps, controlling how much away from the reader, relative to current position. 
    /// This way carrier reaches the appropriate positon such that card reader will read barcode.
    /// </summary>
    /// <param name="cardBarcodeData"></param>
    /// <returns></returns>
    private RESULT ReadBarcode_Loop(out string cardBarcodeData)
    {
      // Plans three read passes: toward CARDREADER, back to CARDREADER_STOP, then CARDREADER
      // again. A pass that reads an empty barcode resets the scanner before the next pass. A pass
      // whose read fails moves on without a reset. A motion failure ends the loop.
      cardBarcodeData = "";
      RESULT result = RESULT.SUCCESS;
      Queue<DrawerPosition> drawerPositions = new Queue<DrawerPosition>();
      drawerPositions.Enqueue(DrawerPosition.CARDREADER);
      drawerPositions.Enqueue(DrawerPosition.CARDREADER_STOP);
      drawerPositions.Enqueue(DrawerPosition.CARDREADER);

      _logger.Info("CloseDrawer() - First, move to the barcode start location.");
      // Parks at CARDREADER_STOP first, so the first pass reads while travelling from there to
      // CARDREADER.
      result = _analyzer.Library.xyzTable.MoveDrawerTo(DrawerPosition.CARDREADER_STOP, true);
      if (result != RESULT.SUCCESS) { return result; }

      while (drawerPositions.Count > 0)
      {
        result = ReadBarcodeEnRouteTo(drawerPositions.Dequeue(), out cardBarcodeData);
        if (result == RESULT.SUCCESS)
        {
          if (string.IsNullOrEmpty(cardBarcodeData))
          {
            // An empty read triggers a full scanner power cycle (at least 4 s) before the next
            // pass. A reset failure is returned at once.
            result = ResetCardBarcodeScanner();
            if (result != RESULT.SUCCESS)
            {
              return result;
            }
          }
          else
          {
            return RESULT.SUCCESS;
          }
        }
        else if (result != RESULT.LIB_CARD_READER_BARCODE_FETCH_FAILED)
        {
          // Any other code, such as a drawer move failure, ends the loop and is returned.
          break;
        }
      }

      // Reached when all passes end without a barcode. The result is FETCH_FAILED, SUCCESS with
      // empty data when the last pass read empty and its reset succeeded, or the error that
      // stopped the loop. CloseDrawer turns the empty SUCCESS case into a failure.
      return result;
    }

    private RESULT ReadBarcodeEnRouteTo(DrawerPosition position, out string cardBarcodeData)
    {
      cardBarcodeData = "";
      RESULT result = RESULT.SUCCESS;
      string localBarcode = string.Empty;
      _logger.InfoFormat("CloseDrawer() - Read barcode while moving to {0}.", position.ToString());
      // Lets the read stop once the move has finished.
      CancellationTokenSource cts = new CancellationTokenSource();

      // Runs the read on the limited scheduler so it waits for a barcode while this thread drives
      // the drawer.
      var task = Task<RESULT>.Factory.StartNew(() =>
      {
        RESULT waitResult = _cardReader.Read(out localBarcode, cts.Token);

        return waitResult;
      }, cts.Token, TaskCreationOptions.None, _taskScheduler);

      // The move blocks this thread until it finishes.
      result = _analyzer.Library.xyzTable.MoveDrawerTo(position, true);

      // Cancelled only after the move, so the read is open for the whole trip.
      cts.Cancel();
      if (result == RESULT.SUCCESS)
      {
        // task.Result waits for the read to return, so localBarcode is only read after the reader
        // wrote it. When the move fails, the code returns without waiting for the task.
        if (task.Result == RESULT.SUCCESS)
        {
          cardBarcodeData = localBarcode;
          return RESULT.SUCCESS;
        }
        else
        {
          // Any non-success read becomes LIB_CARD_READER_BARCODE_FETCH_FAILED, which
          // ReadBarcode_Loop treats as "try the next pass".
          return RESULT.LIB_CARD_READER_BARCODE_FETCH_FAILED;
        }
      }
      return result;
    }

    public RESULT CloseDrawer(bool performCardBarcodeRead, out string cardBarcodeData)
    {
      _logger.Debug("CloseDrawer() - START");
      cardBarcodeData = "";
      RESULT result = RESULT.SUCCESS;

      // When the read loop fails, the drawer is not loaded and the loop's result is returned.
      if (performCardBarcodeRead)
      {
        result = ReadBarcode_Loop(out cardBarcodeData);
        if (result == RESULT.SUCCESS)
        {
          result = _analyzer.Library.Load();
          // Load runs before the empty-barcode check, so with an empty barcode the card is still
          // loaded but the caller gets FETCH_FAILED.
          if (result == RESULT.SUCCESS && string.IsNullOrEmpty(cardBarcodeData))
          {
            result = RESULT.LIB_CARD_READER_BARCODE_FETCH_FAILED;
          }
        }
      }
      else
      {
        result = _analyzer.Library.Load();
      }

      _logger.Debug("CloseDrawer() - FINISH");
      return result;
    }

    public RESULT OpenClampWithMove()
    {
      _logger.Debug("OpenClampWithMove() - START");
      RESULT result;

      try
      {
        result = _drawer.OpenClampWithMove();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during OpenClampWithMove(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("OpenClampWithMove() - FINISH");
      return result;
    }

    public RESULT OpenClamp()
    {
      _logger.Debug("OpenClamp() - START");
      RESULT result;

      try
      {
        result = _drawer.OpenClamp();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during OpenClamp(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("OpenClamp() - FINISH");
      return result;
    }

    public RESULT CloseClamp()
    {
      _logger.Debug("CloseClamp() - START");
      RESULT result;

      try
      {
        result = _drawer.CloseClamp();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during CloseClamp(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("CloseClamp() - FINISH");
      return result;
    }

    public RESULT GetClampStatus(out int state)
    {
      _logger.Debug("GetClampStatus() - START");
      // Preset so state has a value when the drawer call throws; that preset is what the caller
      // sees then.
      state = 4;
      RESULT result;

      try
      {
        result = _drawer.GetClampStatus(out state);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during GetClampStatus(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("GetClampStatus() - FINISH");
      return result;
    }

    public RESULT ResetClamp()
    {
      _logger.Debug("ResetClamp() - START");
      RESULT result;

      try
      {
        result = _drawer.ResetClampMotor();
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during ResetClamp(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("ResetClamp() - FINISH");
      return result;
    }

    public RESULT ReadBottleBarcode(out string bottleBarcode)
    {
      _logger.Debug("ReadBottleBarcode() - START");
      bottleBarcode = string.Empty;
      RESULT result;
      try
      {
        // Reuses the existing token so that CancelBottleBarcodeRead can stop this read from
        // another thread.
        if (_bottleBarcodeCancellationTokenSource == null)
        {
          _bottleBarcodeCancellationTokenSource = new CancellationTokenSource();
        }
        result = _bottleReader.Read(out bottleBarcode, _bottleBarcodeCancellationTokenSource.Token);
        _logger.DebugFormat("Bottle barcode data: {0}", bottleBarcode);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during ReadBottleBarcode(). " + ex.Message);
        // Any exception, including one from a cancelled or disposed token, returns
        // LIB_CARD_READER_BARCODE_FETCH_FAILED.
        result = RESULT.LIB_CARD_READER_BARCODE_FETCH_FAILED;
      }

      _logger.Debug("ReadBottleBarcode() - FINISH");
      return result;
    }

    public RESULT CancelBottleBarcodeRead()
    {
      _logger.Debug("CancelBottleBarcodeRead() - START");
      RESULT result = RESULT.SUCCESS;
      try
      {
        // Does nothing and returns SUCCESS when no read has created a token since the last cancel.
        if (_bottleBarcodeCancellationTokenSource != null)
        {
          _bottleBarcodeCancellationTokenSource.Cancel();
          _bottleBarcodeCancellationTokenSource.Dispose();
          _bottleBarcodeCancellationTokenSource = null;
        }
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during ReadBottleBarcode(). " + ex.Message);
        result = RESULT.LIB_CARD_READER_BARCODE_FETCH_FAILED;
      }

      _logger.Debug("CancelBottleBarcodeRead() - FINISH");
      return result;
    }

    public RESULT ReadCardBarcode(out string cardBarcode, CancellationToken ct)
    {
      _logger.Debug("ReadCardBarcode() - START");
      cardBarcode = string.Empty;
      RESULT result;
      try
      {
        // Cancellation is controlled only by the caller's token.
        result = _cardReader.Read(out cardBarcode, ct);
        _logger.DebugFormat("Card barcode data: {0}", cardBarcode);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during ReadCardBarcode(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("ReadCardBarcode() - FINISH");
      return result;
    }

    public RESULT IsBottleLow(BOTTLE_TYPE bottle, out bool isLow)
    {
      _logger.Debug("IsBottleLow() - START");
      isLow = false;
      RESULT result;

      try
      {
        // isLow stays false when the call throws.
        result = _bottleManager.IsBottleLow(bottle, out isLow);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsBottleLow(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("IsBottleLow() - FINISH");
      return result;
    }

    public RESULT IsWasteBottleFull(out bool isFull)
    {
      _logger.Debug("IsWasteBottleFull() - START");
      isFull = false;
      RESULT result;

      try
      {
        // isFull stays false when the call throws.
        result = _bottleManager.IsWasteBottleFull(out isFull);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsWasteBottleFull(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("IsWasteBottleFull() - FINISH");
      return result;
    }

    public RESULT IsBottlePresent(BOTTLE_TYPE bottle, out bool isPresent)
    {
      _logger.Debug("IsBottlePresent() - START");
      isPresent = false;
      RESULT result;

      try
      {
        // isPresent stays false when the call throws.
        result = _bottleManager.IsBottlePresent(bottle, out isPresent);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during IsBottlePresent(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("IsBottlePresent() - FINISH");
      return result;
    }

    /// <summary>
    /// Sets no field in the SYSTEM_DEVICE enum.
    /// Sends SET_POWER (0x01) command to the control interface box.
    /// </summary>
    /// <param name="enable">Turn On or OFF the power.</param>
    /// <returns>The Result of the command.</returns>
    public RESULT EnablePower(bool enable)
    {
      // Switches every rail through the power manager. Start calls it with true and Stop with
      // false.
      _logger.Debug("EnablePower() - START");
      RESULT result;

      try
      {
        result = _powerManager.EnablePower(enable);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during EnablePower(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("EnablePower() - FINISH");
      return result;
    }

    /// <summary>
    /// Sets a field within the SYSTEM_DEVICE enum.
    /// Sends SET_POWER (0x01) command to the control interface box.
    /// </summary>
    /// <param name="device">Device on to turn power.</param>
    /// <param name="enable">Turn On or OFF the power.</param>
    /// <returns>The Result of the command.</returns>
    public RESULT EnablePower(SYSTEM_DEVICE device, bool enable)
    {
      // Switches one rail; the alias names in SYSTEM_DEVICE select the same rails as the main
      // names.
      _logger.Debug("EnablePower() - START");
      RESULT result;

      try
      {
        result = _powerManager.EnablePower(device, enable);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during EnablePower(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("EnablePower() - FINISH");
      return result;
    }

    /// <summary>
    /// Returns the power state of a specific device.
    /// Sends GET_POWER (0x02) command to the control interface box.
    /// </summary>
    /// <param name="device">Device on to get power state.</param>
    /// <returns>The Result of the command.</returns>
    public RESULT GetPower(SYSTEM_DEVICE device)
    {
      // Only a RESULT is returned; no separate power state comes back from this overload.
      _logger.Debug("GetPower() - START");
      RESULT result;

      try
      {
        result = _powerManager.GetPower(device);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during GetPower(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("GetPower() - FINISH");
      return result;
    }

    /// <summary>
    /// Returns all devices that are powered on or off for the SYSTEM_DEVICE enum.
    /// Sends GET_POWER (0x02) command to the control interface box.
    /// </summary>
    /// <param name="poweredDevices">Powered on or off devices.</param>
    /// <returns>The Result of the command.</returns>
    public RESULT GetPower(out Dictionary<SYSTEM_DEVICE, bool> poweredDevices)
    {
      // The power manager's return value is ignored, so this returns SUCCESS unless the call
      // throws. After an exception poweredDevices may still be null.
      poweredDevices = null;
      _logger.Debug("GetPower() - START");
      RESULT result = RESULT.SUCCESS;

      try
      {
        _powerManager.GetPower(out poweredDevices);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during GetPower(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("GetPower() - FINISH");
      return result;
    }

    /// <summary>
    /// Causes a hard reset in the Control Interface Board and an implicit re-initialization
    /// of all members within that control board.
    /// Sends an RESET_CONTROL (0x08) command to the control interface box.
    /// </summary>
    /// <returns>The Result of the command.</returns>
    public RESULT PerformSystemReset()
    {
      // Waits for the board to answer the reset. Because the serial port resets right after the
      // command, UNABLE_TO_SEND_COMMAND counts as success and a normal COMPLETED counts as
      // failure.
      RESULT result = RESULT.SUCCESS;
      try
      {
        bool completedSuccessfully = false;
        bool completedFailed = false;

        _logger.Info("Resetting the System Interface Board.");
        _logger.Info("NO command response should occur due to serial port reset immediately following the command.");

        if (SystemInterface == null)
        {
          SystemInterface = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
        }
        // Creates the real board interface when none exists yet.
        SystemInterface.ResetControlBoard(response =>
        {
          switch (response.CurrentState)
          {
            case AsyncResponse.State.PENDING:
              break;
            case AsyncResponse.State.UNABLE_TO_SEND_COMMAND:
              completedSuccessfully = true;
              break;
            case AsyncResponse.State.COMPLETED:
            case AsyncResponse.State.FAILED:
              completedFailed = true;
              break;
            case AsyncResponse.State.UNINITIALIZED:
            case AsyncResponse.State.STARTED:
            default:
              break;
          }
        });

        // Polls every 1 ms until the callback sets one flag. There is no time limit, so without
        // one of those states the wait continues.
        while (!completedSuccessfully && !completedFailed)
        {
          Thread.Sleep(1);
        }

        if (completedFailed)
        {
          _logger.Error("Failed performing a System Reset.");
          result = RESULT.LIB_CLASS_SYSTEM_INTERFACE_BOARD_RESET_FAILED;
        }
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during PerformSystemReset(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      return result;
    }

    /// <summary>
    /// Returns the card reader temperature.
    /// Sends GET_TEMP (0x09) command to the control interface box.
    /// </summary>
    /// <param name="temperature">The card reader temperature in &deg;C.</param>
    /// <returns>The Result of the command.</returns>
    public RESULT GetCardTemperature(out double temperature)
    {
      temperature = 0;
      _logger.Debug("GetCardTemperature() - START");
      RESULT result;

      try
      {
        result = _cardReader.GetCardReaderTemperature(out temperature);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during GetCardTemperature(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("GetCardTemperature() - FINISH");
      return result;
    }

    /// <summary>
    /// Retrieves the firmware version information from the system interface board driver.
    /// </summary>
    /// <param name="versionInfo">The firmware version information (major.minor.patch).</param>
    /// <returns>The Result of the command.</returns>
    public RESULT GetFirmwareVersion(out string versionInfo)
    {
      // Turns the asynchronous board query into a blocking call. COMPLETED is success, and FAILED
      // or UNABLE_TO_SEND_COMMAND is failure. Init also uses this as its board check.
      try
      {
        bool completedSuccessfully = false;
        bool completedFailed = false;
        string info = string.Empty;
        if (SystemInterface == null)
        {
          SystemInterface = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
        }

        SystemInterface.GetSystemInterfaceBoardDriverInfo((response) =>
        {
          switch (response.CurrentState)
          {
            case AsyncResponse.State.COMPLETED:
              completedSuccessfully = true;
              break;
            case AsyncResponse.State.FAILED:
            case AsyncResponse.State.UNABLE_TO_SEND_COMMAND:
              completedFailed = true;
              break;
            case AsyncResponse.State.PENDING:
            case AsyncResponse.State.UNINITIALIZED:
            case AsyncResponse.State.STARTED:
              break;
          }

          // Copied on every callback, so the version kept is the one from the last callback before
          // the wait ended.
          info = response.Version;
        });

        while (!completedSuccessfully && !completedFailed)
        {
          Thread.Sleep(1);
        }
        // Success needs both COMPLETED and a non-empty version. Anything else is thrown and
        // handled by the catch below.
        if (completedSuccessfully && !string.IsNullOrEmpty(info))
        {
          versionInfo = info;
        }
        else
        {
          throw new Exception("Error: Unknown version!");
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex.Message);
        // On failure versionInfo holds the error message, not a version, and the result is
        // LIB_CLASS_COMM_ERR.
        versionInfo = ex.Message;
        return RESULT.LIB_CLASS_COMM_ERR;
      }
      return RESULT.SUCCESS;
    }


    /// <summary>
    /// Returns the SIB temperature.
    /// Sends GET_TEMP_COMMAND (0x42) command to the control interface box.
    /// </summary>
    /// <param name="temperatureInCelsius">The SIB temperature in &deg;C.</param>
    /// <returns>The Result of the command.</returns>
    public RESULT GetSystemInterfaceTemperature(out double temperatureInCelsius)
    {
      // Creates a new real interface for each call instead of using the shared static one, so
      // simulation flags have no effect here.
      SystemInterfaceBoardDriver.ISystemInterface sibParent = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();

      RESULT result = RESULT.SUCCESS;
      temperatureInCelsius = 0;

      // Created out of need for passing variables back from an anonymous (lambda) method
      bool validTemperature = false;
      // Set by the callback and copied out only when the board marks the reading valid.
      double dummyTemperature = 0;

      try
      {
        bool completedSuccessfully = false;
        bool completedFailed = false;
        List<int> errors = new List<int>();

        sibParent.GetModuleTemperature((response) =>
        {
          switch (response.CurrentState)
          {
            case AsyncResponse.State.COMPLETED:
              completedSuccessfully = true;
              // Asks only for the master controller's temperature, and only once the request has
              // completed.
              response.GetTemperature(SystemInterfaceBoardDriver.SYSTEM_MODULE.MASTER_CONTROLLER, out validTemperature, out dummyTemperature);
              break;
            case AsyncResponse.State.FAILED:
            case AsyncResponse.State.UNABLE_TO_SEND_COMMAND:
              completedFailed = true;
              break;
            case AsyncResponse.State.PENDING:
            case AsyncResponse.State.UNINITIALIZED:
            case AsyncResponse.State.STARTED:
              break;
          }
          errors = response.Errors;
        }, SystemInterfaceBoardDriver.SYSTEM_MODULE.MASTER_CONTROLLER);

        while (!completedSuccessfully && !completedFailed)
        {
          Thread.Sleep(1);
        }

        if (completedFailed)
        {
          throw new Exception("Unsuccessful System Interface Temperature Status retrieval");
        }

        // An invalid reading still returns SUCCESS with temperature 0.
        if (validTemperature)
        {
          temperatureInCelsius = dummyTemperature;
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex.Message);
        result = RESULT.LIB_CLASS_ONBOARD_TEMPERATURE_FETCH_FAILED;
      }
      return result;
    }

    /// <summary>
    /// Activates the specified fan.
    /// </summary>
    /// <param name="state">on or off</param>
    /// <param name="fan">the fan to switch.</param>
    public RESULT ChangeFanState(FanControl.FanState state, FanControl.Fans fan)
    {
      _logger.Debug("ChangeFanState() - START");
      RESULT result;

      try
      {
        result = _fanControl.ChangeFanState(state, fan);
      }
      catch (Exception ex)
      {
        _logger.Error("Exception occurred during ChangeFanState(). " + ex.Message);
        result = RESULT.LIB_CLASS_COMM_ERR;
      }

      _logger.Debug("ChangeFanState() - FINISH");
      return result;
    }

    /// <summary>
    /// Stops the reader, cuts its power, waits 4 s, restores power and starts it again. Any failing
    /// step returns at once, which can leave the reader stopped or unpowered. Exceptions return
    /// LIB_CARD_BARCODE_SCANNER_NOT_INITIALIZED.
    /// </summary>
    public RESULT ResetCardBarcodeScanner()
    {
      // Only un-/re-initialize card barcode scanner when running in device mode and not simulation mode
      if (libraryOptions.simulatingCardReader) {
        return RESULT.SUCCESS;
      }
      
      RESULT result;
      try
      {
        result = _cardReader.Stop();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        // Power goes through CardReader's static EnablePower, not through the _cardReader
        // instance.
        result = CardReader.EnablePower(false);
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        Thread.Sleep(CardReaderPowerCycleDelayInMilliseconds);

        result = CardReader.EnablePower(true);
        if (result != RESULT.SUCCESS)
        {
          return result;
        }

        result = _cardReader.Start();
        if (result != RESULT.SUCCESS)
        {
          return result;
        }
      }
      catch (Exception e)
      {
        _logger.Error(e.Message);
        result = RESULT.LIB_CARD_BARCODE_SCANNER_NOT_INITIALIZED;
      }
      return result;
    }
  }
}
