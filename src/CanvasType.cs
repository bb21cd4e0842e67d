/// <summary>
/// Canvas that pooled animation objects are placed under: above or below the game's UI.
/// </summary>
public enum CanvasType
{
    AboveUI,
    BelowUI
}
