/*
 * Supplies a fixed application key, taken either from a given string or from the configuration
 * manager, with the running assembly's name as fallback.
 */
namespace Velletec.SysLog.Client.Providers;

using System;
using System.Reflection;
using MetaService.Client.Abstractions;

internal class ApplicationKeyProvider : IApplicationKeyProvider
{
	private readonly string _applicationKey;

	public ApplicationKeyProvider(IConfigurationManager configurationManager)
		: this(GetApplicationKey(configurationManager))
	{
	}

	public ApplicationKeyProvider(string applicationKey)
	{
		if (string.IsNullOrWhiteSpace(applicationKey))
		{
			throw new ArgumentException("The application key cannot be null, empty or just whitespaces.",
				nameof(applicationKey));
		}

		_applicationKey = applicationKey;
	}

	public string Get() => _applicationKey;

	private static string GetApplicationKey(IConfigurationManager configurationManager = null)
	{
		var value = configurationManager?.ApplicationKey;

		// A null manager or an empty key uses the entry assembly, or the executing one when there
		// is none. A whitespace-only key skips this fallback and then fails the constructor check.
		if (string.IsNullOrEmpty(value))
		{
			value = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
		}

		return value;
	}
}
