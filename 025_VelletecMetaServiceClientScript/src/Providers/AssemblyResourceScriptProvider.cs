using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Velletec.MetaService.Client.Script.Providers
{
	/// <summary>
	/// Provides meta scripts from embedded resources in assemblies,
	/// using a name prefix and postfix to filter the resources.
	/// </summary>
	public class AssemblyResourceScriptProvider : MetaScriptProvider
	{
		/// <param name="assembly">An assembly to read embedded resources from.</param>
		public AssemblyResourceScriptProvider(Assembly assembly, string prefix = "", string postfix = ".meta")
			: base(CreateMetaScripts(assembly, prefix, postfix))
		{
		}

		private static IReadOnlyList<MetaScript> CreateMetaScripts(Assembly assembly, string prefix, string postfix)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException(nameof(assembly));
			}

			// A null prefix or postfix becomes empty, and an empty filter matches every resource
			// name.
			prefix = prefix ?? string.Empty;
			postfix = postfix ?? string.Empty;

			// Matching ignores case, so ".META" passes the default ".meta" postfix. Each stream is
			// opened only when GetStream is called, once per call.
			return assembly
				.GetManifestResourceNames()
				.Where(name =>
					name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
					name.EndsWith(postfix, StringComparison.OrdinalIgnoreCase))
				.Select(name => new MetaScript(name, () => assembly.GetManifestResourceStream(name)))
				.ToList();
		}
	}
}
