public class ScientistsData
{
    public float points = 0;
    public int numberOfScientists = 1;
    public float time = 7f;
    public bool unlockingIsInProgress = true;
}
