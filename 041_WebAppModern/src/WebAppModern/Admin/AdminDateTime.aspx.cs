/*
 * Admin page that shows the stored date, time, time zone and daylight-saving setting and lets the
 * user save new values. On first load, Setup reads the current DateTimeInformation from the
 * database and fills the fields with invariant-culture parts. It also binds the system time-zone
 * list with the local zone selected, and disables the form while RunList reports the system busy.
 * On save, GetChangedDate rebuilds a date string from the fields and parses it. A failed parse
 * shows a status message; otherwise a new DateTimeInformation is written and the browser goes back
 * to the administration home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;

namespace WebAppModern.Admin
{
    public partial class AdminDateTime : AuthPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request fills the form, so values the user posted back are not
            // overwritten by the stored ones.
            if (!Page.IsPostBack)
            {
                Setup();
            }
        }

        protected void SetTextBoxInitialValue(RadTextBox textBox, string value)
        {
            textBox.Text = value;
            // Both the Text and the rendered value attribute are set, so the input carries the
            // value in its markup too.
            textBox.Attributes["value"] = value;
        }

        protected void SetTextBoxInitialValue(RadNumericTextBox textBox, string value)
        {
            textBox.Text = value;
            textBox.Attributes["value"] = value;
        }

        private void Setup()
        {
            // clear out any cached values
            TimeZoneInfo.ClearCachedData();
            // Cached time-zone and culture data are dropped so that TimeZoneInfo.Local and the
            // zone list reflect current system settings.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            DateTimeInformation dtm = ServiceLocator.Instance.Database.GetCurrentDateTimeInformation();
            RunList.HandleDBError(false);

            if (dtm != null)
            {
                System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

                SetTextBoxInitialValue(MonthTxt, dtm.DateTime.ToString("MM", invariantCulture));
                SetTextBoxInitialValue(DayTxt, dtm.DateTime.ToString("dd", invariantCulture));
                SetTextBoxInitialValue(YearTxt, dtm.DateTime.ToString("yyyy", invariantCulture));

                // "hh" is the 12-hour clock, so 14:05 gives "02", "05" and "PM"; GetChangedDate
                // needs the AM/PM field to get back to 14:05.
                SetTextBoxInitialValue(HourTxt, dtm.DateTime.ToString("hh", invariantCulture));
                SetTextBoxInitialValue(MinuteTxt, dtm.DateTime.ToString("mm", invariantCulture));
                SetTextBoxInitialValue(AmPmTxt, dtm.DateTime.ToString("tt", invariantCulture));

                var timeZones = TimeZoneInfo.GetSystemTimeZones().ToList();

                DaylightCheckbox.Checked = !dtm.DisableDaylightSavingTimeAdjustment;

                // If no system zone matches the local Id, this stays 0 and the first zone in the
                // list is selected.
                int localIndex = 0;

                List<string> timeZoneNames = new List<string>();

                TimeZoneInfo.ClearCachedData();

                foreach (var tz in timeZones)
                {
                    if (tz.Id == TimeZoneInfo.Local.Id)
                    {
                        // The count taken before the Add is the zone's position in timeZones,
                        // because every zone is added in order.
                        localIndex = timeZoneNames.Count();
                    }

                    timeZoneNames.Add(tz.DisplayName);
                }

                TimeZoneTxt.DataSource = timeZones;
                TimeZoneTxt.SelectedIndex = localIndex;
                TimeZoneTxt.DataBind();
            }


            // The busy check runs even when no stored date was found, so the warning can show over
            // an empty form.
            if (RunList.IsSystemBusy())
            {
                pnlRunWarning.Visible = true;
                EnableDisableForm(false);
            }
            else
            {
                pnlRunWarning.Visible = false;
                EnableDisableForm(true);
            }

        }

        private void EnableDisableForm(bool Enable)
        {
            MonthTxt.Enabled = Enable;
            DayTxt.Enabled = Enable;
            YearTxt.Enabled = Enable;

            HourTxt.Enabled = Enable;
            MinuteTxt.Enabled = Enable;
            AmPmTxt.Enabled = Enable;

            TimeZoneTxt.Enabled = Enable;
            DaylightCheckbox.Enabled = Enable;

            SaveButton.Enabled = Enable;
        }

        private void ShowStatus(string status)
        {
            StatusPanelWrapper.Visible = true;
            StatusLabel.Text = status;
        }

        protected void SaveSettings(object sender, EventArgs e)
        {
            // Busy state is checked again at save time because it may have changed since the page
            // was rendered.
            if (!RunList.IsSystemBusy())
            {
                pnlRunWarning.Visible = false;

                var timeZones = TimeZoneInfo.GetSystemTimeZones().ToList();
                DateTime newDateTime = GetChangedDate();
                // DateTime.MinValue is how GetChangedDate signals text that did not parse.
                if (newDateTime == DateTime.MinValue)
                {
                    ShowStatus("Invalid Date/Time");
                    return;
                }

                DateTimeInformation dtm = new DateTimeInformation();
                dtm.DateTime = newDateTime;
                // The dropdown index is mapped into a freshly fetched zone list, which must come
                // in the same order as the list bound in Setup.
                var tz = timeZones[TimeZoneTxt.SelectedIndex];
                dtm.TimeZone = tz.Id;
                dtm.DisableDaylightSavingTimeAdjustment = !DaylightCheckbox.Checked;

                ServiceLocator.Instance.Database.UpdateDateTimeInformation(dtm);
                RunList.HandleDBError(false);

                Response.Redirect("../AdministrationHome.aspx");
            }
            else
            {
                pnlRunWarning.Visible = true;
            }
        }

        protected void CancelSettings(object sender, EventArgs e)
        {
            Response.Redirect("../AdministrationHome.aspx");
        }

        private DateTime GetChangedDate()
        {
            string month = MonthTxt.Text;
            string day = DayTxt.Text;
            string year = YearTxt.Text;

            string hours = HourTxt.Text;
            string minutes = MinuteTxt.Text;
            string amPm = AmPmTxt.Text;


            // The invariant culture reads this as month/day/year, matching the field order; an
            // empty field leaves a string that fails to parse.
            string dateTime = month + "/" + day + "/" + year + " " + hours + ":" + minutes + " " + amPm;

            DateTime t = DateTime.MinValue;

            // On failure TryParse sets t to DateTime.MinValue, which the caller checks for.
            DateTime.TryParse(dateTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out t);

            return t;
        }

    }
}
