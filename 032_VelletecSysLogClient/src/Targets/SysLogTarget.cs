/*
 * Sends batches of log items to the log service as a JSON POST, using an HttpClient whose base
 * address and level threshold are fixed at construction.
 */
namespace Velletec.SysLog.Client.Targets;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Abstractions;
using Models;
using Newtonsoft.Json;

internal class SysLogTarget : ISysLoggerTarget, IDisposable
{
	private static readonly ActivitySource ActivitySource = new ActivitySource("Velletec.SysLog");

	private readonly HttpClient _client;
	private readonly Abstractions.SysLogLevel _logLevel;

	public SysLogTarget(ISysLogLevelProvider sysLogLevelProvider, ISysLogUriProvider sysLogUriProvider)
	{
		if (sysLogLevelProvider is null)
		{
			throw new ArgumentNullException(nameof(sysLogLevelProvider));
		}

		if (sysLogUriProvider is null)
		{
			throw new ArgumentNullException(nameof(sysLogUriProvider));
		}

		// The URI is read once here; a null result throws.
		var uri = sysLogUriProvider.Get() ?? throw new ArgumentNullException(nameof(sysLogUriProvider.Get));

		_logLevel = sysLogLevelProvider.Get();
		_client = new HttpClient { BaseAddress = uri };
	}

	public void Dispose()
	{
	}

	/// <summary>
	/// An item is enabled when its level's value is at most the configured one, so equal levels
	/// pass.
	/// </summary>
	public bool IsEnabled(Abstractions.SysLogLevel logLevel) => _logLevel >= logLevel;

	public async Task WriteAsync(
		IEnumerable<ISysLoggerItem> items,
		CancellationToken cancellationToken = default)
	{
		// Resolved against BaseAddress, so the base URI needs a trailing slash to keep its last
		// path segment.
		var uri = new Uri("api/syslog/v1/items", UriKind.Relative);
		// Each item goes through SysLogItem; an unmapped facility or level throws here, before any
		// request is sent.
		var content = new StringContent(JsonConvert.SerializeObject(items.Select(x => new SysLogItem(x))), Encoding.UTF8, "application/json");
		var response = await _client.PostAsync(uri, content, cancellationToken);

		// A non-success status throws HttpRequestException, so callers see a rejected batch as a
		// failure.
		response.EnsureSuccessStatusCode();
	}
}
