// Stands in for the Velletec memory cache server (TCP, 127.0.0.1:11311 under start.sh): the subset of
// the memcached text protocol that Velletec.MemoryCache.Client's TextCommands speak (get, set,
// delete) plus the product's own "bramezo_list_collection <collection>" (one "KEY <key>" line per
// key that begins with "<collection>_", then END). Items are kept in memory, with their expiry
// (exptime: 0 never, up to 30 days seconds from now, above that a Unix time).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs;

public static class MemoryCacheStub
{
    private const long MaxRelativeExpTime = 30 * 24 * 3600;

    private sealed record Item(uint Flags, byte[] Data, DateTimeOffset? Expires)
    {
        public bool IsExpired => Expires.HasValue && Expires.Value <= DateTimeOffset.UtcNow;
    }

    /// <summary>Listens on 127.0.0.1:port (bound when the task completes) until ct is cancelled.</summary>
    public static Task StartAsync(int port, CancellationToken ct)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var items = new ConcurrentDictionary<string, Item>(StringComparer.Ordinal);
        ct.Register(listener.Stop);
        _ = AcceptLoopAsync(listener, items, ct);
        return Task.CompletedTask;
    }

    private static async Task AcceptLoopAsync(TcpListener listener, ConcurrentDictionary<string, Item> items, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(ct).ConfigureAwait(false);
            }
            catch (Exception) when (ct.IsCancellationRequested)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }
            _ = ServeAsync(client, items, ct);
        }
    }

    private static async Task ServeAsync(TcpClient client, ConcurrentDictionary<string, Item> items, CancellationToken ct)
    {
        using (client)
        {
            // Reads are buffered; answers go straight to the socket (a BufferedStream can't switch
            // from reading to writing on a network stream while pipelined commands wait in its buffer).
            var network = client.GetStream();
            var stream = new BufferedStream(network);
            ct.Register(client.Close);
            try
            {
                string? line;
                while ((line = await ReadLineAsync(stream, ct).ConfigureAwait(false)) != null)
                {
                    var answer = await HandleAsync(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), stream, items, ct).ConfigureAwait(false);
                    if (answer == null)
                        return; // quit, or the data block was cut off
                    await network.WriteAsync(answer, ct).ConfigureAwait(false);
                }
            }
            catch (Exception) when (ct.IsCancellationRequested)
            {
            }
            catch (IOException)
            {
                // the client went away
            }
        }
    }

    private static async Task<byte[]?> HandleAsync(string[] words, Stream stream, ConcurrentDictionary<string, Item> items, CancellationToken ct)
    {
        if (words.Length == 0)
            return Ascii("ERROR\r\n");

        switch (words[0])
        {
            case "get" when words.Length >= 2:
            {
                var answer = new MemoryStream();
                foreach (var key in words.Skip(1))
                {
                    if (TryGetLive(items, key, out var item))
                    {
                        answer.Write(Ascii($"VALUE {key} {item.Flags} {item.Data.Length}\r\n"));
                        answer.Write(item.Data);
                        answer.Write(Ascii("\r\n"));
                    }
                }
                answer.Write(Ascii("END\r\n"));
                return answer.ToArray();
            }
            case "set" when words.Length is 5 or 6:
            {
                if (!uint.TryParse(words[2], out var flags) || !long.TryParse(words[3], out var expTime) ||
                    !int.TryParse(words[4], out var length) || length < 0)
                    return Ascii("CLIENT_ERROR bad command line format\r\n");
                var data = new byte[length + 2];
                if (!await ReadExactlyAsync(stream, data, ct).ConfigureAwait(false))
                    return null;
                if (data[length] != '\r' || data[length + 1] != '\n')
                    return Ascii("CLIENT_ERROR bad data chunk\r\n");
                // Keys are stored whatever their length, while a memcached server refuses keys
                // longer than 250 bytes with a CLIENT_ERROR.
                items[words[1]] = new Item(flags, data[..length], Expiry(expTime));
                return words.Length == 6 && words[5] == "noreply" ? [] : Ascii("STORED\r\n");
            }
            case "delete" when words.Length >= 2:
                // Delete answers even when the line ends in noreply, and ignores any words after
                // the key, whereas a memcached server sends nothing back for noreply.
                return Ascii(items.TryRemove(words[1], out var removed) && !removed.IsExpired ? "DELETED\r\n" : "NOT_FOUND\r\n");
            case "bramezo_list_collection" when words.Length == 2:
            {
                var answer = new StringBuilder();
                var prefix = words[1] + "_";
                foreach (var key in items.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).Order(StringComparer.Ordinal))
                {
                    if (TryGetLive(items, key, out _))
                        answer.Append("KEY ").Append(key).Append("\r\n");
                }
                answer.Append("END\r\n");
                return Ascii(answer.ToString());
            }
            case "quit":
                return null;
            // Other memcached commands, such as add, replace, append, gets, incr or touch, get a
            // plain ERROR here, unlike a memcached server, which carries them out.
            default:
                return Ascii("ERROR\r\n");
        }
    }

    private static DateTimeOffset? Expiry(long expTime)
    {
        if (expTime == 0)
            return null;
        if (expTime < 0)
            return DateTimeOffset.MinValue; // already expired
        return expTime > MaxRelativeExpTime
            ? DateTimeOffset.FromUnixTimeSeconds(expTime)
            : DateTimeOffset.UtcNow.AddSeconds(expTime);
    }

    private static bool TryGetLive(ConcurrentDictionary<string, Item> items, string key, out Item item)
    {
        if (items.TryGetValue(key, out item!))
        {
            if (!item.IsExpired)
                return true;
            items.TryRemove(new KeyValuePair<string, Item>(key, item));
        }
        return false;
    }

    private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    /// <summary>Reads up to CRLF (a line longer than 2048 bytes ends the connection); null at end of stream.</summary>
    private static async Task<string?> ReadLineAsync(Stream stream, CancellationToken ct)
    {
        var line = new List<byte>();
        var one = new byte[1];
        while (await stream.ReadAsync(one, ct).ConfigureAwait(false) == 1)
        {
            if (one[0] == '\n')
                return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
            line.Add(one[0]);
            if (line.Count > 2048)
                return null;
        }
        return null;
    }

    private static async Task<bool> ReadExactlyAsync(Stream stream, byte[] buffer, CancellationToken ct)
    {
        try
        {
            await stream.ReadExactlyAsync(buffer, ct).ConfigureAwait(false);
            return true;
        }
        catch (EndOfStreamException)
        {
            return false;
        }
    }
}
