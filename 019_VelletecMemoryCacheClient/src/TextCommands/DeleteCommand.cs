/*
 * Sends a text-protocol delete request for one key over a stream and reads back the one-line
 * status reply, with matching blocking and async paths. The caller must send before parsing,
 * because both steps share the same stream and the reply is read straight after the request.
 * DELETED and NOT_FOUND both count as success, and any other status is passed to the base class's
 * HandleError.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Velletec.MemoryCache.Client.Tracing;

namespace Velletec.MemoryCache.Client.TextCommands
{
    // Commands format reference: https://github.com/memcached/memcached/blob/master/doc/protocol.txt
    internal class DeleteCommand : StorageCommand
    {
        public DeleteCommand(string prefix, string key)
            : base(prefix, key) { }

        public void SendRequest(Stream stream)
        {
            // Key is the base-class property, so if Key is "abc" the bytes sent are "delete
            // abc\r\n", ending in the CRLF that terminates a command line.
            string commandLine = "delete " + Key + "\r\n";
            stream.Write(Encoding.ASCII.GetBytes(commandLine));
            // Flushing pushes the request onto the wire before the caller starts reading the
            // reply.
            stream.Flush();
            // The event is logged only after write and flush return, so a throwing write is not
            // counted.
            MemoryCacheClientEventSource.Log.DeleteCommand();
        }

        public async ValueTask SendRequestAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            string commandLine = "delete " + Key + "\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(commandLine), cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            MemoryCacheClientEventSource.Log.DeleteCommand();
        }

        public void ParseResponse(Stream stream)
        {
            Response response = ReadResponseLine(stream);

            switch (response.Status)
            {
                case ResponseStatus.DELETED:
                // A missing key is treated like a successful delete, so deleting twice does not
                // fail.
                case ResponseStatus.NOT_FOUND:
                    break;

                default:
                    // Parameters holds the rest of the status line, so HandleError sees any server
                    // message text.
                    HandleError(response.Status, response.Parameters);
                    break;
            }
        }

        public async ValueTask ParseResponseAsync(Stream stream, CancellationToken cancellationToken = default)
        {
            Response response = await ReadResponseLineAsync(stream, cancellationToken).ConfigureAwait(false);

            switch (response.Status)
            {
                case ResponseStatus.DELETED:
                case ResponseStatus.NOT_FOUND:
                    break;

                default:
                    HandleError(response.Status, response.Parameters);
                    break;
            }
        }

    }
}
