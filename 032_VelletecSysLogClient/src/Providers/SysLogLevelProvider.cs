/*
 * Resolves the level threshold the client writes at, lazily on first Get and then cached. A
 * system-wide setting replaces the Warning default, and then a per-application setting and the
 * configuration's LogLevel key can each only raise the level to a greater enum value.
 */
namespace Velletec.SysLog.Client.Providers;

using System;
using MetaService.Client.Abstractions;
using Microsoft.Extensions.Configuration;
using SysLog.Client.Abstractions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

internal class SysLogLevelProvider : ISysLogLevelProvider
{
	private const SysLogLevel DefaultLogLevel = SysLogLevel.Warning;

	private readonly Lazy<SysLogLevel> _logLevel;

	public SysLogLevelProvider()
		: this(null, null)
	{
	}

	public SysLogLevelProvider(IConfiguration configuration)
		: this(configuration, null)
	{
	}

	public SysLogLevelProvider(IConfigurationManager configurationManager)
		: this(null, configurationManager)
	{
	}

	public SysLogLevelProvider(IConfiguration configuration, IConfigurationManager configurationManager)
	{
		_logLevel = new Lazy<SysLogLevel>(() => GetLogLevel(configuration, configurationManager));
	}

	/// <summary>
	/// Fixed level; configuration is never consulted.
	/// </summary>
	public SysLogLevelProvider(SysLogLevel logLevel)
	{
		_logLevel = new Lazy<SysLogLevel>(() => logLevel);
	}

	public SysLogLevel Get() => _logLevel.Value;

	private static SysLogLevel GetLogLevel(IConfiguration configuration, IConfigurationManager configurationManager)
	{
		var logLevel = DefaultLogLevel;

		if (configurationManager is not null)
		{
			var reader = configurationManager.GetSystemReader();

			// The system value replaces the default even when it is lower; the integer is parsed
			// as a numeric enum value.
			if (reader.TryGetInt("Common.Services.SysLog.Level", out var classicallySpecifiedLogLevel))
			{
				Enum.TryParse(classicallySpecifiedLogLevel.ToString(), true, out logLevel);
			}

			// try to read service's name SysLog setting
			if (reader.TryGetInt($"{configurationManager.ApplicationKey}.SysLog.Level", out var serviceLogLevel) &&
				Enum.TryParse(serviceLogLevel.ToString(), true, out SysLogLevel newLogLevel) &&
				newLogLevel > logLevel)
			{
				// Only a greater value wins: if the system level is 3, a service level of 6 gives
				// 6, while a service level of 2 leaves 3.
				logLevel = newLogLevel;
			}
		}

		if (configuration is null)
		{
			return logLevel;
		}

		// try to parse configuration property and handover log level if parsing attempt is successful
		// but only in case it's "higher" than previous
		if (!Enum.TryParse(configuration["LogLevel"], true, out SysLogLevel specifiedLogLevel))
		{
			// A missing or unparsable LogLevel key keeps the level reached so far.
			return logLevel;
		}

		if (specifiedLogLevel > logLevel)
		{
			logLevel = specifiedLogLevel;
		}

		return logLevel;
	}
}
