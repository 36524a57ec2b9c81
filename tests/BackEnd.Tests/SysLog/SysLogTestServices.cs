/*
 * Builds containers the way an application would and gives the tests two thread-safe queues:
 * Written holds what the custom target receives and Dropped holds what the client drops. Build
 * wires both callbacks in before the test's own configuration runs, so a test can still replace
 * the target, for example with stdout or a file.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.SysLog.Client;
using Velletec.SysLog.Client.Options;

namespace BackEnd.Tests.SysLog;

/// <summary>Builds a container the way a user of the client does, and collects what a custom target receives.</summary>
internal sealed class SysLogTestServices
{
    /// <summary>
    /// These are concurrent queues because asynchronous writes may enqueue from another thread.
    /// </summary>
    public ConcurrentQueue<ISysLoggerItem> Written { get; } = new();

    public ConcurrentQueue<ISysLoggerItem> Dropped { get; } = new();

    public Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> Collect => (items, _) =>
    {
        foreach (var item in items) Written.Enqueue(item);
        return Task.CompletedTask;
    };

    public Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> CollectDropped => (items, _) =>
    {
        foreach (var item in items) Dropped.Enqueue(item);
        return Task.CompletedTask;
    };

    public static ServiceCollection Services(IDictionary<string, string?>? settings = null)
    {
        var services = new ServiceCollection();
        // An IConfiguration singleton is registered in every case, empty when no settings are
        // given, because the client reads settings such as LogLevel from it.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings ?? new Dictionary<string, string?>()).Build());
        return services;
    }

    public ServiceProvider Build(Action<SysLogClientOptions> configure, IDictionary<string, string?>? settings = null)
    {
        var services = Services(settings);
        services.AddSysLog(o => configure(o.Custom(Collect).Dropped(CollectDropped)));
        return services.BuildServiceProvider();
    }
}
