/// <summary>
/// One country's entry in a fans ranking, with its rank.
/// </summary>
public class FansBattleJSON
{
	public int rank { get; set; }
	public string country_code { get; set; }
	public ulong total_fans { get; set; }
}
