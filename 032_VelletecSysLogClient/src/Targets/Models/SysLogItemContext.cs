/*
 * One key and value of an item's context, as sent in the JSON payload.
 */
namespace Velletec.SysLog.Client.Targets.Models;

internal class SysLogItemContext
{
	public string Key { get; set; }
	public string Value { get; set; }
}
