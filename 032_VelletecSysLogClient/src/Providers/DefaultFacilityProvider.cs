/*
 * Returns one facility fixed at construction; with no argument it is the enum's default value.
 */
namespace Velletec.SysLog.Client.Providers;

using Abstractions;

internal class DefaultFacilityProvider : IDefaultFacilityProvider
{
	private readonly SysLogFacility _defaultFacility;

	public DefaultFacilityProvider(SysLogFacility? defaultFacility = null) =>
		_defaultFacility = defaultFacility ?? default;

	public SysLogFacility Get() => _defaultFacility;
}
