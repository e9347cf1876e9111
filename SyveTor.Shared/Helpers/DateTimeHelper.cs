/*
 * Computes week and month boundaries and swaps the date or time part of a DateTime.
 */
namespace SyveTor.Shared.Helpers;

/// <summary>
/// Weeks start on Monday; week 1 is the week that holds 1 January.
/// </summary>
public static class DateTimeHelper
{
    public static DateTime FirstDateOfWeek(int year, int weekNumber)
    {
        var firstOfYear = new DateTime(year, 1, 1);
        // (DayOfWeek + 6) % 7 counts days since Monday: if 1 January is a Thursday (4), this steps
        // back 3 days, into the previous year.
        var monday = firstOfYear.AddDays(-(((int)firstOfYear.DayOfWeek + 6) % 7));
        return monday.AddDays((weekNumber - 1) * 7);
    }

    public static DateTime LastDateOfWeek(int year, int weekNumber) => FirstDateOfWeek(year, weekNumber).AddDays(6);

    public static DateTime FirstDayOfMonth(DateTime date) => new(date.Year, date.Month, 1);

    /// <summary>
    /// The first day of the next month minus one day, so February of a leap year ends on the 29th.
    /// </summary>
    public static DateTime LastDayOfMonth(DateTime date) => FirstDayOfMonth(date).AddMonths(1).AddDays(-1);

    public static DateTime SetDate(this DateTime value, DateTime date) => date.Date + value.TimeOfDay;

    public static DateTime SetTime(this DateTime value, DateTime time) => value.Date + time.TimeOfDay;
}
