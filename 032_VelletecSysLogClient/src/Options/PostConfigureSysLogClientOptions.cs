/*
 * Fills every client option still null after configuration with a default provider built from the
 * injected IConfiguration and the optional configuration manager. Each line uses ??=, so anything
 * the application set itself is kept, and running this again changes nothing already set.
 */
namespace Velletec.SysLog.Client.Options;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Providers;

using MetaService.Client.Abstractions;
using SysLog.Client.Providers;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

internal class PostConfigureSysLogClientOptions : IPostConfigureOptions<SysLogClientOptions>
{
	private readonly IConfiguration _configuration;
	private readonly IConfigurationManager _configurationManager;

	/// <summary>
	/// configurationManager may be null. The key and source providers then fall back to the
	/// assembly name, while the URI provider throws only when its URI is first requested.
	/// </summary>
	public PostConfigureSysLogClientOptions(
		IConfiguration configuration,
		IConfigurationManager configurationManager = null)
	{
		_configuration = configuration;
		_configurationManager = configurationManager;
	}

	public void PostConfigure(string name, SysLogClientOptions options)
	{
		options.ApplicationKeyProvider ??= new ApplicationKeyProvider(_configurationManager);
		options.DefaultContextProvider ??= new DefaultContextProvider();
		options.DefaultFacilityProvider ??= new DefaultFacilityProvider();
		options.DefaultSourceProvider ??= new DefaultSourceProvider(_configurationManager);
		// SysLoggerTarget must exist before its Asynchronous member is touched, or the next line
		// would throw on a null object.
		options.SysLoggerTarget ??= new SysLoggerTargetOptions();
		options.SysLoggerTarget.Asynchronous ??= new AsynchronousOptions();
		options.SysLogLevelProvider ??= new SysLogLevelProvider(_configuration, _configurationManager);
		options.SysLogUriProvider ??= new SysLogUriProvider(_configurationManager);
		options.UnitTesting ??= new UnitTestingOptions();
	}
}
