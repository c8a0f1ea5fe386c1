/*
 * Holds three configuration key items for X, Y and Z and converts between them and a
 * NanoCoordinate, writing new values as one-decimal text and marking each written key dirty.
 */
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoCoordItem
    {
        private NanoConfigKeyItem[] m_Items;        

        public NanoCoordItem()
        {
            // Index 0 is X, 1 is Y and 2 is Z. The slots start null, so all three must be filled
            // through the indexer before Set, SetXY, SetZ, Offset or ToCoord dereference them.
            m_Items = new NanoConfigKeyItem[3];
        }

        public NanoConfigKeyItem this[int index]
        {
            get { return m_Items[index]; }
            set { m_Items[index] = value; }
        }
        private string FormatPos(double pos)
        {
            // Rounds to one decimal in the current culture, so 1.26 becomes "1.3".
            return pos.ToString("0.0");
        }
        public bool Offset(NanoCoordinate delta)
        {
            // Reads each axis from ValueNewest, adds delta and writes the sum back, so repeated
            // offsets build on the rounded text values.
            return Set(NanoCoordinate.Add(ToCoord(), delta));
        }
        public bool Set(NanoCoordinate pos)
        {
           // SetXY always returns true, so SetZ always runs and Set always returns true.
           return SetXY(pos) && SetZ(pos);
        }
        public bool SetXY(NanoCoordinate pos)
        {
            NanoConfigKeyItem item = m_Items[0];
            item.ValueNew = FormatPos(pos.X);
            item.Dirty = true;

            item = m_Items[1];
            item.ValueNew  = FormatPos(pos.Y);
            item.Dirty = true;
           
           return true;
        }
        public bool SetZ(NanoCoordinate pos)
        {
            NanoConfigKeyItem item = m_Items[2];
            item.ValueNew = FormatPos(pos.Z);
            item.Dirty = true;
           return true;
        }
        public NanoCoordinate ToCoord()
        {
            NanoCoordinate coord = new NanoCoordinate();
            coord.X = System.Convert.ToDouble(m_Items[0].ValueNewest);
            coord.Y = System.Convert.ToDouble(m_Items[1].ValueNewest);
            coord.Z = System.Convert.ToDouble(m_Items[2].ValueNewest);
            return coord;
        }
    }
}
