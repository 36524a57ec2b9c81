/*
 * Turns one log item into text; both formatters shown return an empty string for null.
 */
namespace Velletec.SysLog.Client
{
    public interface ISysLoggerItemFormatter
    {
        string Format(ISysLoggerItem item);
    }
}
