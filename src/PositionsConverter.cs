using UnityEngine;

/// <summary>
/// Screen positions for UI placed over the game world.
/// </summary>
public static class PositionsConverter
{
    /// <summary>
    /// Where the player last tapped, in screen coordinates.
    /// </summary>
    public static Vector3 GetMousePosition()
    {
        return Input.mousePosition;
    }

    public static Vector3 ConvertCurrentWorldPositionToScreenPosition(this Vector3 worldPosition)
    {
        return Camera.main.WorldToScreenPoint(worldPosition);
    }
}
