/// <summary>
/// The build's relay flags: isGFF goes through the AppVest relay, isDXYGFF through a local relay
/// on the host's port; with neither, clients connect directly.
/// </summary>
public class VerCheck
{
    public static readonly VerCheck Instance = new VerCheck();

    public bool isGFF;

    public bool isDXYGFF;
}
