/// <summary>
/// Holds one flag recording whether the new-area message was closed.
/// </summary>
public class PrestigeInformationData
{
    public bool newAreaIsAvailableMessageWasClosed;
}
