/*
 * Reports four context pairs about the running process: app domain name, machine name, OS version
 * and process id, read afresh on each call; Get is virtual so subclasses can extend the set.
 */
namespace Velletec.SysLog.Client.Providers;

using System;
using System.Collections.Generic;
using System.Diagnostics;

public class DefaultContextProvider : IDefaultContextProvider
{
	public virtual IEnumerable<KeyValuePair<string, string>> Get()
	{
		return new[]
		{
			new KeyValuePair<string, string>("#AppDomain", AppDomain.CurrentDomain.FriendlyName),
			new KeyValuePair<string, string>("#Host", Environment.MachineName),
			new KeyValuePair<string, string>("#OSVersion", Environment.OSVersion.ToString()),
			new KeyValuePair<string, string>("#PID", Process.GetCurrentProcess().Id.ToString())
		};
	}
}
