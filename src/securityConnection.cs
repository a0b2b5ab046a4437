/// <summary>
/// The endpoint a relay hands back: its IP (null until one is known) and port.
/// </summary>
public struct securityConnection
{
    public string ip;
    public int port;
}
