/*
 * Converts a run-type label into a RunType, removing spaces first; the label "User Runs" is mapped
 * to RunType.User before the general enum parse.
 */
using System; 
using TalviTo.Gen3.Services.SampleTrackingMgr;
using RunType = TalviTo.Gen3.Database.RunType;

namespace Gen3Gui
{
    public static class RunTypeExtensions
    {
        public static RunType GetRunType(string input)
        {
            string processedInput = input.Replace(" ", string.Empty);
            if (processedInput.Equals("UserRuns"))
            {
                return RunType.User; 
            }
            RunType runType = RunType.User;
            Enum.TryParse(processedInput, out runType);

            return runType;
        }
    }
}
