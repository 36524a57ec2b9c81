/*
 * Read-only view of one log entry as formatters consume it: message, level, time, source,
 * facility, exception and identifiers. It also carries a string context dictionary, whose
 * "_EventId" entry the simple formatter prints.
 */
using System;
using System.Collections.Generic;
using Velletec.SysLog.Client.Abstractions;

namespace Velletec.SysLog.Client
{
    public interface ISysLoggerItem
    {
        string ApplicationKey { get; }
        
        IReadOnlyDictionary<string, string> Context { get; }
        
        string CorrelationId { get; }
        
        string DomainId { get; }
        
        Exception Exception { get;}

        SysLogFacility Facility { get; }
        
        string HostName { get; }
        
        SysLogLevel LogLevel { get; }
        
        DateTime LogTime { get; }
        
        string Message { get;}
        
        string Source { get; }
    }
}
