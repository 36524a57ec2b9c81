// Stands in for the central syslog service (the log service). Base address: the meta key
// Public.Address.log_service -> {stubs}/syslog/. Serves:
//   POST api/syslog/v1/items   a JSON array of entries {ApplicationKey, Content, Context:[{Key, Value}],
//                              CorrelationId, Domain, Facility, HostName, LogLevel, LogTime, Message, Source}
//                              (enums as numbers); checks them, keeps them in memory and prints each on
//                              the console, one line each; 400 for a body that is not such an array
//   GET  api/syslog/v1/items   the entries received so far, oldest first (?applicationKey= &correlationId= filter)
using System.Collections.Concurrent;
using System.Text.Json;

namespace Stubs;

public static class SysLogStub
{
    // Severity names by SysLogLevel number (0 most severe); Facility names by SysLogFacility number.
    private static readonly string[] Levels = ["emerg", "alert", "crit", "error", "warning", "notice", "info", "debug"];
    private static readonly string[] Facilities = ["Application", "System", "Security", "Integration", "Diagnostics", "Billing"];

    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    public static void Map(WebApplication app, StubData data)
    {
        var received = new ConcurrentQueue<LogEntry>();
        var g = app.MapGroup("/syslog");

        g.MapPost("api/syslog/v1/items", async (HttpRequest request) =>
        {
            List<LogEntry>? entries;
            try
            {
                entries = await JsonSerializer.DeserializeAsync<List<LogEntry>>(request.Body, Web);
            }
            catch (JsonException e)
            {
                return Results.BadRequest(e.Message);
            }

            if (entries is null || entries.Any(e => e is null))
            {
                return Results.BadRequest("expected a JSON array of entries");
            }

            var invalid = entries.FirstOrDefault(e => Problem(e) is not null);
            if (invalid is not null)
            {
                return Results.BadRequest(Problem(invalid));
            }

            foreach (var entry in entries)
            {
                received.Enqueue(entry);
                Console.WriteLine(OneLine(entry));
            }

            return Results.Ok(new { received = entries.Count });
        });

        g.MapGet("api/syslog/v1/items", (string? applicationKey, string? correlationId) =>
            Results.Json(received
                .Where(e => applicationKey is null || string.Equals(e.ApplicationKey, applicationKey, StringComparison.OrdinalIgnoreCase))
                .Where(e => correlationId is null || e.CorrelationId == correlationId)
                .ToList(), Web));
    }

    private static string? Problem(LogEntry entry) =>
        string.IsNullOrWhiteSpace(entry.ApplicationKey) ? "ApplicationKey is required"
        : entry.LogLevel is < 0 or > 7 ? $"LogLevel {entry.LogLevel} is not 0..7"
        : entry.Facility < 0 || entry.Facility >= Facilities.Length ? $"Facility {entry.Facility} is unknown"
        : string.IsNullOrEmpty(entry.CorrelationId) ? "CorrelationId is required"
        : null;

    private static string OneLine(LogEntry e)
    {
        var context = string.Join(" ", (e.Context ?? []).Select(c => $"{c.Key}={c.Value}"));
        var line = $"syslog: {e.LogTime:O} {Levels[e.LogLevel]} {e.ApplicationKey} {Facilities[e.Facility]} " +
                   $"domain={e.Domain} source={e.Source} host={e.HostName} id={e.CorrelationId} | {e.Message} | {context}";
        if (!string.IsNullOrEmpty(e.Content)) line += $" | {e.Content}";
        return line.ReplaceLineEndings(" ");
    }

    public sealed class LogEntry
    {
        public string? ApplicationKey { get; set; }
        public string? Content { get; set; }
        public List<ContextEntry>? Context { get; set; }
        public string? CorrelationId { get; set; }
        public string? Domain { get; set; }
        public int Facility { get; set; }
        public string? HostName { get; set; }
        public int LogLevel { get; set; }
        public DateTime LogTime { get; set; }
        public string? Message { get; set; }
        public string? Source { get; set; }
    }

    public sealed class ContextEntry
    {
        public string? Key { get; set; }
        public string? Value { get; set; }
    }
}
