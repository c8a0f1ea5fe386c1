/*
 * Switches power to the logo device through the system interface board and remembers the last
 * power state that was set successfully.
 */
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;

namespace TalviTo.SystemLib {
    internal class Logo {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Logo));
        private static bool _powered;
        private static ISystemInterface SystemInterface;
        private bool _simulate;
        private static AsyncToken Token { get; set; }

        internal Logo (bool simulate) {
            _simulate = simulate;

            SystemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
        }

        /// <summary>
        /// Creates a real interface on every call, replacing whatever the constructor stored, so
        /// the simulation flag does not apply here.
        /// </summary>
        internal static RESULT EnablePower (bool enable) {
            SystemInterface = new SystemInterfaceCreator().Create();
            RESULT rs = SystemInterface.EnablePower(DEVICES.LOGO1, enable);

            if (rs == RESULT.SUCCESS)
                _powered = enable;

            return rs;
        }

        /// <summary>
        /// Reports the last successful request, not a hardware reading; false until EnablePower
        /// succeeds.
        /// </summary>
        internal static bool IsPowered () {
            return _powered;
        }
    }
}
