/*
 * Links a user to an instrument, with the instrument's user name and name, a nullable instrument
 * ID and display order, a token, a pending flag, status and notification settings.
 */
namespace MireVo.Shared.Model
{
    public class UsersInstrument : ModelBase
    {
        public int UsersInstrumentsID { get; set; }
        public int UserID { get; set; }
        public string InstrumentUserName { get; set; }
        public string InstrumentName { get; set; }
        public int? InstrumentID { get; set; }
        public InstrumentToken AuthToken { get; set; }
        public int? DisplayOrder { get; set; }
        public bool Pending { get; set; }
        public InstrumentStatus Status { get; set; }
        public NotificationSettings Notifications { get; set; }
    }
}
