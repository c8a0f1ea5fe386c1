namespace Gen3Gui
{
    /// <summary>
    /// The date ranges the run lists filter by (DateTimeExtensions.FilterByDateType); the names, split into
    /// words, are the choices RunSelectViewModel offers. All leaves the range unchanged.
    /// </summary>
    public enum DateType
    {
        /// <summary>
        /// None is first, so it is the value default(DateType) gives.
        /// </summary>
        None,
        Today,
        Yesterday,
        ThisWeek,
        LastWeek,
        ThisMonth,
        LastMonth,
        ThisYear,
        LastYear,
        All
    }
}
