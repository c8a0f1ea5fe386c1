/*
 * Instrument record with its ID, name, serial number, linked user ID, an optional owner ID, two
 * flags, and created and updated timestamps.
 */
using System;

namespace MireVo.Shared.Model
{
  public class Instrument : ModelBase
  {
      public Int32 InstrumentID { get; set; }
      public String Name { get; set; }
      public String SerialNumber { get; set; }
      public Int32 UserID { get; set; }
      public Int32? OwnerID { get; set; }
      public Boolean SyncStatus { get; set; }
      public Boolean PushNotifications { get; set; }
      public DateTime CreatedDate { get; set; }
      public DateTime UpdatedDate { get; set; }
  }
  
}
