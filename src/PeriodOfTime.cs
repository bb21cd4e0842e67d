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
			return GetNextDateTime(DateTime.UtcNow);
		}
	}

	public static DateTime GetEveningDateTime(DateTime dateTime)
	{
		return GetNextDateTime(dateTime);
	}

	static DateTime GetNextDateTime(DateTime dateTime)
	{
		// 23:00 on the given day; if that has already passed by the current UTC clock, 23:00 the
		// next day.
		DateTime nextDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 0, 0);
		if (DateTime.UtcNow > nextDateTime)
		{
			nextDateTime = nextDateTime.AddDays(1);
		}

		return nextDateTime;
	}
}
