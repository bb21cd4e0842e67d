/*
 * Player ranking reply: a ladder of results plus the current player's entry with its rank; counts
 * use ulong, unlike PlayerJSON's int.
 */
using System.Collections.Generic;

public class PlayerResultJSON
{
	public string nick;
	public string country_code;

	public ulong money_earned;
	public ulong fans;
}

public class CurrentPlayerResultJSON
{
	public string nick;
	public string country_code;

	public ulong money_earned;
	public ulong fans;

	public int rank;
}

public class PlayerRankingJSON
{
	public List<PlayerResultJSON> ladder;
	public CurrentPlayerResultJSON current_player;
}
