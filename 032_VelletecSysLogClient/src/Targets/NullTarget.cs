namespace Velletec.SysLog.Client.Targets;

using System.Threading.Tasks;

/// <summary>
/// Accepts entries at the configured level and discards them (file://dev/null).
/// </summary>
internal class NullTarget : CustomTarget
{
	public NullTarget(ISysLogLevelProvider sysLogLevelProvider)
		: base(sysLogLevelProvider, (_, _) => Task.CompletedTask)
	{
	}
}
