/*
 * Groups the simulation options: nested ReuseImagesKey and ReuseMtxKey settings, a barcode read
 * time, a startup failure count and result text, an infinite scan speed percent held within 0 to
 * 100, and a PartialKey of per-device flags.
 */
namespace TalviTo.IO.ConfigNDA
{
    public class SimulationKey
    {
        /// <summary>
        /// Holds one boolean per hardware subsystem; the constructor sets every one of them to
        /// false.
        /// </summary>
        public class PartialKey
        {
            public bool XY;
            public bool Z;
            public bool Camera;
            public bool Dichroic;
            public bool BarcodeReader;
            public bool FilterWheel;
            public bool IO;
            public bool LightEngine;
            public bool BottleManager;
            public bool BottleReader;
            public bool CardReader;
            public bool Drawer;
            public bool FanControl;
            public bool PowerManager;

            public PartialKey()
            {
                XY             = false;
                Z              = false;
                Camera         = false;
                Dichroic       = false;
                BarcodeReader  = false;
                FilterWheel    = false;
                this.IO        = false;
                LightEngine    = false;
                BottleManager  = false;
                BottleReader   = false;
                CardReader     = false;
                Drawer         = false;
                FanControl     = false;
                PowerManager   = false;
            }
        }

        /// <summary>
        /// Backing store for InfiniteScanSpeedPercent. It is private, so reflection over public
        /// members sees only the property.
        /// </summary>
        private int m_InfiniteScanSpeedPercent;

        public ReuseImagesKey ReuseImages;
        public ReuseMtxKey ReuseMtx;
        public int BarcodeReadTimeMS;
        public int StartupFailureCount;
        public string StartupFailureRESULT;
        public PartialKey Partial;

        public bool InfiniteScanSpeedEnabled { get; set; }

        public int InfiniteScanSpeedPercent 
        { 
            get 
            { 
                return m_InfiniteScanSpeedPercent; 
            } 
            
            // Clamps the value instead of throwing: 150 is stored as 100 and -5 as 0. This also
            // holds when ConfigPropertyInfo.UpdatePropertyValue writes the property by reflection,
            // because PropertyInfo.SetValue runs this setter.
            set 
            {
                int realValue = value;

                if (realValue > 100)
                {
                    realValue = 100;
                }
                
                if (realValue < 0)
                {
                    realValue = 0;
                }

                m_InfiniteScanSpeedPercent = realValue;
            } 
        }
        
        /// <summary>
        /// Creates every nested key, so ReuseImages, ReuseMtx and Partial are non-null after
        /// construction. InfiniteScanSpeedPercent is set through its setter, and 100 is already in
        /// range.
        /// </summary>
        public SimulationKey()
        {
            ReuseImages                  = new ReuseImagesKey();
            ReuseMtx                     = new ReuseMtxKey();
            BarcodeReadTimeMS            = 200;
            InfiniteScanSpeedEnabled     = false;
            InfiniteScanSpeedPercent     = 100;
            StartupFailureCount          = 0;
            StartupFailureRESULT         = string.Empty;
            Partial                      = new PartialKey();
        }
    }
}
