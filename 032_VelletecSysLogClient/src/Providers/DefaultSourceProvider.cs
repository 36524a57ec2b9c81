/*
 * Supplies a fixed default source, either given as a string or equal to the application key
 * resolved through the configuration manager.
 */
namespace Velletec.SysLog.Client.Providers;

using System;
using MetaService.Client.Abstractions;

internal class DefaultSourceProvider : IDefaultSourceProvider
{
	private readonly string _defaultSource;

	public DefaultSourceProvider(IConfigurationManager configurationManager)
		: this(GetDefaultSource(configurationManager))
	{
	}

	public DefaultSourceProvider(string defaultSource)
	{
		if (string.IsNullOrWhiteSpace(defaultSource))
		{
			throw new ArgumentException("The default source cannot be null, empty or just whitespaces.", nameof(defaultSource));
		}

		_defaultSource = defaultSource;
	}

	public string Get() => _defaultSource;

	/// <summary>
	/// Reuses the application-key lookup, so a whitespace key throws ArgumentException naming
	/// applicationKey rather than defaultSource.
	/// </summary>
	private static string GetDefaultSource(IConfigurationManager configurationManager = null) =>
		new ApplicationKeyProvider(configurationManager).Get();
}
