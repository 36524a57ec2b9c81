using System;
using System.IO;

namespace Velletec.MetaService.Client.Script.Providers
{
	/// <summary>
	/// Represents a meta script descriptor that provides a lazy way to get a source and a stream.
	/// </summary>
	public class MetaScript
	{
		/// <summary>
		/// Invoked on every GetStream call, so each call yields a new stream that the caller owns
		/// and must dispose.
		/// </summary>
		private readonly Func<Stream> _streamProvider;

		public MetaScript(string source, Func<Stream> streamProvider)
		{
			if (string.IsNullOrEmpty(source))
			{
				throw new ArgumentException("The source cannot be null or empty.", nameof(source));
			}

			Source = source;
			_streamProvider = streamProvider ?? throw new ArgumentNullException(nameof(streamProvider));
		}

		/// <summary>
		/// Gets the source from where the meta script came from. It can be a resource name, a file name, etc.
		/// </summary>
		public string Source { get; }

		/// <summary>
		/// Exceptions from opening the source surface here, not at construction.
		/// </summary>
		public Stream GetStream() => _streamProvider.Invoke();
	}
}
