/// <summary>
/// Effect of a kite power-up.
/// </summary>
public enum KitePowerupType
{
    CheaperBuildingsUpgrade,
    CheaperRawMaterials,
    HigherTapPower
}
