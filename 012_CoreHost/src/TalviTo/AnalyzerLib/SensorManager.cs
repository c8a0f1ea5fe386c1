/*
 * Reads analyzer hardware sensors through a system interface board, either real or mocked, and
 * reports each outcome as a RESULT code with the reading in an out parameter. The door, park and
 * clamp queries each fetch a fresh system sensor status word from GetSystemSensorStatus and decode
 * one flag from it. Card jam queries go to a separate tilt sensor call instead. Exceptions from
 * the board are caught and logged, never rethrown. ResetCardJamSensor logs the raw jam reading
 * before resetting through SetupCardJamSensor.
 */
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Response;

namespace TalviTo.AnalyzerLib
{
    public class SensorManager
    {
        private readonly bool _simulate;

        /// <summary>
        /// Static, so every constructor call replaces the interface used by all SensorManager
        /// instances, including switching between mock and real.
        /// </summary>
        private static SystemInterfaceBoardDriver.ISystemInterface SystemInterface;

        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(SensorManager));

        public SensorManager(bool simulate)
        {
            _simulate = simulate;
            SystemInterface = _simulate ?
              new MockSystemInterfaceCreator().Create() :
              new SystemInterfaceCreator().Create();
        }

        private void Log(System.Exception exception, string introMessage)
        {
            Logger.Error(introMessage + " " + exception.Message);
        }

        /// <summary>
        /// An nCounterHWException passes its own Reason back to the caller, and any other exception
        /// becomes RESULT_SYSTEM_FAULT. On either failure sensorStatus stays 0.
        /// </summary>
        public RESULT GetSystemSensorStatus(out int sensorStatus)
        {
            sensorStatus = 0;
            try
            {
                sensorStatus = SystemInterface.GetSystemSensorStatus();
                return RESULT.RESULT_OK;
            }
            catch (nCounterHWException ex)
            {
                Logger.Error("Failed to read system sensors: RESULT = " + ex.Reason);
                return ex.Reason;
            }
            catch (System.Exception ex)
            {
                Log(ex, "Exception occurred reading system sensors.");
                return RESULT.RESULT_SYSTEM_FAULT;
            }
        }

        public RESULT IsStageDoorClosed(out bool isClosed)
        {
            // On any non-OK result the out value stays false, so callers must check the returned
            // RESULT before trusting it. The same holds for the park and clamp queries below.
            isClosed = false;
            int sensorStatus = 0;
            var result = GetSystemSensorStatus(out sensorStatus);
            if (result == RESULT.RESULT_OK)
            {
                isClosed = SystemSensorStatusResponse.IsStageDoorClosed(sensorStatus);
            }
            return result;
        }

        public RESULT IsNestInParkPosition(out bool isInParkPosition)
        {
            isInParkPosition = false;
            int sensorStatus = 0;
            var result = GetSystemSensorStatus(out sensorStatus);
            if (result == RESULT.RESULT_OK)
            {
                isInParkPosition = SystemSensorStatusResponse.IsNestInParkPosition(sensorStatus);
            }
            return result;
        }

        public RESULT IsDrawerToClamp(out bool isInClampPosition)
        {
            isInClampPosition = false;
            int sensorStatus = 0;
            var result = GetSystemSensorStatus(out sensorStatus);
            if (result == RESULT.RESULT_OK)
            {
                isInClampPosition = SystemSensorStatusResponse.IsDrawerToClamp(sensorStatus);
            }
            return result;
        }

        public RESULT IsCardJammed(out bool isJammed)
        {
            return IsCardJammed(false, out isJammed);
        }

        /// <summary>
        /// Unlike GetSystemSensorStatus, every exception here, hardware exceptions included, maps
        /// to RESULT_SYSTEM_FAULT rather than a specific reason.
        /// </summary>
        public RESULT IsCardJammed(bool resetJamSensor, out bool isJammed)
        {
            isJammed = false;
            try
            {
                isJammed = SystemInterface.CheckCardSensorTilt(resetJamSensor);
            }
            catch (System.Exception ex)
            {
                Log(ex, "Exception occurred reading card jam Sensor.");
                return RESULT.RESULT_SYSTEM_FAULT;
            }
            return RESULT.RESULT_OK;
        }

        internal RESULT SetupCardJamSensor()
        {
            // Passing true asks the board to reset the jam sensor, and the jam flag it returns is
            // discarded.
            bool isJammed;
            return IsCardJammed(true, out isJammed);
        }

        internal RESULT ResetCardJamSensor()
        {
            try
            {
                // If this read fails, the method returns RESULT_SYSTEM_FAULT without attempting
                // the reset.
                int jamreading = SystemInterface.CheckCardSensorTiltValue();
                Logger.InfoFormat("Jam sensor reading before reset = {0}", jamreading);
            }
            catch (System.Exception ex)
            {
                Log(ex, "Exception occurred reading card jam Sensor value.");
                return RESULT.RESULT_SYSTEM_FAULT;
            }
            return SetupCardJamSensor();
        }
    }
}
