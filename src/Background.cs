/// <summary>
/// Panel background; each name but Hidden is also the prefab name under
/// "Panels/Background/".
/// </summary>
public enum Background
{
    Hidden,
    Large,
    LargeMovedToLeft,
    LargeRectangular,
    LargeWithLines,
    MediumNavyBlue,
    MediumOrange,
    MediumToLarge,
    MediumWithDollars,
    MediumWithLines,
    Small,
    SmallMoreRectangular,
    SmallRectangular,
    SmallToMedium,
    SmallToMediumRectangular,
    SmallToMediumWithLines,
    Tasks,
    TasksWaiting,
    VerySmall,
    VerySmallNavyBlue
}
