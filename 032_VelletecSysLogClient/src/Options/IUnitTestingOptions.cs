namespace Velletec.SysLog.Client.Options
{
    /// <summary>
    /// When Enabled, writes go to Target so tests can observe them.
    /// </summary>
    internal interface IUnitTestingOptions
    {
        bool Enabled { get; }
        
        SysLoggerTarget Target { get; }
    }
}
