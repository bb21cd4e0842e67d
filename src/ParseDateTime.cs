/*
 * Turns stored timestamp strings into DateTime. Without created_at, date is read as a
 * DateTime.ToBinary long. Otherwise created_at is read at fixed character positions as
 * year-month-day, hour:minute:second, ending in a "±hh:mm" offset, and shifted by the offset hours
 * only.
 */
using System;

public class ParseDateTime
{
    public static DateTime GetDate(string created_at, string date)
    {
        if (string.IsNullOrEmpty(created_at))
            return DateTime.FromBinary(Convert.ToInt64(date));

        int year = Convert.ToInt32(created_at.Substring(0, 4));
        int month = Convert.ToInt32(created_at.Substring(5, 2));
        int day = Convert.ToInt32(created_at.Substring(8, 2));
        int hour = Convert.ToInt32(created_at.Substring(11, 2));
        int minute = Convert.ToInt32(created_at.Substring(14, 2));
        int secund = Convert.ToInt32(created_at.Substring(17, 2));
        int offsetHours = Convert.ToInt32(created_at.Substring(created_at.Length - 5, 2));
        bool offsetIsNegative = created_at.Substring(created_at.Length - 6, 1).Equals("-");

        DateTime dateTime = new DateTime(year, month, day, hour, minute, secund);
        // The offset is subtracted, so a 10:00 time with +02:00 becomes 08:00 and with -05:00
        // becomes 15:00. Offset minutes are ignored.
        return dateTime.AddHours(offsetHours * (offsetIsNegative ? 1 : -1));
    }

    public static DateTime GetDate(string date)
    {
        return DateTime.FromBinary(Convert.ToInt64(date));
    }
}
