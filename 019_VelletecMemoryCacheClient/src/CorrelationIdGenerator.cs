namespace Velletec.MemoryCache.Client;

/// <summary>
/// Gives short ids, unique within the process, to tell connections apart in traces.
/// </summary>
internal static class CorrelationIdGenerator
{
    // Starts at a random point so ids from two runs seldom look alike.
    private static long _lastId = Random.Shared.NextInt64(1, int.MaxValue);

    public static string GetNextId() => Interlocked.Increment(ref _lastId).ToString("X");
}
