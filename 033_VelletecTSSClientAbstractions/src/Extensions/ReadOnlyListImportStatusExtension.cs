/*
 * Rewrites a list of import results so that failures of four command kinds count as skipped. A
 * non-Ok entry whose Command starts with DeleteObject, CreateObject, AddContainment or
 * AddAuthority becomes a new Ok status with an explanatory Description. Ok entries and
 * non-matching commands pass through as the same objects.
 */
using System.Collections.Generic;

namespace Velletec.TSS.Client.Abstractions.Extensions
{
    public static class ReadOnlyListImportStatusExtension
    {
        /// <summary>
        /// Runs lazily as an iterator, so nothing is read until the result is enumerated, and each
        /// enumeration builds fresh replacements. Replacements leave Output unset and drop the
        /// failure code; for example CreateObject with ObjectCreateFailure comes out as Ok. Command
        /// must be non-null on non-Ok entries, because StartsWith is called on it.
        /// </summary>
        public static IEnumerable<ImportStatus> ResetValidImportStatuses(this IReadOnlyList<ImportStatus> importStatuses)
        {
            foreach (var s in importStatuses)
            {
                if (s.Code == StatusCode.Ok)
                {
                    yield return s;
                }
                else if (s.Command.StartsWith("DeleteObject"))
                {
                    yield return new ImportStatus
                    {
                        Command = s.Command,
                        Code = StatusCode.Ok,
                        Description = $"Command {s.Command} was skipped because the object does not exist."
                    };
                }
                else if (s.Command.StartsWith("CreateObject"))
                {
                    yield return new ImportStatus
                    {
                        Command = s.Command,
                        Code = StatusCode.Ok,
                        Description = $"Command {s.Command} was skipped because the object already exist."
                    };
                }
                else if (s.Command.StartsWith("AddContainment"))
                {
                    yield return new ImportStatus
                        {Command = s.Command, Code = StatusCode.Ok, Description = $"Command {s.Command} was skipped because the object is already added"};
                }
                else if (s.Command.StartsWith("AddAuthority"))
                {
                    yield return new ImportStatus
                        {Command = s.Command, Code = StatusCode.Ok, Description = $"Command {s.Command} was skipped because the object is already added"};
                }
                else
                {
                    yield return s;
                }
            }
        }
    }
}
