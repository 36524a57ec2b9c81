/*
 * Reads and parses the text replies of a line-based cache protocol from a Stream, with a sync and
 * an async form of each step. A reply line is read one byte at a time up to CR LF, decoded as
 * ASCII, and split at the first space into a ResponseStatus and a parameter string. Derived
 * command classes then use ReadBytes, ReadEOL and ReadEnd to take in any data block and terminator
 * that follow. No state is kept between calls, so only the stream position links them, and they
 * must be called in the order the reply arrives.
 */
using System.Buffers;
using System.Text;

namespace Velletec.MemoryCache.Client.TextCommands;

internal abstract class CommandBase
{
    /// <summary>
    /// Returns null if the stream ends first or if an LF has no CR before it. The CR is dropped, so
    /// AB followed by CR LF yields "AB".
    /// </summary>
    private string? ReadLine(Stream stream)
    {
        Span<byte> buffer = stackalloc byte[1024];

        int responseLength = 0;
        var lineFound = false;
        // The LF must land within the 1024 bytes, so a line holds at most 1022 content bytes; a
        // longer line leaves lineFound false and the exception below is thrown.
        for (; responseLength < 1024; responseLength++)
        {
            int bt = stream.ReadByte();
            if (bt == -1)
            {
                // no new data
                return null;
            }
            else
            {
                buffer[responseLength] = (byte)bt;
                if (bt ==10)
                {
                    if (buffer[responseLength - 1] != 13)
                    {
                        // bad ending
                        return null;
                    }
                    // Steps back from the LF index to the CR, whose index equals the content
                    // length: for AB followed by CR LF, the LF is at 3, so the length is 2.
                    responseLength--;
                    lineFound = true;
                    break;
                }
            }
        }

        if (!lineFound)
        {
            // response is too long
            throw new ApplicationException("Too long response.");
        }
        return Encoding.ASCII.GetString(buffer.Slice(0, responseLength));
    }

    /// <summary>
    /// A null from ReadLine becomes an exception, so callers get either a parsed Response or a
    /// throw.
    /// </summary>
    protected Response ReadResponseLine(Stream stream)
    {
        var responseLine = ReadLine(stream);
        if (responseLine is null)
        {
            throw new ApplicationException("Could not read a complete line from stream.");
        }

        var status = ParseResponseLine(responseLine, out var parameters);
        return new Response
        {
            Status = status,
            Parameters = parameters,
        };
    }

    protected async ValueTask<Response> ReadResponseLineAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var responseLine = await ReadLineAsync(stream, cancellationToken).ConfigureAwait(false);
        if (responseLine is null)
        {
            throw new ApplicationException("Could not read a complete line from stream.");
        }

