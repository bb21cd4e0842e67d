/// <summary>
/// Phase of a production stand, saved with its data. A stand is hidden until it can be built,
/// then built, and afterwards waits, produces, runs out of materials or breaks down.
/// </summary>
public enum StandState
{
    Hidden,
    Available,
    Building,
    Upgrading,
    Ready,
    Production,
    NoMaterials,
    Broken
}
