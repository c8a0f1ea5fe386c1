using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;
using nCounterHW.Shared.Types;

namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Interface for C# wrapper for the SystemInterface PCBA 
    /// </summary>
    public interface ISystemInterface
    {
        #region Control Drivers
        /// <summary>
        /// Get error status of the Copley motor controllers
        /// </summary>
        /// <returns></returns>
        CopleyErrors GetCopleyErrors();

        /// <summary>
        /// Get the valve status of the card and pump manifold 
        /// Instance method, blocks calling thread until completion
        /// </summary>
        void GetValveStatus(SYSTEM_MODULE module, out byte byte1, out byte byte2, out byte byte3);

        /// <summary>
        /// Get the valve status of the card and pump manifold 
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetValveStatus(Action<ValveResponse> callback, SYSTEM_MODULE module);

        /// <summary>
        /// Reset the valve status of the card and pump manifold 
        /// Instance method, blocks calling thread until completion
        /// </summary>
        void ResetValveStatus(SYSTEM_MODULE module);

        /// <summary>
        /// Enable power to device
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken EnablePower(Action<PowerResponse> callback, DEVICES device, bool enable);

        /// <summary>
        /// Enable power to device
        /// Instance method, blocks calling thread until completion
        /// </summary>
        RESULT EnablePower(DEVICES device, bool enable);

        /// <summary>
        /// This method executes asynchronously and logs any faults encountered
        /// To determine whether or not this command succeeded, use 'EnablePower' instead
        /// </summary>
        RESULT EnablePowerSafe(DEVICES device, bool enable);

        /// <summary>
        /// Get the power status of connected to the PCBA
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetPower(Action<GetPowerResponse> callback);
        #endregion

        #region Valve / Manifolds
        /// <summary>
        /// Enable the valves for the system's cards
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken ActivateCardManifoldValves(Action<AsyncResponse> callback, byte valveSet1, byte valveSet2, byte valveSet3);

        /// <summary>
        /// Enable the valves for the system's pumps
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken ActivatePumpManifoldValves(Action<AsyncResponse> callback, byte valveSet1, byte valveSet2);
        #endregion

        #region Illuminator
        /// <summary>
        /// Activate the status LED to the specified color
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken ActivateLED(Action<AsyncResponse> callback, LED_COLOR color);

        /// <summary>
        /// Get the status of the status LED and carousel key switch
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetLEDStatus(Action<LEDStatusResponse> callback);

        /// <summary>
        /// Get the illuminator temperature
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetLEDTemperature(Action<LEDTemperatureResponse> callback);
        #endregion

        #region Heater
        /// <summary>
        /// Enable the temperature controlled heaters (Magnetic heater and the Card Deck Heater)
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken SetHeaterTemperature(Action<AsyncResponse> callback, HEATER heater, bool enable, double temperature);

        /// <summary>
        /// Get the temperature controlled heaters' (Magnetic heater and the Card Deck Heater) status
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetHeaterTemperature(Action<HeaterResponse> callback, HEATER heater);
        #endregion

        #region Pumps
        /// <summary>
        /// Turns the active on or off
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken ActivateAirPump(Action<AsyncResponse> callback, PUMP pump, bool enable);

        /// <summary>
        /// Get the air pump's pressure reading
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetAirPumpPressure(Action<AirPressureResponse> callback);
        #endregion

        #region Motors
        /// <summary>
        /// Using the Clamp Motor Controller, move the clamps to the specified location
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken SetClampMotor(Action<ClampStatusResponse> callback, bool closed);

        /// <summary>
        /// Get the clamp motor location (up or down)
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetClampStatus(Action<ClampStatusResponse> callback);
        #endregion

        #region Fluidics
        /// <summary>
        /// Get the pressure for all the system's peristaltic pumps
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetFluidicPumpPressure(Action<FluidicPumpResponse> callback);

        /// <summary>
        /// Get the module's temperature status
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetModuleTemperature(Action<ModuleTemperatureResponse> callback, SYSTEM_MODULE module);

        /// <summary>
        /// Get the system's diagnostics bottle's level status
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetBottleLevelStatus(Action<BottleLevelStatusResponse> callback);
        #endregion

        #region General System
        /// <summary>
        /// Get the SystemInterfaceBoardDriver version e.g. 'v2.1.7    $(3bb0426)'
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetSystemInterfaceBoardDriverInfo(Action<SystemInterfaceBoardDriverInfoResponse> callback);

        /// <summary>
        /// Enable the system fans
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken EnableFan(Action<AsyncResponse> callback, SYSTEM_FAN fan, bool enable);

        /// <summary>
        /// Get the fan status for the system's fans
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetFanStatus(Action<FanStatusResponse> callback);

        /// <summary>
        /// Reset the control board (for diagnostics)
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken ResetControlBoard(Action<AsyncResponse> callback);
        #endregion

        #region Copley Devices
        /// <summary>
        /// Synchronous method, blocks calling thread
        /// </summary>
        RESULT EnableCopleyController(COPLEY_DEVICE device, bool enable);

        /// <summary>
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken EnableCopleyController(Action<AsyncResponse> callback, COPLEY_DEVICE device, bool enable);

        /// <summary>
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetCopleyStatus(Action<CopleyStatusResponse> callback);

        /// <summary>
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken DisableAllCopleyControllers(Action<AsyncResponse> callback);
        #endregion

        #region Control Board

        /// <summary>
        /// Get the max values reached by the control board's sensors until a reset
        /// Asynchronous method, does not block calling thread
        /// </summary>
        AsyncToken GetSystemSensorStatus(Action<SystemSensorStatusResponse> callback);

        /// <summary>
        /// Get the max values reached by the control board's sensors until a reset
        /// </summary>
        /// <returns>Max value reached by Tilt sensor until last reset</returns>
        int GetSystemSensorStatus();

        /// <summary>
        /// Check if the tilt sensor of the card is triggered
        /// </summary>
        /// <param name="resetSensor">True if you want to reset the sensor and false if you want to preserve the sensors value in the control board</param>
        /// <returns>True if tilt sensor is triggered</returns>
        bool CheckCardSensorTilt(bool resetSensor);

        /// <summary>
        /// Read the tilt sensor value of the card that controller board had reached until the last controller board reset 
        /// </summary>
        /// <returns>Max value reached by Tilt sensor until last reset</returns>
        int CheckCardSensorTiltValue();
        #endregion

        #region Checks readiness
        /// <summary>
        /// Asynchronous method, does not block calling thread.
        /// This method runs various checks on the SIB system to determine if the instrument is ready to operate.
        /// </summary>
        /// <returns>Token to wait for the response</returns>
        AsyncToken GetSystemReadiness(Action<SystemReadinessResponse> callback);

        /// <summary>
        /// Synchronous method, blocks calling thread
        /// This method runs various checks on the SIB system to determine if the instrument is ready to operate.
        /// </summary>
        /// <returns></returns>
        SystemReadinessResponse GetSystemReadiness();
        #endregion

        /// <summary>
        /// Both parameters share the OSR_SETTING type, so swapping them still compiles, and the
        /// pressure setting would be applied as the temperature setting and vice versa. Keep the
        /// order as temperature first, then pressure, at every call site and in every
        /// implementation. The callback receives a plain AsyncResponse, so the settings actually
        /// applied are not reported back. If they are needed, they have to be read back some other
        /// way.
        /// </summary>
        AsyncToken SetFluidicSensors(Action<AsyncResponse> callback, OSR_SETTING osrTemperatureSetting, OSR_SETTING osrPressureSetting);

        #region Optical Power Meter
        /// <summary>
        /// The wavelength is passed as a string rather than a number, so the type does not enforce
        /// any range or format. Callers are responsible for formatting the value in whatever form
        /// the implementation expects. Unlike most members here, this one has no synchronous
        /// overload. The only way to get the OpticalPowerMeterResponse is through the callback or
        /// the returned AsyncToken.
        /// </summary>
        AsyncToken OpticalPowerMeterWrite(Action<OpticalPowerMeterResponse> callback, string requestedWavelength);

        /// <summary>
        /// configurationRequest and configurationData are both strings. A call that passes them in
        /// the wrong order still compiles, so keep the parameter order in sync between callers and
        /// implementations. The result is delivered as OpmConfigurationResponse, not as the
        /// OpticalPowerMeterResponse used by the other optical power meter members. Callback
        /// handlers written for one of these methods therefore cannot be reused for the other.
        /// </summary>
        AsyncToken OpticalPowerMeterMemory(Action<OpmConfigurationResponse> callback, string configurationRequest, string configurationData);

        /// <summary>
        /// The three values are positional strings whose meaning is not carried by their names or
        /// types. Any reordering goes undetected by the compiler, whether in the implementation or
        /// at call sites, and the values would then be applied to the wrong calibration inputs. The
        /// callback type OPMCalibrationResponse is separate from the other optical power meter
        /// response types.
        /// </summary>
        AsyncToken OpticalPowerMeterCalibration(Action<OPMCalibrationResponse> callback, string val1, string val2, string val3);
        #endregion
    }
}
