/*
 * Tests the syslog client as an application uses it, getting loggers from containers built by
 * SysLogTestServices. In those containers the Custom target stores what it receives in Written,
 * and the Dropped callback stores entries no target could take. The tests cover level filtering,
 * context keys, correlation ids, the ILogger integration, the stdout, null, file and service
 * targets with their fallback, and the asynchronous queue with its batching and full-queue
 * behaviour. xUnit creates a new instance per test, so each test collects into its own queues.
 */
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Stubs;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Options;

namespace BackEnd.Tests.SysLog;

public class SysLogClientTests
{
    private readonly SysLogTestServices _t = new();

    [Fact]
    public void LogsDirectlyWithContextAndReturnsTheCorrelationId()
    {
        using var sp = _t.Build(o => o.UseInUnitTesting());

        // The builder adds an Order entry to this one logger's context, and Log returns the
        // correlation id that is also stored on the written item.
        var id = sp.GetRequiredService<ISysLogger<SysLogClientTests>>()
            .BuildUpon().AddContext("Order", "42").Build()
            .Log(SysLogLevel.Error, "order failed", null);

        var item = Assert.Single(_t.Written);
        Assert.Equal(id, item.CorrelationId);
        Assert.NotEqual(CorrelationId.Empty, id);
        Assert.Equal("42", item.Context["Order"]);
        // A typed logger uses the full name of its type argument as the source.
        Assert.Equal(typeof(SysLogClientTests).FullName, item.Source);
        Assert.Equal("order failed", item.Message);
    }

    [Fact]
    public void LevelsBelowTheConfiguredOneAreNotWritten()
    {
        using var sp = _t.Build(o => o.UseInUnitTesting());
        var logger = sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src");

        // Information is below the threshold used here by default, so Log writes nothing and
        // returns CorrelationId.Empty, while the warning passes.
        Assert.Equal(CorrelationId.Empty, logger.Log(SysLogLevel.Information, "skipped", null));
        logger.LogWarning("kept");

        Assert.Equal("kept", Assert.Single(_t.Written).Message);
    }

    [Fact]
    public void ConfiguredLogLevelRaisesTheDefault()
    {
        // The LogLevel key in configuration replaces the default threshold, so a Debug entry now
        // gets through.
        using var sp = _t.Build(o => o.UseInUnitTesting(), new Dictionary<string, string?> { ["LogLevel"] = "Debug" });

        sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src").Log(SysLogLevel.Debug, "debug", null);

        Assert.Equal(SysLogLevel.Debug, Assert.Single(_t.Written).LogLevel);
    }

    [Theory]
    [InlineData(" a")]
    [InlineData("A ")]
    public void ContextKeysThatMatchOnceTrimmedKeepTheLaterValue(string laterKey)
    {
        using var sp = _t.Build(o => o.UseInUnitTesting());

        // Both ' a' and 'A ' end up under the key 'a', ignoring surrounding spaces and case. The
        // later pair therefore replaces "1" with "2".
        sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src")
            .Log(SysLogLevel.Warning, "m", null, [new("a", "1"), new(laterKey, "2")]);

        Assert.Equal("2", Assert.Single(_t.Written).Context["a"]);
    }

    [Fact]
    public void CorrelationIdInTheContextIsReused()
    {
        using var sp = _t.Build(o => o.UseInUnitTesting());

        var id = sp.GetRequiredService<ISysLoggerFactory>().CreateLoggerBuilder("Src")
            .AddContext("CorrelationId", "abc-1").Build().LogError("x");

        Assert.Equal("abc-1", id);
    }

