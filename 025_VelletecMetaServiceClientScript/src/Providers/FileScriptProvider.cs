using System;
using System.Collections.Generic;
using System.IO;

namespace Velletec.MetaService.Client.Script.Providers
{
	/// <summary>
	/// Provides a meta script from a file.
	/// </summary>
	public class FileScriptProvider : MetaScriptProvider
	{
		/// <param name="fileName">A file name.</param>
		public FileScriptProvider(string fileName)
			: base(CreateMetaScripts(fileName))
		{
		}

		/// <summary>
		/// The file is not checked or opened here; a missing file only fails when GetStream is
		/// called.
		/// </summary>
		private static IReadOnlyList<MetaScript> CreateMetaScripts(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentException("The file name cannot be null or empty.", nameof(fileName));
			}

			return new List<MetaScript>
			{
				new(fileName, () => File.OpenRead(fileName)),
			};
		}
	}
}
