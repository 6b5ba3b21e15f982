/// <summary>
/// Holds the two address strings, WSIP and httpIP, as one settings object.
/// </summary>
public class IPConfig
{
    public string WSIP;
    public string httpIP;
}
