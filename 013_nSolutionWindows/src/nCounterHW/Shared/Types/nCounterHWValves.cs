/*
 * Models the drive state of 34 numbered valves as five bytes, one bit per valve, and derives
 * whether each valve is open from its normally-closed flag. ValveStateMachine looks up a valve's
 * byte, bit mask and flag in a static table indexed by valve number minus one, and its valve
 * operations, from single toggles to the pump and manifold routing helpers, reduce to setting or
 * testing those bits. ValveNumbers names fixed valve groups, and CommonValveStates holds the
 * expected open states of pump routes, which GetReagentSource matches against the current bits to
 * tell which reagent a pump is drawing.
 */
using System;
using System.Collections.Generic;

namespace nCounterHW.Shared.Types
{
    internal static class ValveNumbers
    {
        /// <summary>
        /// Builds a fresh array of 1 to MAX_VALVES on each read, so a caller may change it without
        /// affecting later reads.
        /// </summary>
        public static int[] All
        {
            get
            {
                int[] valves = new int[ValveStateMachine.MAX_VALVES];
                for (int i = 0; i < valves.Length; ++i)
                    valves[i] = i+1;
                return valves;
            }
        }

        /// <summary>
        /// Each group property returns a new array per call; BM_Purge is also the last member of
        /// BM_All.
        /// </summary>
        public static int[] BM_All { get { return new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 }; } }
        public static int BM_Purge { get { return 14; } }

        public static int[] AM_All { get { return new int[] { 19, 20, 21, 22 }; } }

        /// <summary>
        /// The P1 and P2 lists are built from the single-valve properties below, so renumbering one
        /// of those also changes the list.
        /// </summary>
        public static int[] P1_All { get { return new int[] { P1_ATM, P1_Waste, P1_A, P1_CM, P1_B }; } }
        public static int P1_ATM { get { return 25; } }
        public static int P1_Waste { get { return 26; } }
        public static int P1_A { get { return 27; } }
        public static int P1_CM { get { return 28; } }
        public static int P1_B { get { return 29; } }

