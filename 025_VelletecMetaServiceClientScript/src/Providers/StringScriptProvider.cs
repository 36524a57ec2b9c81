/*
 * Turns a script held in memory into a single meta script. Each stream request gets a fresh
 * read-only UTF-8 memory stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Velletec.MetaService.Client.Script.Providers
{
	/// <summary>
	/// Provides a meta script from a string.
	/// </summary>
	public class StringScriptProvider : MetaScriptProvider
	{
		/// <param name="metaScript">A string meta script.</param>
		public StringScriptProvider(string metaScript, string source = "string")
			: base(CreateMetaScripts(metaScript, source))
		{
		}

		private static IReadOnlyList<MetaScript> CreateMetaScripts(string metaScript, string source)
		{
			if (string.IsNullOrEmpty(metaScript))
			{
				throw new ArgumentException("The meta script cannot be null or empty.", nameof(metaScript));
			}

			// The lambda builds a new stream on each GetStream call, so every reader starts at
			// position zero. A null or empty source makes the MetaScript constructor throw.
			return new List<MetaScript>
			{
				new(source, () => new MemoryStream(Encoding.UTF8.GetBytes(metaScript), false)),
			};
		}
	}
}
