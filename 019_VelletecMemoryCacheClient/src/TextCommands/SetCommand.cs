/*
 * Writes a text-protocol "set" request for one key and reads its one-line reply, in blocking and
 * async forms. A request is a header line, the raw payload, then CRLF; the matching parse call
 * must follow on the same stream.
 */
using System.Text;

namespace Velletec.MemoryCache.Client.TextCommands;

/// <summary>
/// Sets items in cache
/// </summary>
internal class SetCommand(string prefix, string key) : StorageCommand(prefix, key)
{
    /// <summary>
    /// Sends set request to the stream
    /// </summary>
    public void SendRequest(Stream stream, byte[] data, Int64 expTime)
    {
        // The header carries flags 0, the expiry and the payload's byte count; for example, 5
        // bytes with expTime 60 gives "set {Key} 0 60 5\r\n".
        var msgSet = $"set {Key} 0 {expTime} {data.Length}\r\n";

        stream.Write(Encoding.ASCII.GetBytes(msgSet));
        stream.Write(data);
        // Bytes 13 and 10 are CR LF, ending the data block.
        stream.Write([13, 10]);
        // Flushing pushes buffered bytes out before the reply is read.
        stream.Flush();

        // Counters update only after the writes and flush succeed; an exception skips them.
        Tracing.MemoryCacheClientEventSource.Log.SetCommand();
        Tracing.MemoryCacheClientEventSource.Log.IncrementBytesStored(data.Length);
    }



    /// <summary>
    /// Sends set request to the stream
    /// </summary>
    public async ValueTask SendRequestAsync(Stream stream, byte[] data, Int64 expTime, CancellationToken cancellationToken = default)
    {
        var msgSet = $"set {Key} 0 {expTime} {data.Length}\r\n";
        await stream
            .WriteAsync(Encoding.ASCII.GetBytes(msgSet), cancellationToken)
            .ConfigureAwait(false);
        await stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
        await stream.WriteAsync(new byte[] { 13, 10 }, cancellationToken).ConfigureAwait(false);
        await stream.FlushAsync(cancellationToken);

        Tracing.MemoryCacheClientEventSource.Log.SetCommand();
        Tracing.MemoryCacheClientEventSource.Log.IncrementBytesStored(data.Length);
    }

    /// <summary>
    /// Parses the response in synchronous mode
    /// </summary>
    public void ParseResponse(Stream stream)
    {
        Response response = ReadResponseLine(stream);
        // Any status other than STORED goes to HandleError with the reply's parameters.
        if (response.Status != ResponseStatus.STORED)
            HandleError(response.Status, response.Parameters);
    }

    /// <summary>
    /// Parses the response in asynchronous mode
    /// </summary>
    public async ValueTask ParseResponseAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var response = await ReadResponseLineAsync(stream, cancellationToken)
            .ConfigureAwait(false);
        if (response.Status != ResponseStatus.STORED)
            HandleError(response.Status, response.Parameters);
    }
}
