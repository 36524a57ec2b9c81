/*
 * Immutable section/key/value triple passed to the filtered enumeration calls; the constructor
 * turns null arguments into empty strings, so no property is null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Velletec.TSS.Client.Abstractions
{
    [ExcludeFromCodeCoverage]
    public class EnumFilter
    {
        public EnumFilter(string section, string key, string value)
        {
            Section = section ?? string.Empty;
            Key = key ?? string.Empty;
            Value = value ?? string.Empty;
        }

        public string Section { get; }
        public string Key { get; }
        public string Value { get; }
    }
}
