/*
 * Immutable pair of a command string and its description, fixed at construction.
 */
namespace XPlaneConnector;

public sealed class XPlaneCommand(string command, string description)
{
    public string Command
    {
        get { return command; }
    }

    public string Description
    {
        get { return description; }
    }
}
