/*
 * Turns a spaced date-range label into a DateType and expands a DateType into local start and end
 * moments. FilterByDateType overwrites both ref bounds, relying on StartOfWeek to find Monday for
 * the week ranges.
 */
using System; 
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace Gen3Gui
{
    public static class DateTimeExtensions
    {
        public static DateType GetDateType(string input)
        {
            // Spaces are removed so a label like "This Week" matches the enum name ThisWeek.
            string processedInput = input.Replace(" ", string.Empty);
            DateType dateType = DateType.All;
            Enum.TryParse(processedInput, out dateType);

            return dateType;
        }

        // DayofWeek Enum is Sunday=0
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // The enum difference gives the days to step back; Wednesday (3) minus Monday (1) is
            // 2.
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                // Negative gaps wrap around a week: Sunday (0) minus Monday (1) is -1, plus 7
                // gives 6 days back to the previous Monday.
                diff += 7;
            }

            // .Date drops the time of day, giving midnight.
            return dt.AddDays(-1 * diff).Date;
        }

        public static void FilterByDateType(ref DateTime startDate, ref DateTime endDate, DateType dt)
        {
            int dayOfWeek = 7;

            // A DateType matching no branch, such as All, leaves both arguments as the caller
            // passed them.
            if (dt == DateType.Today)
            {
                startDate = DateTime.Today;
                // Each end is one second before the next period starts, so ranges run inclusively
                // to 23:59:59 of their last day.
                endDate = startDate.AddDays(1).AddSeconds(-1);
                
            }
            if (dt == DateType.Yesterday)
            {
                startDate = DateTime.Today.AddDays(-1);
                endDate = startDate.AddDays(1).AddSeconds(-1);

            }
            if (dt == DateType.ThisWeek)
            {
                startDate = DateTime.Now.StartOfWeek(DayOfWeek.Monday).Date;
                endDate = startDate.AddDays(dayOfWeek).AddSeconds(-1);

            }
            if (dt == DateType.LastWeek)
            {
                // Last week begins seven days before this week's Monday.
                startDate = DateTime.Now.StartOfWeek(DayOfWeek.Monday).AddDays(-dayOfWeek).Date;
                endDate = startDate.AddDays(dayOfWeek).AddSeconds(-1);

            }
            if (dt == DateType.ThisMonth)
            {
                startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                endDate = startDate.AddMonths(1).AddSeconds(-1);

            }
            if (dt == DateType.LastMonth)
            {
                startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
                endDate = startDate.AddMonths(1).AddSeconds(-1);

            }
            if (dt == DateType.ThisYear)
            {
                startDate = new DateTime(DateTime.Now.Year, 1, 1);
                endDate = startDate.AddYears(1).AddSeconds(-1);
            }
            if (dt == DateType.LastYear)
            {
                startDate = new DateTime(DateTime.Now.Year, 1, 1).AddYears(-1);
                endDate = startDate.AddYears(1).AddSeconds(-1);
            }
        }
    }
}
