/*
 * Renders a log item as legacy plain text: one tab-separated header line of time, domain id,
 * source, level and message, then optional marked blocks. Context pairs go between BEGIN-CONTEXT
 * and END-CONTEXT as key=value lines, but only when the context has entries. An exception's
 * content goes between BEGIN-CONTENT and END-CONTENT. A null item yields an empty string.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace Velletec.SysLog.Client.Formatters
{
    public class LegacySysLoggerItemFormatter : ISysLoggerItemFormatter
    {
        public string Format(ISysLoggerItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            // The invariant culture keeps the timestamp text the same whatever the machine's
            // locale is.
            sb.Append(item.LogTime.ToString(CultureInfo.InvariantCulture));
            sb.Append('\t');
            sb.Append(item.DomainId);
            sb.Append('\t');
            sb.Append(item.Source);
            sb.Append('\t');
            sb.Append(item.LogLevel.ToString());
            sb.Append('\t');
            sb.AppendLine(item.Message);

            if (item.Context.Any())
            {
                sb.AppendLine("[BEGIN-CONTEXT]");

                foreach (var (key, value) in item.Context)
                {
                    sb.Append(key);
                    sb.Append("=");
                    sb.AppendLine(value);
                }

                sb.AppendLine("[END-CONTEXT]");
            }

            if (item.Exception != null)
            {
                sb.AppendLine("[BEGIN-CONTENT]");
                sb.AppendLine(ExceptionUtility.ToContent(item.Exception));
                sb.AppendLine("[END-CONTENT]");
            }

            return sb.ToString();
        }
    }
}
