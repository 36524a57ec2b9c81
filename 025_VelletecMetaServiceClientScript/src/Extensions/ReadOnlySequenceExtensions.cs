using System.Buffers;
using System.Text;

namespace Velletec.MetaService.Client.Script.Extensions
{
	/// <summary>
	/// <see cref="ReadOnlySequence{T}"/> extensions.
	/// </summary>
	internal static class ReadOnlySequenceExtensions
	{
		/// <summary>
		/// Converts a <see cref="ReadOnlySequence{T}"/> into a <see cref="string"/>.
		/// </summary>
		public static string ToUtf8String(this ReadOnlySequence<byte> sequence)
		{
			// Decodes across all segments of a multi-segment sequence; invalid bytes become
			// replacement characters rather than throwing.
			return Encoding.UTF8.GetString(sequence);
		}
	}
}
