/*
 * Sends a text-protocol get request for one key and parses the reply. A miss is a lone END line
 * and yields null. A hit is a VALUE header, a data block of the stated length, a CRLF, then END.
 * ParseResponseInternal checks the header and stores the block length in _dataLength, which the
 * body read uses straight after, so each parse depends on that per-instance field and must follow
 * its send on the same stream. Fetched byte counts go to the event source.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Velletec.MemoryCache.Client.Tracing;

namespace Velletec.MemoryCache.Client.TextCommands
{
    // Commands format reference: https://github.com/memcached/memcached/blob/master/doc/protocol.txt
    internal class GetCommand : StorageCommand
    {
        /// <summary>
        /// This is the byte length from the latest VALUE header. It is written by
        /// ParseResponseInternal and read by the next ReadBytes call in the same parse.
        /// </summary>
        private int _dataLength;

        public GetCommand(string prefix, string key)
            : base(prefix, key) { }

        public void SendRequest(Stream stream)
        {
            string commandLine = "get " + Key + "\r\n";
            stream.Write(Encoding.ASCII.GetBytes(commandLine));
            stream.Flush();
            MemoryCacheClientEventSource.Log.GetCommand();
        }

        public async ValueTask SendRequestAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            string commandLine = "get " + Key + "\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(commandLine), cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            MemoryCacheClientEventSource.Log.GetCommand();
        }

        /// <summary>
        /// checks for "END" or a RESPONSE
        /// if there's a response, reads the value and finds the trailing "END"
        /// </summary>
        public byte[] ParseResponse(Stream stream)
        {
            // The first reply line decides hit or miss, before any data is read.
            Response initialReponse = ReadResponseLine(stream);
            byte[] data = null;

            switch (initialReponse.Status)
            {
                case ResponseStatus.VALUE:
                    if (!ParseResponseInternal(initialReponse.Parameters))
                    {
                        throw new ApplicationException("Protocol error.");
                    }
                    // The block is read by length rather than by line, so data containing CR or LF
                    // bytes still arrives whole.
                    data = ReadBytes(stream, _dataLength);

                    // This reads the CRLF that closes the data block, before the END line.
                    if (!ReadEOL(stream))
                    {
                        throw new ApplicationException("Protocol error.");
                    }
                    break;

                case ResponseStatus.END:
                    // END as the first line means a miss, and no data or further lines follow.
                    return null; // nothing more to read

                default:
                    HandleError(initialReponse.Status, initialReponse.Parameters);
                    break;
            }

            // After a hit, the reply must close with END. Otherwise null is returned instead of
            // the data just read.
            if (!ReadEnd(stream))
            {
                return null;
            }

            // data is still null if the default branch's HandleError returns, so 0 bytes are
            // counted.
            MemoryCacheClientEventSource.Log.IncrementBytesFetched(data?.Length ?? 0);

            return data;
        }

        public async ValueTask<byte[]> ParseResponseAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            Response initialReponse = await ReadResponseLineAsync(stream, cancellationToken).ConfigureAwait(false);
            byte[] result = null;

            switch (initialReponse.Status)
            {
                case ResponseStatus.VALUE:
                    if (!ParseResponseInternal(initialReponse.Parameters))
                    {
                        throw new ApplicationException("Protocol error.");
                    }

                    // This reads the same length-based block as the blocking path, using the
                    // length parsed just above.
                    result = await ReadBytesAsync(stream, _dataLength, cancellationToken);

                    if (!await ReadEOLAsync(stream, cancellationToken))
                    {
                        throw new ApplicationException($"Protocol error. EOL not found (Read {_dataLength} bytes before).");
                    }

                    // Here END is checked inside the VALUE branch, so the fetched-bytes count is
                    // logged only for a complete hit.
                    if (!await ReadEndAsync(stream, cancellationToken))
                    {
                        return null;
                    }
                    MemoryCacheClientEventSource.Log.IncrementBytesFetched(result.Length);
                    break;

                case ResponseStatus.END:
                    return null; // nothing more to read

                default:
                    HandleError(initialReponse.Status, initialReponse.Parameters);
                    break;
            }
            return result;
        }

        // Response format: VALUE <key> <flags> <bytes> [<cas unique>]
        private bool ParseResponseInternal(string response)
        {
            // For example, the parameters "abc 0 5" split into ["abc","0","5"]: "abc" must equal
            // Key, and "5" becomes _dataLength.
            string[] responseParameters = response.Split(' ');

            // Exactly three space-separated fields are accepted. Any other count throws.
            if (responseParameters.Length != 3)
            {
                throw new ApplicationException("Invalid GET response.");
            }

            if (responseParameters[0] != Key)
            {
                throw new ApplicationException("Fetched wrong key. Expected " + Key + " got " + responseParameters[0]);
            }
            // int.Parse throws on a non-numeric or out-of-range length rather than returning a
            // default.
            _dataLength = int.Parse(responseParameters[2]);

            // Bad headers surface as exceptions above, so the method reports success whenever it
            // returns.
            return true;
        }

    }
}
