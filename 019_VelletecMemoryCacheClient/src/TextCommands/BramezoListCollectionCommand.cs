/*
 * Asks the server for the keys of a named collection using one text line, then reads reply lines
 * until END. Each KEY reply becomes a CacheObject that holds only that key, with empty data. Any
 * other status goes to HandleError, and the loop continues unless that call throws. The
 * synchronous and asynchronous paths build the same request and parse the reply the same way.
 */
using System.Text;

using Velletec.MemoryCache.Client.Tracing;
using Velletec.MemoryCache.Shared;

namespace Velletec.MemoryCache.Client.TextCommands;

internal class BramezoListCollectionCommand : CommandBase
{
    private readonly string Collection;

    public BramezoListCollectionCommand(string collection)
    {
        Collection = collection;
    }

    public void SendRequest(Stream stream)
    {
        // The request is a single CRLF-terminated ASCII line. Flush pushes it out of the
        // connection's buffered stream before the reply is read.
        var commandLine = $"bramezo_list_collection {Collection}\r\n";
        stream.Write(Encoding.ASCII.GetBytes(commandLine));
        stream.Flush();
    }

    public async ValueTask SendRequestAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var commandLine = $"bramezo_list_collection {Collection}\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(commandLine)).ConfigureAwait(false);
        await stream.FlushAsync().ConfigureAwait(false);
    }

    public Result ParseResponse(Stream stream)
    {
        var response = ReadResponseLine(stream);
        var result = new Result();

        // For example, KEY replies with parameters 'a' and 'b' followed by END yield two objects
        // keyed 'a' and 'b'. An immediate END yields an empty result.
        while (response.Status != ResponseStatus.END)
        {
            switch (response.Status)
            {
                case ResponseStatus.KEY:
                    var key = ParseResponseInternal(response.Parameters);
                    // Counts the key's character length as bytes fetched, since no data comes back
                    // with it.
                    MemoryCacheClientEventSource.Log.IncrementBytesFetched(key.Length);
                    var cacheObject = new CacheObject(Array.Empty<byte>(), 0, 0)
                    {
                        Key = key
                    };
                    result.Objects.Add(cacheObject);
                    break;
                case ResponseStatus.END:
                    return result;
                default:
                    HandleError(response.Status, response.Parameters);
                    break;
            }

            response = ReadResponseLine(stream);
        }

        return result;
    }

    public async ValueTask<Result> ParseResponseAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var response = await ReadResponseLineAsync(stream, cancellationToken).ConfigureAwait(false);
        var result = new Result();

        while (response.Status != ResponseStatus.END)
        {
            switch (response.Status)
            {
                case ResponseStatus.KEY:
                    var key = ParseResponseInternal(response.Parameters);
                    MemoryCacheClientEventSource.Log.IncrementBytesFetched(key.Length);
                    var cacheObject = new CacheObject(Array.Empty<byte>(), 0, 0)
                    {
                        Key = key
                    };
                    result.Objects.Add(cacheObject);
                    break;
                case ResponseStatus.END:
                    return result;
                default:
                    HandleError(response.Status, response.Parameters);
                    break;
            }

            response = await ReadResponseLineAsync(stream, cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    private string ParseResponseInternal(string response)
    {
        // A key must be a single token without spaces. 'a' passes, while 'a b' splits into two
        // segments and throws.
        var lineSegments = response.Split(' ');
        if (lineSegments.Length != 1)
            throw new ApplicationException("malformed ListCollection result. line " + response);

        return response;
    }
}
