/*
 * Holds the client's providers and target settings; the provider properties start null and are
 * filled by post-configuration, while the target and unit-testing objects start already created.
 */
namespace Velletec.SysLog.Client.Options;

public class SysLogClientOptions
{
	public IApplicationKeyProvider ApplicationKeyProvider { get; set; }
	public IDefaultContextProvider DefaultContextProvider { get; set; }
	public IDefaultFacilityProvider DefaultFacilityProvider { get; set; }
	public IDefaultSourceProvider DefaultSourceProvider { get; set; }
	public ISysLogLevelProvider SysLogLevelProvider { get; set; }
	public ISysLogUriProvider SysLogUriProvider { get; set; }
	public SysLoggerTargetOptions SysLoggerTarget { get; set; } = new SysLoggerTargetOptions();
	public UnitTestingOptions UnitTesting { get; set; } = new UnitTestingOptions();
}
