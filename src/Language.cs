/// <summary>
/// A language's country code paired with its display name.
/// </summary>
public class Language 
{
    public string countryCode;
    public string name;

    public Language(string countryCode, string name)
    {
        this.countryCode = countryCode;
        this.name = name;
    }
}
