/// <summary>
/// Direction a parking car faces, which picks its sprite.
/// </summary>
public enum ParkingCarRotateDirection
{
    Up,
    Right,
    Down
}
