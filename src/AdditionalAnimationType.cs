/// <summary>
/// The pointing hand shown with a tutorial step: none, in the world or on the canvas.
/// </summary>
public enum AdditionalAnimationType
{
    Null,
    SpriteRenderer,
    Image
}