        var status = ParseResponseLine(responseLine, out var parameters);
        return new Response
        {
            Status = status,
            Parameters = parameters,
        };
    }

    /// <summary>
    /// Enum.Parse matches the text against ResponseStatus member names and throws on unknown text.
    /// A line "X a b" gives status X and parameters "a b"; a line with no space gets empty
    /// parameters.
    /// </summary>
    private ResponseStatus ParseResponseLine(string responseLine, out string responseParameters)
    {
        var responseData = responseLine.AsSpan();
        var iSpace = responseData.IndexOf(' ');
        if (iSpace == -1)
        {
            responseParameters = string.Empty;
            return Enum.Parse<ResponseStatus>(responseLine);
        }

        var status = responseData.Slice(0, iSpace);
        responseParameters = new string(responseData.Slice(iSpace + 1));

        return Enum.Parse<ResponseStatus>(status.ToString());
    }

    protected void HandleError(ResponseStatus status, string parameters)
    {
        throw new ApplicationException("Unexpected response status: " + status);
    }

    /// <summary>
    /// Reads one byte per ReadAsync call, so nothing past the CR LF is taken from the stream. A
    /// rented array may hold old bytes, but only bytes written during this call are read back.
    /// </summary>
    private async ValueTask<string?> ReadLineAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        const int UpperBound = 1024;
        var buf = ArrayPool<byte>.Shared.Rent(UpperBound);
        Memory<byte> memBuf = buf;
        try
        {
            int responseLength = 0;
            while (true)
            {
                var bytesRead = await stream.ReadAsync(memBuf.Slice(responseLength, 1), cancellationToken).ConfigureAwait(false);
                if (bytesRead == 0)
                {
                    // no new data
                    return null;
                }

                // responseLength advances only for non-LF bytes, so at the LF it counts the
                // content plus the CR; the decrement below removes the CR.
                if (buf[responseLength] == 10)
                {
                    if (buf[responseLength - 1] != 13)
                    {
                        // bad ending
                        return null;
                    }
                    responseLength--;
                    break;
                }
                else
                {
                    responseLength++;
                }
            }

            if (responseLength == 0)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(memBuf.Span.Slice(0, responseLength));
        }
        finally
        {
            // The array goes back to the shared pool on every exit, including the null returns and
            // cancellation.
            ArrayPool<byte>.Shared.Return(buf);
        }
    }


    /// <summary>
    /// Loops because Read may return fewer bytes than asked for. Returns null if the stream ends
    /// before length bytes arrive, and an empty array at once when length is 0.
    /// </summary>
    protected byte[]? ReadBytes(Stream stream, int length)
    {
        byte[] response = new byte[length];

        int numRead = 0;
        while (length > numRead)
        {
            int bytesRead = stream.Read(response, numRead, length - numRead);

            if (bytesRead == 0)
            {
                // no new data
                return null;
            }
            numRead += bytesRead;
        }
        return response;
    }

    protected async ValueTask<byte[]?> ReadBytesAsync(Stream stream, int length, CancellationToken cancellationToken = default)
    {
        byte[] response = new byte[length];

        int numRead = 0;
        while (length > numRead)
        {
            int bytesRead = await stream.ReadAsync(response, numRead, length - numRead, cancellationToken).ConfigureAwait(false);

            if (bytesRead == 0)
            {
                // no new data
                return null;
            }
            numRead += bytesRead;
        }
        return response;
    }

    /// <summary>
    /// Consumes at most two bytes. A mismatch, or end of stream (ReadByte gives -1), returns false,
    /// and bytes already read are not put back.
    /// </summary>
    protected bool ReadEOL(Stream stream)
    {
        if (stream.ReadByte() != 13)
        {
            return false;
        }
        if (stream.ReadByte() != 10)
        {
            return false;
        }
        return true;
    }

    protected async ValueTask<bool> ReadEOLAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var buffer = new byte[1];
        if (await stream.ReadAsync(buffer, 0, 1, cancellationToken).ConfigureAwait(false) != 1 || buffer[0] != 13)
        {
            return false;
        }
        if (await stream.ReadAsync(buffer, 0, 1, cancellationToken).ConfigureAwait(false) != 1 || buffer[0] != 10)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects exactly the five bytes END plus CR LF; a short stream makes ReadBytes return null,
    /// and so this returns false.
    /// </summary>
    protected bool ReadEnd(Stream stream)
    {
        var buffer = ReadBytes(stream, 5);
        if (buffer is null)
        {
            return false;
        }
        if (buffer[0] == 'E' && buffer[1] == 'N' && buffer[2] == 'D' && buffer[3] == 13 && buffer[4] == 10)
        {
            return true;
        }
        return false;
    }

    protected async ValueTask<bool> ReadEndAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var buffer = await ReadBytesAsync(stream, 5, cancellationToken).ConfigureAwait(false);
        if (buffer is null)
        {
            return false;
        }
        if (buffer[0] == 'E' && buffer[1] == 'N' && buffer[2] == 'D' && buffer[3] == 13 && buffer[4] == 10)
        {
            return true;
        }
        return false;
    }
}
