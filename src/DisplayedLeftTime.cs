/*
 * Static helpers that turn a seconds count into countdown text in several layouts, built from
 * TimeSpan parts with zero-padded hours, minutes and seconds.
 */
using System;

public class DisplayedLeftTime : UnityEngine.MonoBehaviour
{
    public static string WithoutSquareBrackets(float timeLeft)
    {
        var ts = TimeSpan.FromSeconds(timeLeft);
        return $"{Hours(ts)}h{Minutes(ts)}m{Seconds(ts)}s";
    }

    /// <summary>
    /// Hours are dropped and minutes stay unpadded: 65 seconds gives "1:05".
    /// </summary>
    public static string WithoutSquareBracketsOnlyMinutesAndSeconds(float timeLeft)
    {
        var ts = TimeSpan.FromSeconds(timeLeft);
        return $"{Minutes(ts, totalWidth: 1)}:{Seconds(ts)}";
    }

    /// <summary>
    /// Days fold into hours, so 90061 seconds (1 day, 1 h, 1 m, 1 s) reads "25h01m01s".
    /// </summary>
    private static string Hours(TimeSpan time)
    {
        return (time.Days * 24 + time.Hours).ToString().PadLeft(2, '0');
    }

    private static string Minutes(TimeSpan time, int totalWidth = 2)
    {
        return time.Minutes.ToString().PadLeft(totalWidth, '0');
    }

    private static string Seconds(TimeSpan time)
    {
        return time.Seconds.ToString().PadLeft(2, '0');
    }

    public static string WithoutSquareBracketsAndWithoutZeros(float timeLeft)
    {
        // The quarter-second nudge lifts values just under a whole second. Zero parts vanish, so
        // 3605 seconds gives "1h5s". Anything up to one second, including zero or negative, gives
        // "1s".
        var ts = TimeSpan.FromSeconds(timeLeft + 0.25f);
        var days = ts.Days == 0 ? string.Empty : ts.Days.ToString() + "d";
        var hours = ts.Hours == 0 ? string.Empty : ts.Hours.ToString() + "h";
        var minutes = ts.Minutes == 0 ? string.Empty : ts.Minutes.ToString() + "m";
        var seconds = ts.Seconds == 0 ? string.Empty : ts.Seconds.ToString() + "s";

        if (ts.TotalSeconds <= 1)
        {
            return "1s";
        }

        return $"{days}{hours}{minutes}{seconds}";
    }

    public static string WithoutSquareBracketsAndWithoutZerosOnlyMinutes(float timeLeft)
    {
        // Convert.ToInt32 rounds to the nearest minute, with ties to even: 90 seconds becomes
        // about 1.504 minutes and shows "2m".
        return Convert.ToInt32(TimeSpan.FromSeconds(timeLeft + 0.25f).TotalMinutes) + "m";
    }

    public static string WithoutSquareBracketsAndWithoutZerosOnlyHoursAndMinutes(float timeLeft)
    {
        var ts = TimeSpan.FromSeconds(timeLeft + 0.25f);
        var minutes = ts.Minutes + "m";

        // Under an hour only minutes show, so 30 seconds gives "0m". Otherwise whole hours, days
        // included, come first: 5400 seconds gives "1h30m".
        if (ts.TotalHours < 1)
        {
            return minutes;
        }

        return Convert.ToInt32(Math.Floor(ts.TotalHours)) + "h" + minutes;
    }

    public static string WithSquareBrackets(float timeLeft)
    {
        var ts = TimeSpan.FromSeconds(timeLeft);

        // Whole hours, days included, so a day or more keeps its hours.
        if (ts.TotalMinutes < 1)
        {
            return $"[{Seconds(ts)}s]";
        }

        if (ts.TotalHours < 1)
        {
            return $"[{Minutes(ts)}m{Seconds(ts)}s]";
        }

        return $"[{Hours(ts)}h{Minutes(ts)}m{Seconds(ts)}s]";
    }
}
