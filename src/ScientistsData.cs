/// <summary>
/// Scientists state; count and time start from Scientists' starting constants.
/// </summary>
public class ScientistsData
{
    public float points = 0;
    public int numberOfScientists = Scientists.startNumberOfScientists;
    public float time = Scientists.startTime;
    public bool unlockingIsInProgress = true;
}
