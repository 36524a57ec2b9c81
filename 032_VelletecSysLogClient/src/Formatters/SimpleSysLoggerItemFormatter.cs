/*
 * Renders a log item in a console-style layout: a four-letter level tag followed by ": ", the
 * source, and the event id in brackets, then the message and any exception text. In multi-line
 * mode each body starts on a new line indented to the width of the level prefix, and embedded
 * newlines keep that indent. In single-line mode the body follows a space, with newlines turned
 * into spaces. The static padding strings are built once from the Information prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client.Formatters
{
    public class SimpleSysLoggerItemFormatter : ISysLoggerItemFormatter
    {
        private const string LogLevelPadding = ": ";
        /// <summary>
        /// This is six spaces, because "info" plus ": " is six characters. Every tag in the switch
        /// has four letters, so the indent lines up for all levels. It must stay declared before
        /// the next field, since static initializers run in text order.
        /// </summary>
        private static readonly string MessagePadding = new(' ', GetLogLevelMessage(SysLogLevel.Information).Length);
        private static readonly string NewLineWithMessagePadding = Environment.NewLine + MessagePadding;

        private readonly bool _singleLine;

        public SimpleSysLoggerItemFormatter(bool singleLine = false)
        {
            _singleLine = singleLine;
        }

        public string Format(ISysLoggerItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            WriteLogLevel(sb, item.LogLevel);
            sb.Append(item.Source);
            WriteEventId(sb, item.Context);
            WriteMessage(sb, item.Message, _singleLine);

            if (item.Exception != null)
            {
                WriteMessage(sb, item.Exception.ToString(), _singleLine);
            }

            return sb.ToString();
        }

        private static string GetLogLevelMessage(SysLogLevel logLevel)
        {
            var sb = new StringBuilder();
            WriteLogLevel(sb, logLevel);
            return sb.ToString();
        }

        private static string GetLogLevelString(SysLogLevel logLevel)
        {
            // A level value not listed here throws ArgumentOutOfRangeException out of Format.
            return logLevel switch
            {
                SysLogLevel.Emergency => "emrg",
                SysLogLevel.Alert => "alrt",
                SysLogLevel.Notice => "noti",
                SysLogLevel.Debug => "dbug",
                SysLogLevel.Information => "info",
                SysLogLevel.Warning => "warn",
                SysLogLevel.Error => "fail",
                SysLogLevel.Critical => "crit",
                _ => throw new ArgumentOutOfRangeException(nameof(logLevel))
            };
        }

        private static void WriteEventId(StringBuilder sb, IReadOnlyDictionary<string, string> context)
        {
            string eventId = null;
            // A missing context, a missing key or an empty value all print "[0]"; for example,
            // "_EventId"="42" prints "[42]".
            context?.TryGetValue(ContextKeys.EventId, out eventId);
            sb.Append("[");
            sb.Append(string.IsNullOrEmpty(eventId) ? "0" : eventId);
            sb.Append("]");
        }

        private static void WriteLogLevel(StringBuilder sb, SysLogLevel logLevel)
        {
            sb.Append(GetLogLevelString(logLevel));
            sb.Append(LogLevelPadding);
        }

        private static void WriteMessage(StringBuilder sb, string message, bool singleLine)
        {
            // Null or empty text writes nothing, not even the leading space or newline.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (singleLine)
            {
                sb.Append(' ');
                WriteReplacing(sb, Environment.NewLine, " ", message);
            }
            else
            {
                sb.Append(Environment.NewLine);
                sb.Append(MessagePadding);
                WriteReplacing(sb, Environment.NewLine, NewLineWithMessagePadding, message);
            }
        }

        private static void WriteReplacing(StringBuilder sb, string oldValue, string newValue, string message)
        {
            sb.Append(message.Replace(oldValue, newValue));
        }
    }
}
