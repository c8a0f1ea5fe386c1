/*
 * Drives a clamp motor through a board interface held as static state, and tracks its position as
 * one of the integer state constants. One instance is created lazily, and its constructor picks a
 * mock or hardware interface; in simulation Move only flips the state. On hardware, Move sends the
 * motor command with a callback and polls the latest response every 200 ms until it completes or
 * times out. Any failure sets the error state, which Status then reports as a system fault.
 * EnablePower and ResetMotor switch motor power, and the powered flag follows successful calls.
 */
using System;
using System.Diagnostics;
using System.Threading;

using log4net;

using TalviTo.AnalyzerLib.Properties;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;

namespace TalviTo.AnalyzerLib
{
    public class Clamp
    {
        #region Members

        /// <summary>
        /// Clamp status  - disengaged
        /// </summary>
        public const int StateDisengaged = 0;

        /// <summary>
        /// Clamp status - engaged
        /// </summary>
        public const int StateEngaged = 1;

        /// <summary>
        /// Clamp status - moving to ENGAGE position
        /// </summary>
        public const int StateMovingUp = 2;

        /// <summary>
        /// Clamp status - moving to retract position
        /// </summary>
        public const int StateMovingDown = 3;

        /// <summary>
        /// Clamp status - unknown initial state
        /// </summary>
        public const int StateUnknown = 4;

        /// <summary>
        /// Clamp status - error
        /// </summary>
        public const int StateError = 5;

        /// <summary>
        /// Shared by all static members; set by the constructor, or created as a hardware interface
        /// by EnablePower if none exists yet.
        /// </summary>
        static SystemInterfaceBoardDriver.ISystemInterface SystemInterface;

