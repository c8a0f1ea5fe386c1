namespace EvnoLiaActivities.Fluidic
{
    /// <summary>
    /// Enumeration of possible waste air source types.
    /// </summary>
    public enum WasteAirSource
    {
        ATM,
        VacuumPump
    }
}
