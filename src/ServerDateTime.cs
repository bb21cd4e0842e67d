/// <summary>
/// Shape of the server's time response; its datetime string is parsed with ParseDateTime.GetDate.
/// </summary>
public class ServerDateTime
{
    public string datetime;
}
