namespace TransferService.Application.Tools;

/// <summary>
/// Runs a transfer and reports the position of the stream it moves (the bytes moved so far) while
/// it runs and once at its end.
/// </summary>
public static class ProgressTracking
{
    private static readonly TimeSpan ReportInterval = TimeSpan.FromMilliseconds(200);

    public static async Task<T> Run<T>(Stream stream, Func<Task<T>> action, Action<ulong> progress)
    {
        var task = action();
        while (await Task.WhenAny(task, Task.Delay(ReportInterval)) != task)
        {
            Report(stream, progress);
        }

        var result = await task;
        Report(stream, progress);
        return result;
    }

    public static Task Run(Stream stream, Func<Task> action, Action<ulong> progress) =>
        Run(stream, async () =>
        {
            await action();
            return true;
        }, progress);

    private static void Report(Stream stream, Action<ulong> progress)
    {
        // A stream that was closed by the transfer can no longer tell its position; callers such as
        // SafeFileWriter may pass no progress callback.
        if (progress != null && stream.CanSeek)
        {
            progress((ulong)stream.Position);
        }
    }
}
