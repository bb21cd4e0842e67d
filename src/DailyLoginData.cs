/*
 * Saved state of the login ladder: the reward array and the time until which every reward shows as
 * ticked.
 */
using System;

public class DailyLoginData
{
    public DailyLoginReward[] rewards;
    public DateTime timeWhenToShowAllTicks;
}
