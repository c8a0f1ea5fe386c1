/*
 * Wraps the system sensor bit field. Each check has an instance form that reads
 * SystemSensorsStatus and a static form that takes raw bits, so the integer from
 * GetSystemSensorStatus can be tested without a response object.
 */
namespace SystemInterfaceBoardDriver.Response
{
    using SystemInterfaceBoardDriver.Concurrency;
    using SystemInterfaceBoardDriver.Properties;

    public class SystemSensorStatusResponse : AsyncResponse
    {
        #region Constants

        #region Enumerations
        /// <summary>
        /// Bits within SystemSensorsStatus; a set bit means the named condition holds, except for
        /// the drawer bit when the inversion setting is on.
        /// </summary>
        public enum SystemSensorStatusMask
        {
            StageDoorClosed = 0x1, //0x01
            NestPark = 0x2, //0x2
            DrawerToClamp = 0x4 //0x4
        };
        #endregion
        #endregion

        #region Properties
        public int SystemSensorsStatus { get; set; }
        #endregion

        #region Methods

        public bool IsStageDoorClosed()
        {
            return IsStageDoorClosed(SystemSensorsStatus);
        }

        public static bool IsStageDoorClosed(int sensorStatus)
        {
            int bitMask = (int)SystemSensorStatusMask.StageDoorClosed;
            if ((sensorStatus & bitMask) == 0)
                return false;
            return true;
        }

        public bool IsNestInParkPosition()
        {
            return IsNestInParkPosition(SystemSensorsStatus);
        }

        public static bool IsNestInParkPosition(int sensorStatus)
        {
            int bitMask = (int)SystemSensorStatusMask.NestPark;
            if ((sensorStatus & bitMask) == 0)
                return false;
            return true;
        }

        public bool IsDrawerToClamp()
        {
            return IsDrawerToClamp(SystemSensorsStatus);
        }

        /// <summary>
        /// The InvertDrawerPositionSensor setting flips the meaning: with status 0x7 the 0x4 bit is
        /// set, giving true normally and false when inverted.
        /// </summary>
        public static bool IsDrawerToClamp(int sensorStatus)
        {
            int bitMask = (int)SystemSensorStatusMask.DrawerToClamp;
            if (Settings.Default.InvertDrawerPositionSensor)
                return (sensorStatus & bitMask) == 0;
            else 
                return ((sensorStatus & bitMask) != 0);
        }

        /// <summary>
        /// Uses the instance checks, so the drawer value also follows the inversion setting.
        /// </summary>
        public override string GetDataOverview()
        {
            return string.Format("DoorClosed={0}, NestParked={1}, DrawerIn={2}",
                this.IsStageDoorClosed(), this.IsNestInParkPosition(), this.IsDrawerToClamp());
        }
        #endregion
    }
}
