using System.Collections.Generic;

namespace Velletec.MetaService.Client.Script.Providers
{
	/// <summary>
	/// Provides meta scripts to <see cref="MetaScriptParser"/>.
	/// </summary>
	public interface IMetaScriptProvider : IEnumerable<MetaScript>
	{
	}
}
