/// <summary>
/// Raw material boxes the player owns; a new game starts with one.
/// </summary>
public enum RawMaterialBoxes
{
    One,
    Two,
    All
}
