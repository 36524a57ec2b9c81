/*
 * Status extended with the import command text and its Output; the skip-rewriting extension
 * matches on Command prefixes.
 */
using System.Diagnostics.CodeAnalysis;

namespace Velletec.TSS.Client.Abstractions
{
    [ExcludeFromCodeCoverage]
    public class ImportStatus : Status
    {
        public string Command { get; set; }
        public string Output { get; set; }
    }
}
