using System;

public class PeriodOfTime
{
	public static DateTime GetEveningDateTime()
	{
		// Test mode makes the evening deadline just 10 seconds away.
		if (Testing.Instance != null && Testing.Instance.dailyLoginShorterTime)
		{
			return DateTime.UtcNow.AddSeconds(10);
		}
		else
		{
			return GetNextDateTime(Player.DateTimeUtcNow());
		}
	}

	public static DateTime GetEveningDateTime(DateTime dateTime)
	{
		return GetNextDateTime(dateTime);
	}

	static DateTime GetNextDateTime(DateTime dateTime)
	{
		// 23:00 on the given day; if the given time is already past it, 23:00 the next day.
		DateTime nextDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 0, 0);
		if (dateTime > nextDateTime)
		{
			nextDateTime = nextDateTime.AddDays(1);
		}

		return nextDateTime;
	}
}
