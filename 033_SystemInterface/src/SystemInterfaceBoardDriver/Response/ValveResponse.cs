using System;
using System.Text;
using nCounterHW.Shared.Types;


namespace SystemInterfaceBoardDriver.Response
{
    /// <summary>
    /// Holds raw valve bytes for one manifold. Only GetDataOverview interprets them.
    /// </summary>
    public class ValveResponse : Concurrency.AsyncResponse
    {
        /// <summary>
        /// The number of bits used by firmware to encode the
        /// valve states in the byte stream varies between system
        /// modules. The concrete implementation for each module is
        /// expected to consume a filed of 8 bits (even if only 8 bits
        /// are ever written). For Card it uses 19 bits and for Pump
        /// it uses 11 bits.
        /// </summary>
        public byte byte1 { get; set; }

        public byte byte2 { get; set; }

        /// <summary>
        /// Backing store for byte3. It is written only while module is CARD_MANIFOLD.
        /// </summary>
        private byte Byte3;
        /// <summary>
        /// Byte3 is the Card valve byte. This response should always be of module Card.
        /// Just in case, after an assert manifold test fails for Pump, we'll pad zero.
        /// </summary>
        /// <remarks>This behavior should be re-factored with a Valve class, with a Card
        /// valve and a Pump valve.</remarks>
        public byte byte3
        {
            // Set module before byte3. A write made while module is anything but CARD_MANIFOLD is
            // dropped, and reads then return 0.
            get { return ( module == SYSTEM_MODULE.CARD_MANIFOLD ) ? Byte3 : (byte)0; }
            set { if ( module == SYSTEM_MODULE.CARD_MANIFOLD ) Byte3 = value; }
        }

        public SYSTEM_MODULE module { get; set; }

        public static byte Decode( string sValue )
        {
            byte nValue;
            // byte.TryParse accepts only 0-255. Inputs such as "256", "-1", "" or null throw here.
            bool bStatus = byte.TryParse( sValue, out nValue );
            if ( !bStatus )
            {
                throw new Exception( "Invalid encoded valves state byte. Value: " + sValue );
            }
            return nValue;
        }

        public override string GetDataOverview()
        {
            var stateMachine = new ValveStateMachine();

            string sManifold;
            bool bManifoldStatus;
            if ( module == SYSTEM_MODULE.CARD_MANIFOLD )
            {
                sManifold = "Card";
                // Used as the IsCardValve value to keep: true lists card valves only, false lists
                // pump valves only.
                bManifoldStatus = true;
                stateMachine.ApplyCardSets( byte1, byte2, byte3 );
            }
            else if ( module == SYSTEM_MODULE.PUMP_MANIFOLD )
            {
                sManifold = "Pump";
                bManifoldStatus = false;
                stateMachine.ApplyPumpSets( byte1, byte2 );
            }
            else
            {
                // Other modules are not decoded. The raw bytes are shown, with byte3 reading 0.
                return string.Format( "Manifold={0}, byte1={1}, byte2={2}, byte3={3}", "NA", byte1, byte2, byte3 );
            }

            var openValves = new StringBuilder( 32 );
            var closedValves = new StringBuilder( 32 );

            // Valve ids run from 1 to MAX_VALVES inclusive.
            for ( int valveId = 1; valveId <= ValveStateMachine.MAX_VALVES; ++valveId )
            {
                if ( ValveStateMachine.IsCardValve( valveId ) != bManifoldStatus )
                    continue;
                StringBuilder valveList = stateMachine.IsOpen( valveId ) ? openValves : closedValves;
                // Commas go only between ids, for example "1,4,7".
                if ( valveList.Length > 0 )
                    valveList.Append( "," );
                valveList.Append( valveId );
            }
            return string.Format( "Manifold={0}, Open={1}, Closed={2}", sManifold, openValves, closedValves );
        }
    }

}
