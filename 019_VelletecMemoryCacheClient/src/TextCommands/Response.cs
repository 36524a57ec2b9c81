/*
 * Holds one parsed reply line: its status and the text after it.
 */
namespace Velletec.MemoryCache.Client.TextCommands;

internal class Response
{
    public ResponseStatus Status { get; set; }
    public string? Parameters { get; set; }
}
