/*
 * A string dictionary whose keys compare ordinally ignoring case. Every constructor treats a null
 * source as empty, and Union returns a merged copy without changing the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletec.SysLog.Client;

internal class SysLoggerContext : Dictionary<string, string>
{
    public SysLoggerContext()
        : base(StringComparer.OrdinalIgnoreCase)
    {
    }

    public SysLoggerContext(IDictionary<string, string>? dictionary)
        : base(dictionary ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase)
    {
    }

    /// <summary>
    /// Unlike AddRange, this constructor throws when the input has keys equal ignoring case, such
    /// as "a" and "A".
    /// </summary>
    public SysLoggerContext(IEnumerable<KeyValuePair<string, string>>? collection)
        : base(collection ?? Enumerable.Empty<KeyValuePair<string, string>>(), StringComparer.OrdinalIgnoreCase)
    {
    }

    public void AddRange(IEnumerable<KeyValuePair<string, string>>? collection)
    {
        if (collection == null) return;
        // Assignment instead of Add, so duplicate keys overwrite instead of throwing, and the last
        // value wins.
        foreach ((string key, string value) in collection) this[key] = value;
    }

    public SysLoggerContext Union(IEnumerable<KeyValuePair<string, string>>? collection)
    {
        SysLoggerContext context = new(this);
        context.AddRange(collection);

        return context;
    }
}
