/*
 * Pairs a running task with its cancellation source; StopAsync cancels, then awaits it.
 */
namespace XPlaneConnector;

public record CommandTask(CancellationTokenSource TokenSource, Task RunningTask)
{
    public async Task StopAsync()
    {
        await TokenSource.CancelAsync();
        await RunningTask;
    }
}
