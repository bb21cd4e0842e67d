/// <summary>
/// The five stands of the production line, by number.
/// </summary>
public enum Building
{
    Stand1,
    Stand2,
    Stand3,
    Stand4,
    Stand5
}
