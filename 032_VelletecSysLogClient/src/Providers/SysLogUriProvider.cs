/*
 * Supplies the log service address, either given directly or read lazily from the configuration
 * manager's system settings on first Get.
 */
namespace Velletec.SysLog.Client.Providers;

using System;
using MetaService.Client.Abstractions;

internal class SysLogUriProvider : ISysLogUriProvider
{
	private readonly Lazy<Uri> _uri;

	/// <summary>
	/// A null manager is accepted here; the ArgumentNullException surfaces only when Get first
	/// runs.
	/// </summary>
	public SysLogUriProvider(IConfigurationManager configurationManager)
		=> _uri = new Lazy<Uri>(() => GetSysLogUri(configurationManager));

	/// <summary>
	/// The Uri constructor throws at once on a null or malformed string.
	/// </summary>
	public SysLogUriProvider(string uriString)
		: this(new Uri(uriString))
	{
	}

	public SysLogUriProvider(Uri uri)
	{
		if (ReferenceEquals(uri, null))
		{
			throw new ArgumentNullException(nameof(uri));
		}

		_uri = new Lazy<Uri>(() => uri);
	}

	public Uri Get() => _uri.Value;

	private static Uri GetSysLogUri(IConfigurationManager configurationManager)
	{
		if (ReferenceEquals(configurationManager, null))
		{
			throw new ArgumentNullException(nameof(configurationManager));
		}

		return configurationManager.GetSystemReader().GetUri(key: "Public.Address.log_service");
	}
}
