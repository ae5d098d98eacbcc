// Stand-in for the client of the VR input service, which is outside this program: it never connects, so no reading arrives.
namespace RenneRia;

public readonly record struct VRInput(bool InvertBrakes, bool TrimSwap);

public sealed class VRInputClient : IDisposable
{
    public void Connect() => throw new InvalidOperationException("The VR input service is not available.");

    public VRInput? Poll() => null;

    public void Dispose()
    {
    }
}
