/*
 * Converts one logger item into the wire model that SysLogTarget serialises to JSON. Plain fields
 * are copied, and facility and level are mapped by name from the abstraction enums to this
 * namespace's enums. Exception details are merged into the context, and the message falls back to
 * the exception's message when empty. An unmapped enum value throws, which aborts the whole
 * conversion.
 */
namespace Velletec.SysLog.Client.Targets.Models;

using System;
using System.Collections.Generic;
using System.Linq;

internal class SysLogItem
{
	public SysLogItem(ISysLoggerItem item)
	{
		if (item is null)
		{
			throw new ArgumentNullException(nameof(item));
		}

		ApplicationKey = item.ApplicationKey;
		Content = ToContent(item);
		Context = ToContext(item);
		CorrelationId = item.CorrelationId;
		Domain = item.DomainId;
		Facility = ToFacility(item);
		HostName = item.HostName;
		LogLevel = ToLogLevel(item);
		LogTime = item.LogTime;
		Message = ToMessage(item);
		Source = item.Source;
	}

	public string ApplicationKey { get; }
	public string Content { get; }
	public IEnumerable<SysLogItemContext> Context { get; }
	public string CorrelationId { get; }
	public string Domain { get; }
	public SysLogFacility Facility { get; }
	public string HostName { get; }
	public SysLogLevel LogLevel { get; }
	public DateTime LogTime { get; }
	public string Message { get; }
	public string Source { get; }

	/// <summary>
	/// Content comes only from the exception, through ExceptionUtility.
	/// </summary>
	private static string ToContent(ISysLoggerItem item) => ExceptionUtility.ToContent(item.Exception);

	private static IEnumerable<SysLogItemContext> ToContext(ISysLoggerItem item)
	{
		// Seeded from the item's own context; the exception entries below are written into it by
		// key.
		var context = new SysLoggerContext(item.Context);

		if (item.Exception is not null)
		{
			// These two keys overwrite any context entries of the same name.
			context["Exception message"] = item.Exception.Message;
			context["Exception type"] = item.Exception.GetType().FullName;

			foreach (var keyObject in item.Exception.Data.Keys)
			{
				// Data keys that are not strings, or are empty, are skipped.
				if (keyObject is string key && !string.IsNullOrEmpty(key))
				{
					// Entries whose value is null or prints as empty are skipped, so they never
					// overwrite an existing context value.
					if (!string.IsNullOrEmpty(item.Exception.Data[key]?.ToString()))
					{
						context[key] = item.Exception.Data[keyObject]?.ToString();
					}
				}
			}
		}

		// Select is deferred, so the projection into SysLogItemContext runs each time Context is
		// enumerated, such as during serialisation.
		return context.Select(x => new SysLogItemContext { Key = x.Key, Value = x.Value });
	}

	/// <summary>
	/// Maps every facility one to one; a value outside the enum throws.
	/// </summary>
	private static SysLogFacility ToFacility(ISysLoggerItem item)
	{
		switch (item.Facility)
		{
			case Abstractions.SysLogFacility.Application:
				return SysLogFacility.Application;
			case Abstractions.SysLogFacility.System:
				return SysLogFacility.System;
			case Abstractions.SysLogFacility.Security:
				return SysLogFacility.Security;
			case Abstractions.SysLogFacility.Integration:
				return SysLogFacility.Integration;
			case Abstractions.SysLogFacility.Diagnostics:
				return SysLogFacility.Diagnostics;
			case Abstractions.SysLogFacility.Billing:
				return SysLogFacility.Billing;
			default:
				throw new ArgumentOutOfRangeException(nameof(item.Facility), item.Facility, null);
		}
	}

	private static SysLogLevel ToLogLevel(ISysLoggerItem item)
	{
		// Maps each of the eight levels by name; any other value throws
		// ArgumentOutOfRangeException out of the constructor.
		switch (item.LogLevel)
		{
			case Abstractions.SysLogLevel.Emergency:
				return SysLogLevel.Emergency;
			case Abstractions.SysLogLevel.Alert:
				return SysLogLevel.Alert;
			case Abstractions.SysLogLevel.Critical:
				return SysLogLevel.Critical;
			case Abstractions.SysLogLevel.Error:
				return SysLogLevel.Error;
			case Abstractions.SysLogLevel.Warning:
				return SysLogLevel.Warning;
			case Abstractions.SysLogLevel.Notice:
				return SysLogLevel.Notice;
			case Abstractions.SysLogLevel.Information:
				return SysLogLevel.Information;
			case Abstractions.SysLogLevel.Debug:
				return SysLogLevel.Debug;
			default:
				throw new ArgumentOutOfRangeException(nameof(item.LogLevel), item.LogLevel, null);
		}
	}

	/// <summary>
	/// We need message, if it doesn't exist then use exception message instead
	/// </summary>
	private static string ToMessage(ISysLoggerItem item) =>
		string.IsNullOrEmpty(item.Message) ? item.Exception?.Message ?? string.Empty : item.Message;
}
