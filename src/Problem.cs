/// <summary>
/// Known problems reported to the server once each; the name is the report's title.
/// </summary>
public enum Problem
{
    CheckInternetConnection,
    ParkingCars,
    TokenInVersion102,
    WrongDateAndToken
}
