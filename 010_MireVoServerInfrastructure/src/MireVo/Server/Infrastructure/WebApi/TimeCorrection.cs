using System;

namespace MireVo.Server.Infrastructure.WebApi
{
    /// <summary>
    /// Difference between the server's clock (CurrentUTC of the last token) and this machine's clock.
    /// </summary>
    public class TimeCorrection
    {
        private static readonly TimeCorrection _instance = new TimeCorrection();
        private TimeSpan _offset = TimeSpan.Zero;

        public static TimeCorrection Instance
        {
            get { return _instance; }
        }

        /// <summary>Server time now.</summary>
        public static DateTime UtcNow
        {
            get { return CorrectUtc(DateTime.UtcNow); }
        }

        /// <summary>Local UTC time expressed in server time.</summary>
        public static DateTime CorrectUtc(DateTime localUtc)
        {
            return localUtc + _instance._offset;
        }

        public void SetCorrection(DateTime serverUtc)
        {
            // The offset is server time minus local time at the moment of the call. For example, a
            // server time of 12:00:05 read at local 12:00:00 gives +5 s, which is added to every
            // later local reading.
            _offset = serverUtc - DateTime.UtcNow;
        }
    }
}