        public static int[] P2_All { get { return new int[] { P2_B, P2_C, P2_CM, P2_ATM }; } }
        public static int P2_B { get { return 30; } }
        public static int P2_C { get { return 31; } }
        public static int P2_CM { get { return 32; } }
        public static int P2_ATM { get { return 33; } }
    }

    internal static class CommonValveStates
    {
        /// <summary>
        /// Each dictionary maps a pump valve number to whether it must be open for that route: only
        /// the named reagent valve open and every other valve of that pump closed. They are shared
        /// static instances read by GetReagentSource.
        /// </summary>
        internal static Dictionary<int, bool> Pump1A;
        internal static Dictionary<int, bool> Pump1B;
        internal static Dictionary<int, bool> Pump2B;
        internal static Dictionary<int, bool> Pump2C;

        static CommonValveStates()
        {
            Pump1A = CreatePump1A();
            Pump1B = CreatePump1B();
            Pump2B = CreatePump2B();
            Pump2C = CreatePump2C();
        }

        private static Dictionary<int, bool> CreatePump1A()
        {
            var dict = new Dictionary<int, bool>();
            dict.Add(ValveNumbers.P1_ATM, false);
            dict.Add(ValveNumbers.P1_Waste, false);
            dict.Add(ValveNumbers.P1_A, true);
            dict.Add(ValveNumbers.P1_CM, false);
            dict.Add(ValveNumbers.P1_B, false);
            return dict;
        }

        private static Dictionary<int, bool> CreatePump1B()
        {
            var dict = new Dictionary<int, bool>();
            dict.Add(ValveNumbers.P1_ATM, false);
            dict.Add(ValveNumbers.P1_Waste, false);
            dict.Add(ValveNumbers.P1_A, false);
            dict.Add(ValveNumbers.P1_CM, false);
            dict.Add(ValveNumbers.P1_B, true);
            return dict;
        }

        private static Dictionary<int, bool> CreatePump2B()
        {
            var dict = new Dictionary<int, bool>();
            dict.Add(ValveNumbers.P2_B, true);
            dict.Add(ValveNumbers.P2_C, false);
            dict.Add(ValveNumbers.P2_CM, false);
            dict.Add(ValveNumbers.P2_ATM, false);
            return dict;
        }

        private static Dictionary<int, bool> CreatePump2C()
        {
            var dict = new Dictionary<int, bool>();
            dict.Add(ValveNumbers.P2_B, false);
            dict.Add(ValveNumbers.P2_C, true);
            dict.Add(ValveNumbers.P2_CM, false);
            dict.Add(ValveNumbers.P2_ATM, false);
            return dict;
        }
    }

    /// <summary>
    /// Each value is the index of the byte in ValveStateMachine's m_Bytes that drives that group,
    /// and the constructor sizes the array from PumpSet2, so the values must stay 0 to 4 in order.
    /// </summary>
    internal enum ValveByteSet
    {
        CardSet1 = 0,
        CardSet2 = 1,
        CardSet3 = 2,
        PumpSet1 = 3,
        PumpSet2 = 4
    };

    internal enum ValveManifoldType { Card, Pump };

    /// <summary>
    /// Describes where a valve's drive bit lives: the byte chosen by ByteSet and the single bit in
    /// BitMask. NormallyClosed decides how that bit maps to flow: for a normally closed valve a set
    /// bit means open, for a normally open one a set bit means closed.
    /// </summary>
    internal class ValveMapping
    {
        internal int Number { get; private set; }
        internal ValveManifoldType Manifold { get; private set; }
        internal ValveByteSet ByteSet { get; private set; }
        internal byte BitMask { get; private set; }
        internal bool NormallyClosed { get; private set; }

        internal ValveMapping(int number, ValveManifoldType module, ValveByteSet byteSet, byte bitMask, bool bNC)
        {
            Number = number;
            Manifold = module;
            ByteSet = byteSet;
            BitMask = bitMask;
            NormallyClosed = bNC;
        }
    }

    public class ValveStateMachine
    {
        /// <summary>
        /// Equals the number of entries in m_ValveLUT; ValveNumbers.All and GetActiveStatusArray
        /// size their arrays with it.
        /// </summary>
        public const int MAX_VALVES = 34;

        /// <summary>
        /// One byte per ValveByteSet holding the drive bits; a set bit means the valve is
        /// activated, which is not the same as open for normally open valves.
        /// </summary>
        private byte[] m_Bytes; // state machine

        /// <summary>
        /// Entry i describes valve i+1, so the rows must stay in valve-number order; valve 34 sits
        /// last even though its bit is in CardSet3 beside valves 17 to 22. Valves 26, 32 and 34 are
        /// the only normally open ones, so they read as open when their bits are clear.
        /// </summary>
        private static ValveMapping[] m_ValveLUT = new ValveMapping[]
        {
            //CardSet1
            new ValveMapping(1, ValveManifoldType.Card, ValveByteSet.CardSet1, 1, true),
            new ValveMapping(2, ValveManifoldType.Card, ValveByteSet.CardSet1, 2, true),
            new ValveMapping(3, ValveManifoldType.Card, ValveByteSet.CardSet1, 4, true),
            new ValveMapping(4, ValveManifoldType.Card, ValveByteSet.CardSet1, 8, true),
            new ValveMapping(5, ValveManifoldType.Card, ValveByteSet.CardSet1, 16, true),
            new ValveMapping(6, ValveManifoldType.Card, ValveByteSet.CardSet1, 32, true),
            new ValveMapping(7, ValveManifoldType.Card, ValveByteSet.CardSet1, 64, true),
            new ValveMapping(8, ValveManifoldType.Card, ValveByteSet.CardSet1, 128, true),
                                         
            //CardSet2                   
            new ValveMapping( 9, ValveManifoldType.Card, ValveByteSet.CardSet2,  1, true),
            new ValveMapping(10, ValveManifoldType.Card, ValveByteSet.CardSet2,  2, true),
            new ValveMapping(11, ValveManifoldType.Card, ValveByteSet.CardSet2,  4, true),
            new ValveMapping(12, ValveManifoldType.Card, ValveByteSet.CardSet2,  8, true),
            new ValveMapping(13, ValveManifoldType.Card, ValveByteSet.CardSet2, 16, true),
            new ValveMapping(14, ValveManifoldType.Card, ValveByteSet.CardSet2, 32, true),
            new ValveMapping(15, ValveManifoldType.Card, ValveByteSet.CardSet2, 64, true),
            new ValveMapping(16, ValveManifoldType.Card, ValveByteSet.CardSet2, 128, true),
                                         
            //CardSet3
            new ValveMapping(17, ValveManifoldType.Card, ValveByteSet.CardSet3,  1, true),
            new ValveMapping(18, ValveManifoldType.Card, ValveByteSet.CardSet3,  2, true),
            new ValveMapping(19, ValveManifoldType.Card, ValveByteSet.CardSet3,  4, true),
            new ValveMapping(20, ValveManifoldType.Card, ValveByteSet.CardSet3,  8, true),
            new ValveMapping(21, ValveManifoldType.Card, ValveByteSet.CardSet3, 16, true),
            new ValveMapping(22, ValveManifoldType.Card, ValveByteSet.CardSet3, 32, true),

            //PumpSet1                 
            new ValveMapping(23, ValveManifoldType.Pump, ValveByteSet.PumpSet1,   1, true),
            new ValveMapping(24, ValveManifoldType.Pump, ValveByteSet.PumpSet1,   2, true),
            new ValveMapping(25, ValveManifoldType.Pump, ValveByteSet.PumpSet1,   4, true),
            new ValveMapping(26, ValveManifoldType.Pump, ValveByteSet.PumpSet1,   8, false),
            new ValveMapping(27, ValveManifoldType.Pump, ValveByteSet.PumpSet1,  16, true),
            new ValveMapping(28, ValveManifoldType.Pump, ValveByteSet.PumpSet1,  32, true),
            new ValveMapping(29, ValveManifoldType.Pump, ValveByteSet.PumpSet1,  64, true),
            new ValveMapping(30, ValveManifoldType.Pump, ValveByteSet.PumpSet1, 128, true),
                                         
            //PumpSet2
            new ValveMapping(31, ValveManifoldType.Pump, ValveByteSet.PumpSet2,   1, true),
            new ValveMapping(32, ValveManifoldType.Pump, ValveByteSet.PumpSet2,   2, false),
            new ValveMapping(33, ValveManifoldType.Pump, ValveByteSet.PumpSet2,   4, true),

            //CardSet3
            new ValveMapping(34, ValveManifoldType.Card, ValveByteSet.CardSet3, 128, false)
        };

        public ValveStateMachine()
        {
            // Sized from the highest ValveByteSet value, giving five bytes that all start at zero,
            // i.e. every valve deactivated.
            m_Bytes = new byte[(int)ValveByteSet.PumpSet2 + 1];
        }

        #region Valve State Machine byte properties
        public byte CardSet1
        {
            get { return m_Bytes[(int)ValveByteSet.CardSet1]; }
            set { m_Bytes[(int)ValveByteSet.CardSet1] = value; }
        }

        public byte CardSet2
        {
            get { return m_Bytes[(int)ValveByteSet.CardSet2]; }
            set { m_Bytes[(int)ValveByteSet.CardSet2] = value; }
        }

        public byte CardSet3
        {
            get { return m_Bytes[(int)ValveByteSet.CardSet3]; }
            set { m_Bytes[(int)ValveByteSet.CardSet3] = value; }
        }

        public byte PumpSet1
        {
            get { return m_Bytes[(int)ValveByteSet.PumpSet1]; }
            set { m_Bytes[(int)ValveByteSet.PumpSet1] = value; }
        }

        public byte PumpSet2
        {
            get { return m_Bytes[(int)ValveByteSet.PumpSet2]; }
            set { m_Bytes[(int)ValveByteSet.PumpSet2] = value; }
        }
        #endregion // Valve State Machine byte properties

        /// <summary>
        /// Overwrites this machine's five bytes with those of valveSM; the two keep separate arrays
        /// afterwards.
        /// </summary>
        public void Copy(ValveStateMachine valveSM)
        {
            valveSM.m_Bytes.CopyTo(m_Bytes, 0);
        }

        /// <summary>
        /// Replaces whole bytes, so every valve of those sets takes its state from the arguments at
        /// once, unlike the per-valve calls that change single bits.
        /// </summary>
        public void ApplyCardSets(byte set1, byte set2, byte set3)
        {
            CardSet1 = set1;
            CardSet2 = set2;
            CardSet3 = set3;
        }

        public void ApplyPumpSets(byte set1, byte set2)
        {
            PumpSet1 = set1;
            PumpSet2 = set2;
        }

        #region Activate/Deactivate valves
        /// <summary>
        /// Read-modify-write of one byte so the other valves sharing it keep their bits; e.g.
        /// 0b00000101 with mask 4 cleared gives 0b00000001.
        /// </summary>
        private void Activate(int valve, bool bActivate, ValveByteSet byteSet, byte bitMask)
        {
            byte bytes = m_Bytes[(int)byteSet];

            if (bActivate)
                bytes |= bitMask;
            else
                bytes &= (byte)~bitMask;

            m_Bytes[(int)byteSet] = bytes;
        }

        public void Activate(int valve, bool bActivate)
        {
            // GetMapping indexes the table by valve - 1, so a valve number outside 1 to MAX_VALVES
            // falls outside the array and throws.
            ValveMapping vMap = GetMapping(valve);
            Activate(valve, bActivate, vMap.ByteSet, vMap.BitMask);
        }
        #endregion // Activate/Deactivate valves

        #region IsOpen/Open valves
        /// <summary>
        /// True when the valve's bit is set, whatever its NormallyClosed flag; IsOpen adds that
        /// translation.
        /// </summary>
        private bool IsActive(int valve, ValveByteSet byteSet, byte bitMask)
        {
            byte bytes = m_Bytes[(int)byteSet];
            return (bytes & bitMask) > 0;
        }

        public bool IsActive(int valve)
        {
            ValveMapping vMap = GetMapping(valve);
            return IsActive(valve, vMap.ByteSet, vMap.BitMask);
        }

        public bool IsOpen(int valve)
        {
            ValveMapping vMap = GetMapping(valve);
            bool bNC = vMap.NormallyClosed;
            bool isActive = IsActive(valve, vMap.ByteSet, vMap.BitMask);
            // Open when a normally closed valve is active or a normally open one is inactive; e.g.
            // valve 26, normally open, with its bit clear reads as open.
            return ((bNC && isActive) || (!bNC && !isActive));
        }

        public void Open(int valve, bool bOpen)
        {
            ValveMapping vMap = GetMapping(valve);
            bool bNC = vMap.NormallyClosed;
            // Inverse of IsOpen: activate exactly when the requested open state equals the
            // normally closed flag, so Open(26) clears mask 8 of PumpSet1 while Open(25) sets mask
            // 4.
            bool bActivate = ((bNC && bOpen) || (!bNC && !bOpen));
            Activate(valve, bActivate, vMap.ByteSet, vMap.BitMask);
        }
        #endregion // IsOpen/Open valves

        private static ValveMapping GetMapping(int valve)
        {
            return m_ValveLUT[valve - 1];
        }

        /// <summary>
        /// Decided by the table's manifold entry, so valves 1 to 22 and 34 are card valves and 23
        /// to 33 pump valves.
        /// </summary>
        public static bool IsCardValve(int valve)
        {
            var mapping = GetMapping(valve);
            return (mapping.Manifold == ValveManifoldType.Card);
        }

        public void Activate(int valve)
        {
            Activate(valve, true);
        }

        public void Deactivate(int valve)
        {
            Activate(valve, false);
        }

        public void Open(int valve)
        {
            Open(valve, true);
        }

        public void Close(int valve)
        {
            Open(valve, false);
        }

        public void Activate(IEnumerable<int> valves)
        {
            foreach (var valve in valves)
                Activate(valve, true);
        }

        public void Activate(IEnumerable<int> valves, bool bActivate)
        {
            foreach (var valve in valves)
                Activate(valve, bActivate);
        }

        public void Deactivate(IEnumerable<int> valves)
        {
            foreach (var valve in valves)
                Activate(valve, false);
        }

        public void Open(IEnumerable<int> valves)
        {
            foreach (var valve in valves)
                Open(valve, true);
        }

        public void Open(IEnumerable<int> valves, bool bOpen)
        {
            foreach (var valve in valves)
                Open(valve, bOpen);
        }

        /// <summary>
        /// Inclusive range; nothing happens when valveFirst is greater than valveLast.
        /// </summary>
        public void Open(int valveFirst, int valveLast)
        {
            for (int valve = valveFirst; valve <= valveLast; ++valve)
                Open(valve, true);
        }

        public void Close(IEnumerable<int> valves)
        {
            foreach (var valve in valves)
                Open(valve, false);
        }

        public void Close(int valveFirst, int valveLast)
        {
            for (int valve = valveFirst; valve <= valveLast; ++valve)
                Open(valve, false);
        }

        #region Get Active Valve State
        /// <summary>
        /// Index i holds whether valve i+1's bit is set; this is the raw drive bit, not the open
        /// state.
        /// </summary>
        public bool[] GetActiveStatusArray()
        {
            var ret = new bool[ValveStateMachine.MAX_VALVES];
            for (int i = 0; i < m_ValveLUT.Length; ++i)
            {
                int number = i + 1;
                ret[i] = IsActive(number);
            }

            return ret;
        }

        /// <summary>
        /// Every valve lands in exactly one list, in ascending order, split by drive bit rather
        /// than by open state.
        /// </summary>
        public void GetActiveStatus(out List<int> onValves, out List<int> offValves)
        {
            onValves = new List<int>();
            offValves = new List<int>();

            for (int i = 0; i < m_ValveLUT.Length; ++i)
            {
                int number = i + 1;
                bool bActive = IsActive(number);
                if (bActive)
                    onValves.Add(number);
                else
                    offValves.Add(number);
            }
        }
        #endregion // Get Active Valve State

        /// <summary>
        /// Return true if all the specified valves are in the specified state.
        /// </summary>
        /// <param name="valveStates"></param>
        /// <returns></returns>
        private bool IsCurrentState(Dictionary<int, bool> valveStates)
        {
            // Only the valves named in the dictionary are checked, so other valves may be in any
            // state; an empty dictionary matches.
            foreach (var kvp in valveStates)
            {
                int valve = kvp.Key;
                if (this.IsOpen(valve) != kvp.Value)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Return the reagent source for the specified pump number, which will be assigned either
        /// ReagentSource.A or ReagentSource.B or ReagentSource.C if that reagent was aspirated into
        /// the respective bottle; otherwise ReagentSource.None will be returned.
        /// </summary>
        /// <param name="pumpNumber"></param>
        /// <returns></returns>
        public ReagentSource GetReagentSource(int pumpNumber)
        {
            // Pump 1 checks A before B and pump 2 checks B before C, and the first route whose
            // whole valve pattern matches wins. Any pump number other than 1 or 2, or a mixed
            // pattern such as two reagent valves open, yields None.
            if (pumpNumber == 1)
            {
                if (IsOpen(ValveNumbers.P1_A) && IsCurrentState(CommonValveStates.Pump1A))
                    return ReagentSource.A;

                if (IsOpen(ValveNumbers.P1_B) && IsCurrentState(CommonValveStates.Pump1B))
                    return ReagentSource.B;
            }
            else if (pumpNumber == 2)
            {
                if (IsOpen(ValveNumbers.P2_B) && IsCurrentState(CommonValveStates.Pump2B))
                    return ReagentSource.B;

                if (IsOpen(ValveNumbers.P2_C) && IsCurrentState(CommonValveStates.Pump2C))
                    return ReagentSource.C;
            }

            return ReagentSource.None;
        }

        /// <summary>
        /// Closes every pump-1 valve first so only the chosen one ends up open; the argument's
        /// integer value is taken as the valve number. Choosing B also closes P2_B, so the B valves
        /// of both pumps are not left open together.
        /// </summary>
        public void OpenP1To(ValveNameP1 valve)
        {
            foreach (int v in ValveNumbers.P1_All)
                Close(v);

            Open((int)valve);
            if (valve == ValveNameP1.B)
                Close(ValveNumbers.P2_B);
        }

        /// <summary>
        /// Same steps as OpenP1To for pump 2: afterwards only the chosen pump-2 valve is open, and
        /// choosing B also closes P1_B.
        /// </summary>
        public void OpenP2To(ValveNameP2 valve)
        {
            foreach (int v in ValveNumbers.P2_All)
                Close(v);

            Open((int)valve);
            if (valve == ValveNameP2.B)
                Close(ValveNumbers.P1_B);
        }

        /// <summary>
        /// Starts from the same reset pattern so earlier routing does not linger, closes valve
        /// MAX_VALVES, then applies each source in turn. Ports WM_W3 and WM_P2 are deactivated
        /// rather than opened, undoing their activation in the reset; any other port's integer
        /// value is opened as a valve number. Because source2 is applied after source1, a BM_Purge
        /// in source2 closes valves 1 to 13 even if source1 had just opened one of them, while the
        /// reverse order leaves source2 open.
        /// </summary>
        public void Connect(WasteManifoldPort source1, WasteManifoldPort source2)
        {
            Action<WasteManifoldPort> SetBM = delegate(WasteManifoldPort port)
            {
                if (port == WasteManifoldPort.WM_W3 || port == WasteManifoldPort.WM_P2)
                    Deactivate((int)port);
                else
                {
                    Open((int)port);
                    if (port == WasteManifoldPort.BM_Purge)
                    {
                        // if purging, close all other WM BM valves
                        for (int v = 1; v <= 13; ++v)
                            Close(v);
                    }
                }
            };

            // reset WM
            Close((int)ValveName.BM_Purge);
            Close((int)ValveName.WM_W1);
            Close((int)ValveName.WM_W2);
            Activate((int)ValveName.WM_W3);
            Activate((int)ValveName.WM_P2);

            // close valve #34
            Close(ValveStateMachine.MAX_VALVES);

            // configure WM
            SetBM(source1);
            SetBM(source2);
        }

        /// <summary>
        /// Clearing every drive bit closes the normally closed valves and leaves the normally open
        /// ones (26, 32, 34) open; the activation afterwards is the only bit set when this returns.
        /// </summary>
        public void ResetAllValves()
        {
            Deactivate(ValveNumbers.All);

            // turn off 3-way WM valve #17 (ATM) so WM Man. Position #1 (aka "Waste") to BM valve #2 has a path to the Atmosphere
            Activate((int)ValveName.WM_W3);
        }

        /// <summary>
        /// Lists only the valves whose drive bit differs: onValves are active in vsm but not here,
        /// offValves active here but not in vsm, so the two lists give the changes that turn this
        /// state into vsm's.
        /// </summary>
        public void CompareActiveValves(ValveStateMachine vsm,
            out List<int> onValves, out List<int> offValves)
        {
            onValves = new List<int>();
            offValves = new List<int>();

            for (int i = 0; i < m_ValveLUT.Length; ++i)
            {
                int valve = i + 1;

                bool thisActive = this.IsActive(valve);
                bool thatActive = vsm.IsActive(valve);
                if (thisActive != thatActive)
                {
                    if (thatActive)
                        onValves.Add(valve);
                    else
                        offValves.Add(valve);
                }
            }
        }
    }
}
