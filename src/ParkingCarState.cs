/// <summary>
/// Phase of a car on the parking, saved with its data. A new car is JustCreated; a car restored
/// from a save while it was driving in is reset to Init, the same state, so it drives in again.
/// </summary>
public enum ParkingCarState
{
    JustCreated,
    Init = JustCreated,
    Moving,
    Ready,
    Parked,
    WaitingToLeave
}
