/*
 * Resolves default SSN options from an async-flow-local value first, then a process-wide value,
 * then fresh defaults. Every caller gets a clone, so changing returned options never alters a
 * stored default.
 */
using System.Threading;

namespace Cosmos.Domain.ValueObjects;

public class SsnOptions : PersonIdOptions
{
	private static readonly AsyncLocal<OptionsHolder> LocalDefaultOptions = new();
	private static volatile SsnOptions? _globalDefaultOptions;

	public static SsnOptions Default => LocalDefaultOptions.Value?.Options?.Clone()
	                                   ?? _globalDefaultOptions?.Clone() ?? new SsnOptions();

	public bool AllowTemporary { get; set; } = true;
	public bool AllowTest { get; set; }

	public override SsnOptions Clone()
	{
		var options = new SsnOptions
		{
			AllowTemporary = AllowTemporary,
			AllowTest = AllowTest
		};

		options.CopyFrom(this);

		return options;
	}

	public static SsnOptions CreateFrom(PersonIdOptions? options)
	{
		if (options == null)
			return Default;
		if (options is SsnOptions c)
			return c.Clone();
		return CreateFromBase(options);
	}

	private static SsnOptions CreateFromBase(PersonIdOptions options)
	{
		// Default is already a clone, so CopyFrom cannot touch a stored default.
		var clone = Default;
		clone.CopyFrom(options);
		return clone;
	}

	public static void SetLocalDefault(SsnOptions? options)
	{
		var existing = LocalDefaultOptions.Value;
		if (existing != null)
		{
			// Async flows forked earlier share this holder object, so nulling its field clears the
			// default for them too.
			existing.Options = null;
		}

		if (options != null)
		{
			// A new holder keeps the fresh value out of flows that captured the old one.
			LocalDefaultOptions.Value = new OptionsHolder { Options = options };
		}
	}

	public static void SetGlobalDefault(SsnOptions? options)
	{
		_globalDefaultOptions = options;
	}

	private sealed class OptionsHolder
	{
		public SsnOptions? Options;
	}
}
