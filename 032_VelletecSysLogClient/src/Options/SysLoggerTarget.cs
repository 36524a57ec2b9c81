namespace Velletec.SysLog.Client.Options
{
    /// <summary>
    /// Output destinations; Targets holds the active set, and FallbackTo is used when a write
    /// fails.
    /// </summary>
    public enum SysLoggerTarget
    {
        /// <summary>
        /// This output is implementation-specific. This setting is useful in advanced customization scenarios.
        /// </summary>
        Custom,
        
        Dropped,
        
        EventLog,
        
        File,
        
        Null,
        
        SysLog,

        Stdout
    }
}
