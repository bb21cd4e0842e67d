/// <summary>
/// Side a panel slides in from; anything but Left and Right slides in from below.
/// </summary>
public enum Direction
{
    Bottom,
    Left,
    Right,
    Unspecified
}
