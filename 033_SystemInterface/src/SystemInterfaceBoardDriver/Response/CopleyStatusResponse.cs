/*
 * Decodes a Copley status word in which each bit marks one of eight devices as enabled, from 1 for
 * the X stage up to 128 for the dichroic. GetMask maps a device to its bit, IsEnabled tests that
 * bit in Status, and GetDataOverview lists the state of every bit.
 */
using System;

namespace SystemInterfaceBoardDriver.Response
{
    public class CopleyStatusResponse : Concurrency.AsyncResponse
    {
    // Masks for each statuses
    public enum CopleyStatusMask
    {
    X  = 1,
    Y  = 2,
    M1 = 4,
    M2 = 8,
    BP = 16,
    IP = 32,
    FW = 64,
    D  = 128
    }


        public CopleyStatusResponse()
        {
            // Runs the base Errors setter, but CopleyErrorsInterface can't have been set yet
            // inside the constructor, so only the error list is cleared.
            Errors = null;
        }

        public int Status
        {
            get;
            set;
        }

	    public static CopleyStatusMask GetMask( COPLEY_DEVICE device )
	    {
		    if ( device == COPLEY_DEVICE.STAGE_X )
			    return CopleyStatusMask.X;
		    if ( device == COPLEY_DEVICE.STAGE_Y )
			    return CopleyStatusMask.Y;
		    if ( device == COPLEY_DEVICE.MAGNET_1 )
			    return CopleyStatusMask.M1;
		    if ( device == COPLEY_DEVICE.MAGNET_2 )
			    return CopleyStatusMask.M2;
		    if ( device == COPLEY_DEVICE.BUFFER_PUMP )
			    return CopleyStatusMask.BP;
		    if ( device == COPLEY_DEVICE.IMMOBILIZE )
			    return CopleyStatusMask.IP;
		    if ( device == COPLEY_DEVICE.FILTER_WHEEL )
			    return CopleyStatusMask.FW;
		    if ( device == COPLEY_DEVICE.DICHROIC )
			    return CopleyStatusMask.D;
		    // A device with no mapped bit throws here, so IsEnabled throws for it as well.
		    throw new ArgumentOutOfRangeException( "device", device, "Unsupported COPLEY_DEVICE value." );
	    }


        public bool IsEnabled( COPLEY_DEVICE device )
        {
            return IsEnabled( GetMask( device ) );
        }

        private bool IsEnabled( CopleyStatusMask mask )
        {
            // For example, Status 5 masked with M1 (4) gives 4, so M1 reads enabled, while Y (2)
            // gives 0 and reads disabled.
            var result = ( mask & ( (CopleyStatusMask)Status ) );
            return result > 0;
        }


        public override string GetDataOverview()
        {
            var modOverview = string.Empty;
            // Enum.GetValues returns the masks in ascending order, so Status 3 gives text
            // beginning "X=En, Y=En, M1=Dis".
            foreach ( CopleyStatusMask mask in Enum.GetValues( typeof( CopleyStatusMask ) ) )
            {
                string comma = string.IsNullOrEmpty( modOverview ) ? string.Empty : ", ";
                string result = IsEnabled( mask ) ? "En" : "Dis";
                modOverview += string.Format( "{0}{1}={2}", comma, mask, result );
            }
            return modOverview;
        }
    }
}