    [Fact]
    public void ILoggerStateScopesAndEventIdGoIntoTheContext()
    {
        var services = SysLogTestServices.Services();
        // AddSysLog on the logging builder routes ILogger calls into the client, with Collect as
        // the custom target.
        services.AddLogging(b => b.AddSysLog(o => o.UseInUnitTesting().Custom(_t.Collect)));
        using var sp = services.BuildServiceProvider();
        var logger = sp.GetRequiredService<ILogger<SysLogClientTests>>();

        using (logger.BeginScope("outer"))
        using (logger.BeginScope("inner"))
        {
            // Information is under the default threshold, so only the warning below reaches
            // Written.
            logger.LogInformation("not written");
            logger.LogWarning(new EventId(7), "Order {OrderId} failed", 42);
        }

        var item = Assert.Single(_t.Written);
        Assert.Equal(SysLogLevel.Warning, item.LogLevel);
        Assert.Equal("Order 42 failed", item.Message);
        Assert.Equal(typeof(SysLogClientTests).FullName, item.Source);
        Assert.Equal("42", item.Context["OrderId"]);
        // Besides the formatted message, the context gets the template, its named values, the
        // event id and the nested scopes joined with ' => '.
        Assert.Equal("Order {OrderId} failed", item.Context["_MessageTemplate"]);
        Assert.Equal("7", item.Context["_EventId"]);
        Assert.Equal("outer => inner", item.Context["_Scope"]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StdoutTargetWritesTheEntryToTheConsole(bool byUri)
    {
        using var sp = _t.Build(o =>
        {
            // Synchronous writing puts the entry on the console before Console.Out is restored.
            o.WriteSynchronous();
            if (byUri) o.SysLogUri("file://dev/stdout");
            else o.Targets(SysLoggerTarget.Stdout);
        });
        var message = "to stdout " + Guid.NewGuid();
        var output = new StringWriter();
        // Console.Out is swapped for a StringWriter and restored in finally, so later code gets
        // the real console back even if logging throws.
        var original = Console.Out;
        Console.SetOut(output);
        try
        {
            sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("StdoutSrc").LogWarning(message);
        }
        finally
        {
            Console.SetOut(original);
        }

        // The console format puts level, source and event id on one line and the message on the
        // next, indented by six spaces.
        Assert.Contains("warn: StdoutSrc[0]" + Environment.NewLine + "      " + message, output.ToString());
    }

    [Fact]
    public void NullUriDiscardsEntries()
    {
        using var sp = _t.Build(o => o.WriteSynchronous().SysLogUri("file://dev/null"));

        var id = sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src").LogError("gone");

        Assert.NotEqual(CorrelationId.Empty, id);
        Assert.Empty(_t.Written);
        Assert.Empty(_t.Dropped);
    }

    [Fact]
    public void FileTargetAppendsTheEntryToTheFile()
    {
        var path = Path.Combine(Path.GetTempPath(), $"syslog-{Guid.NewGuid():N}.log");
        try
        {
            // The second argument of CreateLoggerBuilder, d1, is written as a tab-separated field
            // before the source, level and message, and context entries are written as key=value.
            using (var sp = _t.Build(o => o.WriteSynchronous().Targets(SysLoggerTarget.File).SysLogUri(new Uri(path))))
            {
                sp.GetRequiredService<ISysLoggerFactory>().CreateLoggerBuilder("FileSrc", "d1")
                    .AddContext("Order", "42").Build().LogError("written to file");
            }

            var text = File.ReadAllText(path);
            Assert.Contains("\td1\tFileSrc\tError\twritten to file", text);
            Assert.Contains("Order=42", text);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void UnreachableSysLogServiceFallsBackToTheNextTarget()
    {
        // FreePort gives a port with nothing listening, so the service call fails. The entry then
        // goes to the Custom fallback, where it counts as written, not dropped.
        var deadAddress = $"http://127.0.0.1:{StubServer.FreePort()}/syslog/";
        using var sp = _t.Build(o => o.WriteSynchronous().SysLogUri(deadAddress).FallbackTo(SysLoggerTarget.Custom));

        var id = sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src").LogError("service down");

        Assert.Equal(id, Assert.Single(_t.Written).CorrelationId);
        Assert.Empty(_t.Dropped);
    }

    [Fact]
    public void EntriesNoTargetCouldWriteGoToDropped()
    {
        var services = SysLogTestServices.Services();
        // The target and the fallback are both the throwing Custom writer, so the entry ends up in
        // the Dropped callback.
        services.AddSysLog(o => o.WriteSynchronous().Targets(SysLoggerTarget.Custom).FallbackTo(SysLoggerTarget.Custom)
            .Custom((_, _) => throw new IOException("target down")).Dropped(_t.CollectDropped));
        using var sp = services.BuildServiceProvider();

        sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src").LogError("lost?");

        Assert.Equal("lost?", Assert.Single(_t.Dropped).Message);
    }

    [Fact]
    public void AsynchronousQueueWritesInBatchesAndFlushesOnDispose()
    {
        var batches = new List<int>();
        var services = SysLogTestServices.Services();
        // Batches hold at most two items, so five entries take at least three calls to the writer.
        services.AddSysLog(o => o.WriteAsynchronous(maxItemsToWriteAtOnce: 2).Targets(SysLoggerTarget.Custom).Custom((items, _) =>
        {
            var list = items.ToList();
            // The writer may run off the test thread, so the list of batch sizes is locked.
            lock (batches) batches.Add(list.Count);
            foreach (var item in list) _t.Written.Enqueue(item);
            return Task.CompletedTask;
        }));
        var sp = services.BuildServiceProvider();
        var logger = sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src");

        for (var i = 0; i < 5; i++) logger.LogError($"queued {i}");
        // Disposing the provider flushes the queue, so all five entries are written before the
        // asserts run.
        sp.Dispose();

        Assert.Equal(5, _t.Written.Count);
        Assert.All(batches, size => Assert.InRange(size, 1, 2));
    }

    [Fact]
    public void FullQueueThatDoesNotBlockHandsEntriesToTheFallback()
    {
        var firstWrite = new TaskCompletionSource();
        var release = new TaskCompletionSource();
        var calls = 0;
        var services = SysLogTestServices.Services();
        services.AddSysLog(o =>
        {
            // The first call blocks until release completes, which keeps the writer busy. Every
            // later call, including those to the fallback, goes to Written.
            o.WriteAsynchronous(1).Targets(SysLoggerTarget.Custom).FallbackTo(SysLoggerTarget.Custom).Custom(async (items, _) =>
            {
                if (Interlocked.Increment(ref calls) == 1)
                {
                    firstWrite.SetResult();
                    await release.Task;
                    return;
                }
                foreach (var item in items) _t.Written.Enqueue(item);
            });
            // With a queue of one that does not block, the first entry is being written and the
            // second sits in the queue. The third therefore finds the queue full and goes straight
            // to the fallback, making it the only item in Written.
            o.SysLoggerTarget.Asynchronous.QueueSize = 1;
            o.SysLoggerTarget.Asynchronous.BlockWhenQueueIsFull = false;
        });
        using var sp = services.BuildServiceProvider();
        var logger = sp.GetRequiredService<ISysLoggerFactory>().CreateLogger("Src");

        logger.LogError("being written");
        // Waiting for the first write ensures the first entry has left the queue before the next
        // two are logged.
        Assert.True(firstWrite.Task.Wait(TimeSpan.FromSeconds(10)));
        logger.LogError("queued");
        logger.LogError("rejected");

        Assert.Equal("rejected", Assert.Single(_t.Written).Message);
        // The blocked first write is released so the writer can finish when the provider is
        // disposed at the end of the test.
        release.SetResult();
    }
}
