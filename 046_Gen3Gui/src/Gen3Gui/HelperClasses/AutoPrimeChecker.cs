using MessageID = TalviTo.Gen3.Core.MessageID;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using RunQueryFilter = TalviTo.Gen3.Database.RunQueryFilter;
using TalviTo.Gen3.Services.WorkflowMgr;
using System;
using RunQueryResults = TalviTo.Gen3.Database.RunQueryResults;
using Run = TalviTo.Gen3.Database.Run;
using RunType = TalviTo.Gen3.Database.RunType;
using RunSortFields = TalviTo.Gen3.Database.RunSortFields;
using ParentStatusEnum = TalviTo.Gen3.Database.ParentStatusEnum;

namespace Gen3Gui.HelperClasses
{
  /// <summary>
  /// The AutoPrimeChecker asks a single question as its sole purpose in life:
  /// "Is the GUI and/or instrument being used recently enough that an auto-prime should be skipped?"
  /// </summary>
  public class AutoPrimeChecker
  {
    GuiClientControl m_CGC;

    /// <summary>
    /// The ctor sets defaults according to Engineering policy.
    /// </summary>
    public AutoPrimeChecker() {
      // Defaults apply until a caller overwrites the properties; AutoPrimeController replaces both
      // with configured values.
      MaxFluidicIdleTime = TimeSpan.FromDays(14);
      MaxRunCreatedTime = TimeSpan.FromHours(8);
      m_CGC = GuiClientControl.Instance;
    }

    /// <summary>
    /// Gets or sets the minimum frequency of auto-prime, in TimeSpan.
    /// </summary>
    public TimeSpan MaxFluidicIdleTime { get; set; }

    /// <summary>
    /// Gets or sets the max time spent in the "Ready to Samples".
    /// </summary>
    public TimeSpan MaxRunCreatedTime { get; set; }

     /// <summary>
     /// A null GetRuns result whose error text contains "No runs" counts as an empty result, not a
     /// failure. The match is case-sensitive.
     /// </summary>
     bool IsNoRuns(string sDBError) {
      return (null != sDBError) && (-1 < sDBError.IndexOf("No runs"));
    }

    /// <summary>
    /// Checks SampleTracker's DB for runs that would imply that the instrument and GUI are being used, making an auto-prime unlikely soon.
    /// </summary>
    /// <returns>
    /// The StateType that says just that, or an error state.
    /// </returns>
    public StateType IsRecentlyUsed( ) {

      Log("Checking Post-Hyb runs...");
      RunQueryFilter runQueryFilter = new RunQueryFilter();
      // The query window ends now and reaches back MaxFluidicIdleTime; with the 14-day default,
      // only runs from the last two weeks are returned.
      runQueryFilter.DateToFilter = DateTime.Now;
      runQueryFilter.DateFromFilter = DateTime.Now - MaxFluidicIdleTime;
      runQueryFilter.RunTypeFilter = RunType.PostHyb;
      runQueryFilter.SortType = RunSortFields.PostHybRunFolderName;
      runQueryFilter.SortDescending = true;

      StateType recentlyUsed = IsRecentlyUsed( runQueryFilter );
      // Error or Yes settles the answer at once. Only No goes on to the Service check.
      if( StateType.Error == recentlyUsed || StateType.Yes == recentlyUsed ) {
        return recentlyUsed;
      }

      Log("Checking Service runs...");
      // The same filter is reused, so the date window and sort order carry over; only the run type
      // changes.
      runQueryFilter.RunTypeFilter = RunType.Service;

      return IsRecentlyUsed( runQueryFilter );
    }


    StateType IsRecentlyUsed(RunQueryFilter filter) {

      // When true, every run is examined and non-hits are logged. When false, the loop returns at
      // the first hit.
      bool bTraceAllLists = false;
      
      RunQueryResults resultRuns = m_CGC.DBProvider.GetRuns(filter);
      StateType recentlyUsed = StateType.No;

      if (null == resultRuns){
        if (IsNoRuns(m_CGC.DBProvider.Error)){
          Log("IsRecentlyUsed: No: No recent runs found.");
          return StateType.No;
        }
        Log("Failed to GetRuns: " + m_CGC.DBProvider.Error );
        return StateType.Error;
      }

      if (0 < resultRuns.TotalRecords){
        Log(string.Format("{0} matching runs since {1}.", resultRuns.Runs.Length, filter.DateFromFilter));

        foreach( Run run in resultRuns.Runs ){
          TimeSpan ageOfUpdate = DateTime.Now - run.UpdatedDate;
          double ageOfUpdateDays = ageOfUpdate.TotalDays;


          string sDetails = string.Format( "Run of ParentStatus {0} last updated {1:0.0} days ago.", run.ParentStatus, ageOfUpdateDays);

          // Marks a hit and logs why. It does not end the loop itself; the check after the
          // branches does.
          Action<string> TestForHit = ( sReason ) => {

            Log(sDetails);
            Log("IsRecentlyUsed: Yes: " + sReason );
            recentlyUsed = StateType.Yes;
          };

          // Service runs count only when COMPLETE, at any age inside the query window. Other
          // statuses of a Service run never count.
          if (RunType.Service == run.RunType.Type) {
            if (ParentStatusEnum.COMPLETE == run.ParentStatus) {
              TestForHit("Service recently completed.");
            }

          } else if (ParentStatusEnum.ReadyForSamples == run.ParentStatus) {
            // A ReadyForSamples run counts only if it was updated within MaxRunCreatedTime. With
            // the 8-hour default (0.33 days), a run updated 0.5 days ago does not count.
            if( ageOfUpdateDays < MaxRunCreatedTime.TotalDays ) {
              TestForHit("Recently created run suggest instrument will be used soon.");
            }
          } else if( ParentStatusEnum.COMPLETE == run.ParentStatus || ParentStatusEnum.IN_PROGRESS == run.ParentStatus ) {
            // Complete or in-progress non-Service runs count at any age inside the query window.
            TestForHit("Recently complete or in-progress run.");
          }

          if (bTraceAllLists){
            if (StateType.No == recentlyUsed){
              Log(sDetails);
            }
          } else {
            if (StateType.No != recentlyUsed) {
              return recentlyUsed;
            }
          }


        }
      }

      Log("IsRecentlyUsed: No.");
      return StateType.No;
    }

    void Log(string sMessage) {
      m_CGC.Log.LogMessage("AutoPrimeChecker: " + sMessage , true);
    }


  }
}
