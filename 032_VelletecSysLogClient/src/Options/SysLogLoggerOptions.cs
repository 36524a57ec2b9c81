/*
 * Logger switches for scope format, scope inclusion and state inclusion; all three default to
 * true.
 */
namespace Velletec.SysLog.Client.Options
{
    public class SysLogLoggerOptions
    {
        public bool CompactScopeFormat { get; set; } = true;

        public bool IncludeScopes { get; set; } = true;

        public bool IncludeState { get; set; } = true;
    }
}
