/*
 * Names the search scopes; All is 0, which is the default value.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public enum SearchAreas
    {
        All,
        ServiceToolLogs,
        ServiceLogs
    }
}
