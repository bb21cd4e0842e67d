/// <summary>
/// Saved era. A struct, so a missing save gives era 0 until the production line is built.
/// </summary>
public struct EraData
{
    public int era;
}
