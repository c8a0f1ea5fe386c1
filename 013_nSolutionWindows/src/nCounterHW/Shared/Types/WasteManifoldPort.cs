/*
 * Names the waste manifold's ports with the same integer values as their ValveName members, so a
 * cast between the two enums keeps the same valve.
 */
namespace nCounterHW.Shared.Types
{
    /// <summary>
    /// waste manifold的阀名
    /// </summary>
    public enum WasteManifoldPort
    {
        /// <summary>
        /// Value 14: the purge valve is part of this manifold as well as the WM_ valves.
        /// </summary>
        BM_Purge = ValveName.BM_Purge,
        WM_W1 = ValveName.WM_W1,
        WM_W2 = ValveName.WM_W2,
        WM_W3 = ValveName.WM_W3,
        WM_P2 = ValveName.WM_P2,
        WM_Waste = ValveName.WM_Waste
    }
}
