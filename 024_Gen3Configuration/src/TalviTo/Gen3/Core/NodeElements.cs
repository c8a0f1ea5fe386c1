/*
 * Names eighteen nodes with fixed values, System through LifeTime as 0 to 17, plus a NoElement
 * marker.
 */
namespace TalviTo.Gen3.Core
{
    public enum NodeElements
    {
        System = 0,
        Service = 1,
        Certificate = 2,
        Debug = 3,
        Database = 4,
        Folders = 5,
        CustomShell = 6,
        WebService = 7,
        Simulate = 8,
        WorkflowService = 9,
        DatabaseService = 10,
        InstrumentGui = 11,
        BottleLevels = 12,
        Waste = 13,
        Cleaning = 14,
        Elution = 15,
        Immobilization = 16,
        LifeTime = 17,
        /// <summary>
        /// Given -1 so it lies outside the 0 to 17 range of the named nodes.
        /// </summary>
        NoElement = -1
    }
}
