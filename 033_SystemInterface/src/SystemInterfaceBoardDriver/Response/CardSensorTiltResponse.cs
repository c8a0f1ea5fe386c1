/*
 * Holds a card tilt reading and counts it as jammed when it strays more than NominalTilt from the
 * flush value CardIsFlushInNest.
 */
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    public class CardSensorTiltResponse : AsyncResponse
    {
        public readonly int CardIsFlushInNest = 2048;
        public readonly int NominalTilt = 100;

        public int CardTilt { get; set; }

        /// <summary>
        /// Jammed means outside 1948..2148 inclusive: a reading of 2148 is not jammed, but 2149 is.
        /// </summary>
        public bool CardJammed()
        {
            var topJamSlopeLimit = CardIsFlushInNest + NominalTilt;
            var bottomJamSlopeLimit = CardIsFlushInNest - NominalTilt;

            return ((CardTilt < bottomJamSlopeLimit) || (CardTilt > topJamSlopeLimit)) ;
        }

        public override string GetDataOverview()
        {
            return string.Format("Tilt={0}, IsJammed={1}",
                                CardTilt,
                                CardJammed());
        }
    }
}
