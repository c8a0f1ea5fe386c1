/*
 * Wraps clamp operations on the analyzer's drawer for the system layer and turns each one into a
 * RESULT code. In simulation mode the open and close calls return SUCCESS without touching
 * hardware. Otherwise they go through the AnalyzerLibrary singleton, and OpenClamp and CloseClamp
 * first ask the drawer sensor whether a drawer sits at the clamp, refusing with E_NO_DRAWER_ERROR
 * if not. Exceptions from these three calls are logged at debug level and reported as
 * E_CLAMP_ERROR.
 */
using System;
using log4net;
using nCounterHW.Shared.Types;
using TalviTo.AnalyzerLib;

namespace TalviTo.SystemLib {
    internal class Drawer {
        /// <summary>
        /// The clamp's Move takes true to engage (close) and false to disengage (open).
        /// </summary>
        private const bool DisengageClamp = false;
        private const bool EngageClamp = true;
        private readonly bool _simulate;
        private ILog _logger = LogManager.GetLogger(typeof(Drawer));

        internal Drawer (bool simulate) {
            _simulate = simulate;
        }

        /// <summary>
        /// Calls the library's combined open-and-move routine without checking the drawer sensor.
        /// </summary>
        public RESULT OpenClampWithMove () {
            if (_simulate)
                return RESULT.SUCCESS;

            try {
                return AnalyzerLibrary.Instance.OpenClampWithMove();
            } catch (Exception e) {
                _logger.Debug(e.Message);
                return RESULT.E_CLAMP_ERROR;
            }
        }

        public RESULT OpenClamp() {
            if (_simulate)
                return RESULT.SUCCESS;

            try {
                var detectedDrawerToClamp = false;
                AnalyzerLibrary.Instance.sensors.IsDrawerToClamp(out detectedDrawerToClamp);

                if (detectedDrawerToClamp) {
                    _logger.Debug("Opening the clamp.");
                    return AnalyzerLibrary.Instance.clamp.Move(DisengageClamp);
                }
                return RESULT.E_NO_DRAWER_ERROR;
            } catch (Exception e) {
                _logger.Debug(e.Message);
                return RESULT.E_CLAMP_ERROR;
            }
        }

        public RESULT CloseClamp() {
            if (_simulate)
                return RESULT.SUCCESS;

            try {
                var detectedDrawerToClamp = false;
                AnalyzerLibrary.Instance.sensors.IsDrawerToClamp(out detectedDrawerToClamp);

                if (detectedDrawerToClamp) {
                    _logger.Debug("Closing the clamp.");
                    return AnalyzerLibrary.Instance.clamp.Move(EngageClamp);
                }
                return RESULT.E_NO_DRAWER_ERROR;
            } catch (Exception e) {
                _logger.Debug(e.Message);
                return RESULT.E_CLAMP_ERROR;
            }
        }

        /// <summary>
        /// Neither this nor ResetClampMotor checks the simulation flag or catches exceptions, so
        /// both reach the hardware library in either mode and any exception goes to the caller.
        /// </summary>
        public RESULT GetClampStatus (out int state) {
            return AnalyzerLibrary.Instance.clamp.Status(out state);
        }

        public RESULT ResetClampMotor () {
            return AnalyzerLibrary.Instance.clamp.ResetMotor();
        }

        /// <summary>
        /// Init, Start and Stop match the lifecycle of the other system components but do no work.
        /// </summary>
        internal RESULT Init () {
            return RESULT.SUCCESS;
        }

        internal RESULT Start () {
            return RESULT.SUCCESS;
        }

        internal RESULT Stop () {
            return RESULT.SUCCESS;
        }

        internal void Exit () {}
    }
}
