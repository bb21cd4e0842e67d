/*
 * Reply shapes for a company ranking: a ladder of company results plus the current company's
 * entry, which adds its rank.
 */
using System.Collections.Generic;

public class CompanyResultJSON
{
	public string company_name { get; set; }
	public int non_cheater_members_count { get; set; }

	/// <summary>
	/// ulong, so fan sums above int range still fit.
	/// </summary>
	public ulong fans_sum { get; set; }
}

public class CurrentCompanyResultJSON
{
	public string company_name { get; set; }
	public int non_cheater_members_count { get; set; }

	public ulong fans_sum { get; set; }

	public int rank { get; set; }
}

public class CompanyRankingJSON
{
	public List<CompanyResultJSON> ladder { get; set; }
	public CurrentCompanyResultJSON current_company { get; set; }
}
