using System.Collections.Generic;
using System.Configuration;
using System.IO;
using nCounterHW.Shared.Types;
using TalviTo.DeviceFactory;
using TalviTo.AnalyzerLib;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using TalviTo.SystemLib;
using Xunit;

namespace Program.Tests
{
    // The device sequences the API test harness's tabs (016 MainWindow) drive, against the simulated devices.
    [Collection("DeviceConfig")]
    public class ApiTestHarnessTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the config files are copied again each
        /// time, with overwrite on so earlier copies are replaced.
        /// </summary>
        public ApiTestHarnessTests()
        {
            // the harness's own device configuration, in the folder App.config's ConfigurationPath names
            string dir = Path.GetFullPath(ConfigurationManager.AppSettings["ConfigurationPath"]);
            Directory.CreateDirectory(dir);
            // The folder name is relative, so it resolves against the test run's working
            // directory.
            foreach (string file in Directory.GetFiles("ApiTestHarnessConfig"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
        }

        [Fact]
        public void PumpsTabCreatesEnablesAndReadsTheVacuumPump()
        {
            // ClassType and Simulate are static, so they must be set before ConfigFactory and last
            // into later tests; the DeviceConfig collection keeps these tests from running in
            // parallel.
            AirPumpFactory.ClassType = "LATHROP";
            AirPumpFactory.Simulate = true;
            IAirPump pump = AirPumpFactory.ConfigFactory();
            pump.DeviceIndex = "0";

            pump.Init();
            pump.Set(true);
            pump.State(out double pressure, out bool enabled);
            Assert.True(enabled);
            pump.Set(false);
            pump.State(out pressure, out enabled);
            Assert.False(enabled);
        }

        [Fact]
        public void HeaterTabSetsAndReadsBackTheTemperature()
        {
            ThermalFactory.ClassType = "COTS";
            ThermalFactory.Simulate = true;
            IThermal heater = ThermalFactory.ConfigFactory();
            heater.DeviceIndex = "1";

            heater.Init();
            Assert.Equal(DEVICE_RESULT.Success, heater.SetTemp(29.0f));
            Assert.Equal(DEVICE_RESULT.SUCCESS, heater.GetTemp(out float temp));
            // Checking the temperature just read against itself, with a 0.1 tolerance, must pass.
            Assert.Equal(DEVICE_RESULT.SUCCESS, heater.CheckTemp(temp, 0.1f));
        }

        [Fact]
        public void HeaterTabCheckFailsOutsideTheRange()
        {
            ThermalFactory.Simulate = true;
            IThermal heater = ThermalFactory.ConfigFactory();
            heater.GetTemp(out float temp);

            // The target is 0.2 away from the reading, beyond the 0.1 tolerance; with a reading of
            // 29.0 the check is against 28.8.
            Assert.NotEqual(DEVICE_RESULT.SUCCESS, heater.CheckTemp(temp - 0.2f, 0.1f));
        }

        [Fact]
        public void MagnetsTabInitsAndMovesTheMagnet()
        {
            SingleAxisMotorFactory.ClassType = "CopleyMotor";
            SingleAxisMotorFactory.Simulate = true;
            ISingleAxisMotor magnet = SingleAxisMotorFactory.ConfigFactory();
            magnet.DeviceIndex = "1";

            Assert.Equal(DEVICE_RESULT.Success, magnet.Init());
            Assert.Equal(DEVICE_RESULT.Success, magnet.Motion(5.0, 0, true, false));
        }

        [Fact]
        public void FluidicsTabMovesTheBufferPump()
        {
            LiquidPumpFactory.ClassType = "LATHROP";
            LiquidPumpFactory.Simulate = true;
            ILiquidPump pump = LiquidPumpFactory.ConfigFactory();
            pump.DeviceIndex = "1";

            Assert.Equal(DEVICE_RESULT.SUCCESS, pump.InitPump());
            Assert.Equal(DEVICE_RESULT.SUCCESS, pump.Motion(50, 100, true, true, 0));
            // The test expects the simulated move to be over by the time Motion returns.
            Assert.True(pump.PumpIsIdle());
        }

        /// <summary>
        /// Shared with SimulatedInstrument, so the fixture sets the same sim options as the System
        /// tab.
        /// </summary>
        internal static SystemLibrary ActivateSimulatedSystem()
        {
            // System tab: Activate, with the sim boxes checked as the tab starts
            return new SystemLibrary(new SystemLibrary.LibraryOptions
            {
                simulatingBottleReader = true, simulatingBottleManager = true, simulatingCardReader = true,
                simulatingFanControl = true, simulatingDrawer = true, simulatingPowerManager = true
            });
        }

        [Fact]
        public void PowerTabSwitchesAllDevicesAndOneDevice()
        {
            SystemLibrary systemLib = ActivateSimulatedSystem();

            Assert.Equal(RESULT.OK, systemLib.EnablePower(true));
            Assert.Equal(RESULT.OK, systemLib.EnablePower(SystemLibrary.SYSTEM_DEVICE.HEATER_1, true));
            // Power is switched off last, so later tests do not start with devices powered.
            Assert.Equal(RESULT.OK, systemLib.EnablePower(false));
        }
    }

    // The harness's sequence before its analyzer tabs: Activate (sims checked), an Enable box (stage X), Initialize
    // (the analyzer's devices simulated) and Start; with the power manager simulated, the Enable box's call
    // puts the system library on the simulated System Interface Board.
    public class SimulatedInstrument
    {
        /// <summary>
        /// xUnit builds this fixture once and shares it across every test in
        /// ApiTestHarnessInstrumentTests.
        /// </summary>
        public readonly SystemLibrary SystemLib;
        public readonly AnalyzerLibrary AnalyzerLib;
        public readonly RESULT InitResult, StartResult;

        public SimulatedInstrument()
        {
            // Built only for its constructor, which copies the device configuration before
            // anything else reads it.
            new ApiTestHarnessTests();
            SystemLib = ApiTestHarnessTests.ActivateSimulatedSystem();
            SystemLib.EnableCopleyController(CopleyDevice.STAGEX, true);
            MicroFluidicsLibrary.Instance.Init();
            AnalyzerLib = AnalyzerLibrary.Instance;
            // The analyzer options go in before SystemLib.Init, matching the harness, where boxes
            // are checked before Initialize.
            AnalyzerLib.libraryOptions = new AnalyzerLibrary.LibraryOptions
            {
                suppressErrorDialogs = true, suppressSimulateWarning = true, simulatingBarcodeReader = true,
                simulatingLightengine = true, simulatingFilterWheel = true, simulatingXYMotion = true, simulatingZMotion = true,
                simulatingCamera = true, simulatingDichroic = true, simulatingSensors = true, simulatingClamp = true, simulatingOPM = true
            };
            // The results are stored, not asserted, so a failure shows up in a test instead of as
            // a fixture error for the whole class.
            InitResult = SystemLib.Init();
            StartResult = SystemLib.Start(false);
        }
    }

    /// <summary>
    /// Same collection as the other device tests: they share static factory settings and the config
    /// folder, so xUnit must not run them in parallel.
    /// </summary>
    [Collection("DeviceConfig")]
    public class ApiTestHarnessInstrumentTests : IClassFixture<SimulatedInstrument>
    {
        private readonly SimulatedInstrument _instrument;

        public ApiTestHarnessInstrumentTests(SimulatedInstrument instrument)
        {
            _instrument = instrument;
        }

        [Fact]
        public void SystemTabInitializesAndStartsAndTheTemperatureTabSwitchesAFan()
        {
            Assert.Equal(RESULT.SUCCESS, _instrument.InitResult);
            Assert.Equal(RESULT.SUCCESS, _instrument.StartResult);
            Assert.Equal(RESULT.Success, _instrument.SystemLib.ChangeFanState(FanControl.FanState.MAX, FanControl.Fans.FAN_1));
        }

        [Fact]
        public void XyzTableTabEnablesAndMovesX()
        {
            Axis x = _instrument.AnalyzerLib.xyzTable.xAxis;
            Assert.Equal(RESULT.SUCCESS, x.Enable());
            Assert.Equal(RESULT.E_SUCCESS, x.IsEnabled(out bool enabled));
            Assert.True(enabled);
            Assert.Equal(RESULT.SUCCESS, x.MoveTo(1000));
            Assert.Equal(RESULT.SUCCESS, x.Where(out double position));
        }

        [Fact]
        public void LightEngineTabSetsAndReadsTheFilterColor()
        {
            LightEngine lightEngine = _instrument.AnalyzerLib.lightEngine;
            Assert.Equal(RESULT.Success, lightEngine.SetFilterColor(LightEngine.EMISSION_FILTER_COLOR.RED));
            Assert.Equal(RESULT.Success, lightEngine.GetEmissionFilterColor(out LightEngine.EMISSION_FILTER_COLOR color));
            Assert.Equal(LightEngine.EMISSION_FILTER_COLOR.RED, color);
        }

        [Fact]
        public void DichroicTabMovesToTheGreenYellowPosition()
        {
            Assert.Equal(RESULT.SUCCESS, _instrument.AnalyzerLib.dichroicMotor.MoveTo(LightEngine.LED_COLOR.EXT1));
            Assert.Equal(RESULT.SUCCESS, _instrument.AnalyzerLib.dichroicMotor.Read(out int position));
        }

        [Fact]
        public void ClampTabClosesAndReadsTheClamp()
        {
            Assert.Equal(RESULT.SUCCESS, _instrument.SystemLib.CloseClamp());
            Assert.Equal(RESULT.SUCCESS, _instrument.SystemLib.GetClampStatus(out int status));
            Assert.Equal(Clamp.StateEngaged, status);
        }
    }
}
