namespace TalviTo.Gen3.WC
{
   public enum EmailStatusType
   {
      ReregistryRun = 0,
      AbortPostHyb = 1,		// End of post-hyb run due to manual abort
      ErrorPostHyb = 2,		// Post-hyb run ended because of an error
      CardPostHyb = 3,		// Post-hyb run successfully completed
      AbortScan = 4,			// End of scan terminated prematurely be user
      ErrorScan = 5,			// Scanning ended prematurely because of an error
      CardScanned = 6,		// Scan ended naturally, all cards scanned 
      CardProcessed = 7,		// Lanes stopped getting processed
      unknown = -1			// no email status for the run status (Helpers.GetEmailStatusTypeByRunStatus)
   }

   public enum EmailNotifyType
   {
      Progress = 0,
      /// <summary>
      /// Report takes the next value, 1. A member inserted before it would renumber Report.
      /// </summary>
      Report
   }
}