        /// <summary>
        /// With the 200 ms sleep in Move, this allows roughly 60 polls before the move is
        /// cancelled.
        /// </summary>
        private const int ClampMoveTimeoutMs = 12000;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Clamp));
        private static readonly object LockObject = new object();

        /// <summary>
        /// Overwritten by the constructor, so in hardware mode IsPowered reports false until
        /// EnablePower(true) succeeds.
        /// </summary>
        private static bool powered = true;

        /// <summary>
        /// Stays StateUnknown on hardware until a Move receives a status response; simulation
        /// starts engaged.
        /// </summary>
        private int _status = StateUnknown;
        #endregion

        #region Singleton

        private static Clamp _instance;

        // True if simuated.
        private readonly bool _simulate;

        /// <summary>
        /// Holds the pending SetClampMotor request so a timed-out Move can cancel it.
        /// </summary>
        static SystemInterfaceBoardDriver.Concurrency.AsyncToken Token { get; set; }


        /// <summary>
        /// Retrieve clamp singleton instance.
        /// </summary>
        /// <param name="simulate">TRUE if simulated, FALSE if actual</param>
        /// <returns></returns>
        public static Clamp GetInstance(bool simulate)
        {
            // The outer test skips the lock once the instance exists; the inner test stops two
            // threads that both passed the outer test from building two instances. Only the first
            // call's simulate argument takes effect, and later calls get the existing instance
            // whatever they pass.
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new Clamp(simulate);
                    }
                }
            }

            return _instance;
        }

        private Clamp(bool simulate)
        {
            _simulate = simulate;

            powered = _simulate;

            SystemInterface = _simulate ?
                new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();

            if (_simulate)
            {
                _status = StateEngaged;
            }
        }

        #endregion //Singleton

        #region Movement

        /// <summary>
        /// engage true waits for CLAMP_UP (StateEngaged), false for CLAMP_DOWN. Returns R_OK,
        /// R_TMC_TIMEOUT after the timeout, or R_TMC_CLAMP when an exception is thrown.
        /// </summary>
        public RESULT Move(bool engage = true)
        {
            if (_simulate)
            {
                if (engage)
                {
                    _status = StateEngaged;
                }
                else
                {
                    _status = StateDisengaged;
                }
                return RESULT.R_OK;
            }

            RESULT clampMoveError = RESULT.R_TMC_CLAMP;
            bool isRequestedState = false;

            try
            {
                Stopwatch stop = new Stopwatch();
                stop.Start();
                SystemInterfaceBoardDriver.Response.ClampStatusResponse response = null;

                // The callback only stores the newest response, which the polling loop below
                // reads.
                Token = SystemInterface.SetClampMotor(localResponse =>
                {
                    response = localResponse;
                }, engage);

                while (true)
                {
                    if (response != null)
                    {
                        switch (response.ClampStatus)
                        {
                            case SystemInterfaceBoardDriver.Response.ClampStatusResponse.ClampMotorStatus.CLAMP_UP:
                                // An end position counts only when it matches the request. For
                                // example, engage false with CLAMP_UP reported leaves
                                // isRequestedState false, so completion throws "Invalid completion
                                // state".
                                if (engage) { _status = StateEngaged; isRequestedState = true; }
                                break;
                            case SystemInterfaceBoardDriver.Response.ClampStatusResponse.ClampMotorStatus.CLAMP_DOWN:
                                if (!engage) { _status = StateDisengaged; isRequestedState = true; }
                                break;
                            case SystemInterfaceBoardDriver.Response.ClampStatusResponse.ClampMotorStatus.MOVING_DOWN:
                                _status = StateMovingDown;
                                break;
                            case SystemInterfaceBoardDriver.Response.ClampStatusResponse.ClampMotorStatus.MOVING_UP:
                                _status = StateMovingUp;
                                break;
                            case SystemInterfaceBoardDriver.Response.ClampStatusResponse.ClampMotorStatus.ERROR:
                                _status = StateError;
                                break;
                        }

                        if (_status == StateMovingDown)
                        {
                            Logger.Debug("Clamp Move in Progress: Moving Down.");
                        }
                        else if (_status == StateMovingUp)
                        {
                            Logger.Debug("Clamp Move in Progress: Moving Up.");
                        }

                        // Intermediate MOVING_UP or MOVING_DOWN responses keep the loop polling.
                        if (response.HasCompleted) {
                            break;
                        }
                    }

                    // On timeout the status keeps whatever the last response set, and
                    // R_TMC_TIMEOUT is returned directly instead of going through the catch.
                    if (stop.ElapsedMilliseconds >= ClampMoveTimeoutMs)
                    {
                        stop.Stop();
                        Token.Cancel();
                        return RESULT.R_TMC_TIMEOUT;
                    }
                    Thread.Sleep(200);
                }

                // A failed response reports its own error message before the position match is
                // checked.
                if (response == null)
                {
                    throw new Exception("No response object recieved.");
                }
                else if (response.HasFailed)
                {
                    throw new Exception(response.GetErrorMessage());
                }
                else if (!isRequestedState)
                {
                    throw new Exception("Invalid completion state.");
                }

                Logger.Debug(engage? "Clamp Move Successful: StateEngaged" : "Clamp Move Successful: StateDisengaged");
                return RESULT.R_OK;
            }
            catch (Exception ex)
            {
                // Any exception, including one from SetClampMotor, leaves the clamp in StateError
                // until a later Move succeeds.
                _status = StateError;
                string s = "Clamp Failure: " + ex.Message;

                Logger.Error(s);
            }

            return clampMoveError;
        }

        #endregion

        #region Status

        /// <summary>
        /// Retrieve the current clamp status.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public RESULT Status(out int state)
        {
            // Reports the state cached by the last Move; the hardware is not queried here.
            state = _status;

            if (state == StateError)
                return RESULT.R_SYSTEM_FAULT;

            return RESULT.R_OK;
        }

        /// <summary>
        /// Cycles motor power; if disabling fails, that result is returned and power is not
        /// re-enabled.
        /// </summary>
        public RESULT ResetMotor()
        {
            // Drop power. 
            RESULT result = EnablePower(false);

            if (result == RESULT.R_OK)
            {
                result = EnablePower(true);
            }
            return result;
        }

        /// <summary>
        /// Enable or disable main clamp motor.
        /// </summary>
        /// <param name="enable">True to enable</param>
        /// <returns></returns>
        internal static RESULT EnablePower(Boolean enable)
        {
            // Creates a hardware interface when none exists, so a call made before GetInstance
            // never uses the mock.
            if (SystemInterface == null)
            {
                SystemInterface = new SystemInterfaceCreator().Create();
            }
   
            RESULT result = SystemInterface.EnablePower(DEVICES.CLAMP_MOTOR_POWER, enable);
            // The flag changes only on success, so a failed call leaves IsPowered at its previous
            // value.
            if (result == RESULT.R_OK)
            {
                powered = enable;
            }

            return result;
        }

        internal static Boolean IsPowered()
        {
            return powered;
        }

        #endregion //Status
    }
}
