/*
 * Fixed key names for log item context entries; the simple formatter looks up the event id under
 * EventId.
 */
namespace Velletec.SysLog.Client
{
    internal static class ContextKeys
    {
        public const string EventId = "_EventId";
        public const string Message = "Message";
        public const string MessageTemplate = "_MessageTemplate";
        public const string Scope = "_Scope";
        public const string State = "_State";
    }
}
