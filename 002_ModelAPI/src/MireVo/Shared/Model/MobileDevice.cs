/*
 * Mobile device record with a numeric ID, name, Guid device ID, an ApnToken string, a user ID and
 * an active flag.
 */
using System;

namespace MireVo.Shared.Model
{
    public class MobileDevice : ModelBase
    {
        public int MobileDeviceID { get; set; }
        public string DeviceName { get; set; }
        public Guid DeviceID { get; set; }
        public string ApnToken { get; set; }
        public int UserID { get; set; }
        public bool Active { get; set; }
    }
}
