using System.Collections.Generic;

/// <summary>
/// Field names match the JSON keys the server expects.
/// </summary>
public class CompanyUpgradeJSON
{
    public string name;
    public int level;
}

public class CompanyUpgradeContainerJSON
{
    public List<CompanyUpgradeJSON> upgrades;
    public int company_points_to_subtract;
}
