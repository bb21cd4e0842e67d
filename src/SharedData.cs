/*
 * Shared constants and static values used across scripts: scene names, fade timing in seconds,
 * colors, and a hex color string. The Color values are static fields rather than const because
 * Color cannot be const.
 */
using UnityEngine;

public sealed class SharedData : MonoBehaviour
{
    public const string SCENENAME_GAME = "Game";
    public const string SCENENAME_REGISTER = "Register";
    public const float FADE_DURATION = 2f;
    public const float FADE_DELAY = .25f;

    public static Color NAVY_BLUE = new Color(0.274f, 0.301f, 0.364f);
    public static Color ORANGE = new Color(0.894f, 0.529f, 0f);
    public static Color GREEN = new Color(0.4f, 0.7f, 0.1f);
    public static Color FADE_COLOR = Color.black;
    public static string lightGreen = "#8AD12FFF";
}
