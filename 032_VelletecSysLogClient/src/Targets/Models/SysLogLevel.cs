/*
 * Levels numbered from Emergency at 0 to Debug at 7 in declaration order, most severe first.
 */
namespace Velletec.SysLog.Client.Targets.Models
{
    internal enum SysLogLevel
    {
        Emergency,
        
        Alert,
        
        Critical,
        
        Error,
        
        Warning,
        
        Notice,
        
        Information,
        
        Debug
    }
}
