using System;

using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Response
{
    /// <summary>
    /// Represents the results (as a bitmask) of the BOTTLE_STATUS command on an LC board
    /// </summary>
    public class BottleLevelStatusResponse : AsyncResponse
    {
        /// <summary>
        /// Covers the three non-waste level bits: 0x02 | 0x04 | 0x08 = 0x0E.
        /// </summary>
        private const int NonWasteLevelMask = 0x0E;
        /// <summary>
        /// Covers the four bottle presence bits 0x10..0x80, where 1 means absent.
        /// </summary>
        private const int BottlePresenceMask = 0xF0;

        /// <summary>
        /// The good state is 0x01: the waste level bit is 1 (Low) and every other bit is 0 (full
        /// and present).
        /// </summary>
        public readonly int AllBottleSensorsPreparedForNextRun = (int)BottleSensorMask.WasteLevel;

        public BottleLevelStatusResponse()
        {
            // ~0x01 sets every bit except waste. Until a reading is assigned, every non-waste
            // bottle therefore reads Low and Absent, and waste reads too high.
            BottleLevelSensors = ~AllBottleSensorsPreparedForNextRun; // Invert mask so low FHPD sensor readings are assumed as failed when they didn't respond
        }
        public int BottleLevelSensors { private get; set; }

        #region Overview methods

        public bool WasteIsTooHigh()
        {
            // For waste the good value is 1 (Low), so a cleared bit means too high. For example, a
            // reading of 0x21 is not too high.
            return ((BottleLevelSensors & (int)BottleSensorMask.WasteLevel) != (int)BottleSensorMask.WasteLevel);
        }

        public bool FluidIsTooLow(BottleSensorMask bottleSensor)
        {
            // Any flag outside the three non-waste levels falls to default and reports true.
            var bit = true;
            switch (bottleSensor)
            {
                case BottleSensorMask.BufferLevel:
                case BottleSensorMask.CleaningLevel:
                case BottleSensorMask.ImmobilizeLevel:
                    // Only the bit of the requested level survives the mask. 1 means Low.
                    bit = ((BottleLevelSensors & NonWasteLevelMask & (int)bottleSensor) != 0);
                    break;
                default:
                    break;
            }
            return bit;
        }

        public bool FluidIsTooLow()
        {
            // True if any one of buffer, cleaning or immobilize is Low. The waste level bit is
            // ignored.
            return ((BottleLevelSensors & NonWasteLevelMask) != 0);
        }

        public bool BottleAbsent(BottleSensorMask bottleToCheck)
        {
            // Level flags fall to default and report absent.
            var bit = true;
            switch (bottleToCheck)
            {
                case BottleSensorMask.BufferBottle:
                case BottleSensorMask.CleaningBottle:
                case BottleSensorMask.ImmobilizeBottle:
                case BottleSensorMask.WasteBottle:
                    // For example, a reading of 0x20 reports BufferBottle absent and the other
                    // three present.
                    bit = ((BottleLevelSensors & BottlePresenceMask & (int)bottleToCheck) != 0);
                    break;
                default:
                    break;
            }
            return bit;
        }

        public bool BottleAbsent()
        {
            return ((BottleLevelSensors & BottlePresenceMask) != 0);
        }

        /// <summary>
        /// Provides a very brief overview of the data stored within this instance;
        /// it should be limited to only a few hundred characters.
        /// </summary>
        public override string GetDataOverview()
        {
            // Each entry is written as "<presence>+<level>", for example "Present+High".
            Func<BottleSensorMask, BottleSensorMask, string> overviewByBitmask = (bottle, level) =>
            {
                string levelText = FluidIsTooLow(level) ? "Low" : "High";
                string presenceText = BottleAbsent(bottle) ? "Absent" : "Present";
                return presenceText + "+" + levelText;
            };
            var result = string.Format("A={0}, B={1}, C={2}, W={3}",
                overviewByBitmask(BottleSensorMask.BufferBottle, BottleSensorMask.BufferLevel),
                overviewByBitmask(BottleSensorMask.CleaningBottle, BottleSensorMask.CleaningLevel),
                overviewByBitmask(BottleSensorMask.ImmobilizeBottle, BottleSensorMask.ImmobilizeLevel),
                overviewByBitmask(BottleSensorMask.WasteBottle, BottleSensorMask.WasteLevel));
            return result;
        }

        #endregion

        #region Enums
        /// <summary>
        /// Represents the mask for the Bottle level results for <see cref="BottleLevelStatusResponse"/>.
        /// </summary>
        /// <remarks><para>
        /// Flags are declared in the order in which they are represented.
        /// </para></remarks>
        public enum BottleSensorMask
        {
            WasteLevel = 0x01, // 0=Full,  1=Low
            BufferLevel = 0x02, // 0=Full,  1=Low
            CleaningLevel = 0x04, // 0=Full,  1=Low
            ImmobilizeLevel = 0x08, // 0=Full,  1=Low

            WasteBottle = 0x10, // 0=Present,1=Absent
            BufferBottle = 0x20, // 0=Present,1=Absent
            CleaningBottle = 0x40, // 0=Present,1=Absent
            ImmobilizeBottle = 0x80, // 0=Present,1=Absent
            // names the bottle manager (023) uses: chambers 1-3 are the non-waste bottles in order
            CHAMBER_1 = BufferLevel,
            CHAMBER_2 = CleaningLevel,
            CHAMBER_3 = ImmobilizeLevel,
            /// <summary>
            /// These share values with the bottle flags, so BottleAbsent accepts them through the
            /// same case labels.
            /// </summary>
            BUFFERBOTTLE = BufferBottle,
            ETOHBOTTLE = CleaningBottle,
            BLEACHBOTTLE = ImmobilizeBottle,
            WASTEBOTTLE = WasteBottle
        }
        #endregion
    }
}
