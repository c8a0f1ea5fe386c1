/*
 * Holds fan speeds as bits in Status, one per fan (FAN_1 = 1, FAN_2 = 2, FAN_3 = 4), where a set
 * bit means high. Set changes one fan's bit, IsHigh reads it, and GetDataOverview reports each
 * fan.
 */
using System;

namespace SystemInterfaceBoardDriver.Response
{
    public class FanStatusResponse : Concurrency.AsyncResponse
    {
        public FanStatusResponse()
        {
            Status = 0;
        }

        public int Status
        {
            get;
            set;
        }

        /// <summary>
        /// 0 == low, != 0 == high
        /// </summary>
        /// <param name="fan"></param>
        /// <returns></returns>
        public bool IsHigh( SYSTEM_FAN fan )
        {
            int mask = GetMask( fan );
            return 0 != ( Status & mask );
        }

        public static int GetMask( SYSTEM_FAN fan )
        {
            switch ( fan )
            {
                case SYSTEM_FAN.FAN_1: return 1;
                case SYSTEM_FAN.FAN_2: return 2;
                case SYSTEM_FAN.FAN_3: return 4;
                // Any other SYSTEM_FAN value throws, and because GetDataOverview walks every enum
                // member, it would throw as well.
                default: throw new Exception( "Invaild SYSTEM_FAN value: " + fan );
            }
        }

        public void Set( SYSTEM_FAN fan, bool bHigh )
        {
            int mask = GetMask( fan );
            // For example, Status 5 after Set(FAN_2, true) becomes 7, and Set(FAN_1, false) then
            // clears bit 1 to give 6.
            if ( bHigh )
                Status |= mask;
            else
                Status &= ~mask;
        }

        public override string GetDataOverview()
        {
            string status = string.Empty;
            foreach ( SYSTEM_FAN fan in Enum.GetValues( typeof( SYSTEM_FAN ) ) )
            {
                string comma = string.IsNullOrEmpty( status ) ? string.Empty : ", ";
                string result = IsHigh( fan ) ? "High" : "Low";
                status += string.Format( "{0}{1}={2}", comma, fan, result );
            }
            return status;
        }
    }
}
