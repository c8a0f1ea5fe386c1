/*
 * Notification choices for one user-instrument link, optionally tied to a single run, with two
 * flags and a reminder number.
 */
namespace MireVo.Shared.Model
{
  public class NotificationSettings : ModelBase
  {
      public int UsersInstrumentsID { get; set; }
      public int? RunID { get; set; }
      public bool NotifyComplete { get; set; }
      public bool NotifyError { get; set; }
      public int NotifyReminder { get; set; }
  }
}
