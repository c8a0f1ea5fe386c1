namespace WebAppModern.Admin
{
    public partial class AdminDateTime
    {
        protected global::System.Web.UI.WebControls.Panel pnlRunWarning;

        protected global::System.Web.UI.WebControls.Label lblDate;

        protected global::Telerik.Web.UI.RadNumericTextBox MonthTxt;

        protected global::Telerik.Web.UI.RadNumericTextBox DayTxt;

        protected global::Telerik.Web.UI.RadNumericTextBox YearTxt;

        protected global::System.Web.UI.WebControls.Label lblTime;

        protected global::Telerik.Web.UI.RadNumericTextBox HourTxt;

        protected global::Telerik.Web.UI.RadNumericTextBox MinuteTxt;

        protected global::Telerik.Web.UI.RadTextBox AmPmTxt;

        protected global::System.Web.UI.WebControls.Label lblTimeZone;

        protected global::Telerik.Web.UI.RadDropDownList TimeZoneTxt;

        protected global::System.Web.UI.WebControls.CheckBox DaylightCheckbox;

        protected global::System.Web.UI.WebControls.Panel StatusPanelWrapper;

        protected global::System.Web.UI.WebControls.Label StatusLabel;

        protected global::System.Web.UI.WebControls.Button CloseButton;

        protected global::System.Web.UI.WebControls.Button SaveButton;
    }
}
