/// <summary>
/// Which stand panel is shown: building a new stand or upgrading a built one.
/// </summary>
public enum StandPanel
{
    Build,
    Upgrade
}
