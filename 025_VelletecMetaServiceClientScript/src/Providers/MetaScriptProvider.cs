/*
 * Holds a fixed list of meta script descriptors and enumerates them in order. The derived
 * providers build that list in their base constructor call.
 */
using System.Collections;
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Script.Providers
{
	/// <summary>
	/// Provides meta scripts.
	/// </summary>
	public class MetaScriptProvider : IMetaScriptProvider
	{
		private readonly IReadOnlyList<MetaScript> _metaScripts;

		/// <param name="metaScripts">Meta script enumeration.</param>
		public MetaScriptProvider(IReadOnlyList<MetaScript> metaScripts)
		{
			// A null list becomes an empty one, so enumeration yields nothing instead of throwing.
			_metaScripts = metaScripts ?? new List<MetaScript>();
		}

		public IEnumerator<MetaScript> GetEnumerator()
		{
			return _metaScripts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
