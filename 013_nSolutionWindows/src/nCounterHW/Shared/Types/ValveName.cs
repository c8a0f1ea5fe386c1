namespace nCounterHW.Shared.Types
{
    /// <summary>
    /// 所有阀门的名字，显示在diagram页面上
    /// </summary>
    public enum ValveName
    {
        /// <summary>
        /// L1通往1#流动池
        /// </summary>
        BM_L1 = 1,
        /// <summary>
        /// L2通往2#流动池
        /// </summary>
        BM_L2 = 2,
        /// <summary>
        /// L3通往3#流动池
        /// </summary>
        BM_L3 = 3,
        /// <summary>
        /// L4通往8#流动池
        /// </summary>
        BM_L4 = 4,
        /// <summary>
        /// L5通往9#流动池
        /// </summary>
        BM_L5 = 5,
        /// <summary>
        /// L6通往10#流动池
        /// </summary>
        BM_L6 = 6,
        /// <summary>
        /// L7通往15#流动池
        /// </summary>
        BM_L7 = 7,
        /// <summary>
        /// L8通往16#流动池
        /// </summary>
        BM_L8 = 8,
        /// <summary>
        /// L9通往17#流动池
        /// </summary>
        BM_L9 = 9,
        /// <summary>
        /// L10通往4#流动池
        /// </summary>
        BM_L10 = 10,
        /// <summary>
        /// L11通往5#流动池
        /// </summary>
        BM_L11 = 11,
        /// <summary>
        /// L12通往6#流动池
        /// </summary>
        BM_L12 = 12,
        /// <summary>
        /// L13通往7#流动池
        /// </summary>
        BM_L13 = 13,
        /// <summary>
        /// BM_Purge
        /// </summary>
        BM_Purge = 14,
        //=================================================
        /// <summary>
        /// W1
        /// </summary>
        WM_W1 = 15,
        /// <summary>
        /// W2
        /// </summary>
        WM_W2 = 16,
        /// <summary>
        /// W3
        /// </summary>
        WM_W3 = 17,
        /// <summary>
        /// W4
        /// </summary>
        WM_P2 = 18,
        //=================================================
        /// <summary>
        /// MC4
        /// </summary>
        AM_4 = 19,
        /// <summary>
        /// MC3
        /// </summary>
        AM_3 = 20,
        /// <summary>
        /// MC2
        /// </summary>
        AM_2 = 21,
        /// <summary>
        /// MC1
        /// </summary>
        AM_1 = 22,
        //=================================================
        /// <summary>
        /// PressureSump
        /// </summary>
        PM_PressureSump = 23,
        /// <summary>
        /// Vacuum
        /// </summary>
        PM_VacuumPump = 24,
        //=================================================
        /// <summary>
        /// P1_ATM
        /// </summary>
        P1_ATM = 25,
        /// <summary>
        /// P1_Waste
        /// </summary>
        P1_Waste = 26,
        /// <summary>
        /// P1_A
        /// </summary>
        P1_A = 27,
        /// <summary>
        /// P1_CM
        /// </summary>
        P1_CM = 28,
        /// <summary>
        /// P1_B
        /// </summary>
        P1_B = 29,
        //=================================================
        /// <summary>
        /// P2_B
        /// </summary>
        P2_B = 30,
        /// <summary>
        /// P2_C
        /// </summary>
        P2_C = 31,
        /// <summary>
        /// P2_CM
        /// </summary>
        P2_CM = 32,
        /// <summary>
        /// P2_ATM
        /// </summary>
        P2_ATM = 33,
        //=================================================
        /// <summary>
        /// Waste
        /// </summary>
        WM_Waste = 34,
    }

    /// <summary>
    /// Manifold1的阀名
    /// </summary>
    public enum ValveNameP1
    {
        /// <summary>
        /// Each member takes its number from ValveName, so a cast between the two enums names the
        /// same valve. For example, (ValveName)ValveNameP1.ATM is P1_ATM, value 25. Renumbering
        /// ValveName silently changes these values too.
        /// </summary>
        ATM = ValveName.P1_ATM,
        Waste = ValveName.P1_Waste,
        A = ValveName.P1_A,
        CM = ValveName.P1_CM,
        /// <summary>
        /// B here is 29, while ValveNameP2.B is 30. Members with the same short name on the two
        /// manifolds are different valves, with different integer values.
        /// </summary>
        B = ValveName.P1_B
    }

    /// <summary>
    /// Manifold2的阀名
    /// </summary>
    public enum ValveNameP2
    {
        /// <summary>
        /// The values run 30 to 33 in ValveName order, so B is lowest here and ATM highest. In
        /// ValveNameP1, ATM is lowest at 25.
        /// </summary>
        B = ValveName.P2_B,
        C = ValveName.P2_C,
        CM = ValveName.P2_CM,
        /// <summary>
        /// CM and ATM are 32 and 33 here, not the 28 and 25 used in ValveNameP1.
        /// </summary>
        ATM = ValveName.P2_ATM,
    }
}
