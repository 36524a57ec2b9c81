/*
 * Parses line-based configuration scripts into ScriptParseResult objects, one per script from the
 * provider. Each script stream is read through a PipeReader, and ProcessBuffer splits the bytes
 * into lines with TryReadLine. ParseCommand then strips leading control characters, skips blanks
 * and '//' comments, splits each line on '|' and dispatches on the first field as a verb. A
 * ParseState passed by reference carries the source name, line number, current domain and any
 * pending value across lines and across reads. Add-value verbs do not store their item at once:
 * they leave a pending value that continuation lines extend, and the next verb or the end of the
 * stream commits it.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Pipelines;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Script.Extensions;
using Velletec.MetaService.Client.Script.Providers;
using Velletec.MetaService.Client.Script.ScriptConstants;

namespace Velletec.MetaService.Client.Script
{
    public class MetaScriptParser
    {
        /// <summary>
        /// The domain given here is the starting domain for every script; SetDomain can change it
        /// inside a script, but the next script starts again from this parameter because each gets
        /// a new ParseState.
        /// </summary>
        public async Task<List<ScriptParseResult>> ParseScriptsAsync(IMetaScriptProvider scriptProvider, string domain = null)
        {
            if (scriptProvider == null)
                throw new ArgumentNullException(nameof(scriptProvider));

            // A domain accepted by IsSystemDomainId is treated as no domain, so domain verbs fail
            // until the script sets one with SetDomain.
            if (domain.IsSystemDomainId())
                domain = null;

            List<ScriptParseResult> result = new List<ScriptParseResult>();

            foreach (var script in scriptProvider)
            {
                // The result is added before parsing, so the list follows the provider's order.
                ScriptParseResult changes = new ScriptParseResult(script.Source);
                result.Add(changes);

                using (var stream = script.GetStream())
                {
                    ParseState state = new ParseState
                    {
                        Source = script.Source,
                        Domain = domain,
                        LineNumber = 0
                    };

                    var pipereader = PipeReader.Create(stream);
                    ReadResult readResult;
                    ReadOnlySequence<byte> buffer;
                    do
                    {
                        readResult = await pipereader.ReadAsync().ConfigureAwait(false);
                        buffer = readResult.Buffer;
                        ProcessBuffer(changes, ref state, ref buffer, readResult.IsCompleted);
                        // AdvanceTo consumes up to buffer.Start, which ProcessBuffer has moved
                        // past every complete line, and marks everything as examined. An
                        // unfinished line therefore stays in the pipe, and the next ReadAsync
                        // waits for more bytes instead of returning the same data.
                        pipereader.AdvanceTo(buffer.Start, buffer.End);
                    } while (!readResult.IsCompleted);

                    // Bytes still unconsumed after the completing read are reported against the
                    // last counted line number.
                    if (buffer.Length > 0)
                        throw new ParseException(state.Source, state.LineNumber, "Unexpected end of file");
                }
            }

            return result;
        }

        /// <summary>
        /// finish is true for the read that completes the stream: it lets TryReadLine take a last
        /// line without a line break and lets a pending value be committed. On return, buffer holds
        /// only the bytes not yet consumed.
        /// </summary>
        private void ProcessBuffer(ScriptParseResult result, ref ParseState state, ref ReadOnlySequence<byte> buffer, bool finish = false)
        {
            SequenceReader<byte> reader = new SequenceReader<byte>(buffer);
            while (TryReadLine(ref reader, finish, out string line))
            {
                state.LineNumber++;

                ParseCommand(result, line, ref state);
            }

            buffer = buffer.Slice(reader.Position);

            // At stream end, a pending multi-line value is closed by parsing the leftover bytes
            // with finish set; when they are empty, ParseCommand commits the value. Slicing to the
            // end then leaves nothing for the unexpected-end check.
            if (state.Status == ParseStatus.ReadMultiLine && finish)
            {
                ParseCommand(result, buffer.ToUtf8String(), ref state, true);
                buffer = buffer.Slice(buffer.End);
            }
        }

        /// <summary>
        /// Returns one line without its terminator and consumes the terminator; "\r\n", a lone "\r"
        /// and a lone "\n" each end a line. For "ab\r\ncd", the first call yields "ab" and leaves
        /// the reader at 'c'; without noMoreData, the second call returns false and "cd" stays
        /// unread.
        /// </summary>
        private bool TryReadLine(ref SequenceReader<byte> reader, bool noMoreData, out string line)
        {
            // The reader is left on the delimiter, so the checks below can tell a '\r' from a
            // '\n'.
            if (!reader.TryReadToAny(out ReadOnlySequence<byte> readOnlyLineBuffer, new byte[] { (byte)'\r', (byte)'\n' }, false))
            {
                // Text without a line break counts as a final line only when the stream is
                // complete.
                if (noMoreData && reader.Remaining > 0)
                {
                    readOnlyLineBuffer = reader.Sequence.Slice(reader.Position);
                    reader.Advance(reader.Remaining);
                }
                else
                {
                    line = null;
                    return false;
                }
            }

            if (reader.TryPeek(out byte nextByte) && nextByte == (byte)'\r')
            {
                // A '\r' that ends the data may have its '\n' in the next read, so the line waits
                // for it rather than count that '\n' as one more line.
                if (reader.Remaining == 1 && !noMoreData)
                {
                    // Rewinding the whole line leaves it unconsumed, so ProcessBuffer keeps it for
                    // the next read.
                    reader.Rewind(readOnlyLineBuffer.Length);
                    line = null;
                    return false;
                }

                reader.Advance(1);
            }

            // Reached both after a '\r', taking the '\n' of "\r\n", and when the delimiter itself
            // was '\n'.
            if (reader.TryPeek(out nextByte) && nextByte == (byte)'\n')
                reader.Advance(1);

            line = readOnlyLineBuffer.ToUtf8String();
            return true;
        }

        /// <summary>
        /// Returns false only for a line that is empty after stripping outside the closing call;
        /// errors are thrown as ParseException carrying the current line number.
        /// </summary>
        private bool ParseCommand(ScriptParseResult result, string line, ref ParseState state, bool finish = false)
        {
            // Leading Unicode control and format characters, such as a byte order mark or tabs,
            // are removed; trailing ones are kept.
            line = Regex.Replace(line, @"^\p{C}+", string.Empty);
            // An empty line does not end a pending value, so a value can span blank lines; only
            // the closing call with finish commits it here.
            if (line.Length == 0)
            {
                if (finish && state.Status == ParseStatus.ReadMultiLine)
                {
                    CommitMultiLine(result, ref state);
                    return true;
                }

                return false;
            }

            // Whitespace-only and '//' lines are skipped even while a value is pending, so they
            // never become part of it.
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("//", StringComparison.Ordinal))
                return true;

            string[] statements = line.Split('|');

            // While a value is pending, a line without '|' is appended to it after one space:
            // "AddSystemValue|en|greeting|Hello" followed by "world" gives the value "Hello
            // world".
            if (statements.Length == 1 && state.Status == ParseStatus.ReadMultiLine)
            {
                MultiLineState multiLineState = (MultiLineState)state.Data;
                multiLineState.Value = $"{multiLineState.Value} {line}";
                return true;
            }

            // Verb names match case-insensitively; Enum.TryParse also accepts numeric text, and a
            // number with no matching verb reaches the default branch below.
            bool isVerb = Enum.TryParse(statements[0], true, out Verbs verb);
            // A line with '|' whose first field is not a verb also continues the pending value,
            // while a verb first commits the pending value and then runs as a new command.
            if (state.Status == ParseStatus.ReadMultiLine)
            {
                if (isVerb)
                {
                    CommitMultiLine(result, ref state);
                    state.Status = ParseStatus.None;
                }
                else
                {
                    MultiLineState multiLineState = (MultiLineState)state.Data;
                    multiLineState.Value = $"{multiLineState.Value} {line}";
                    return true;
                }
            }

            // Outside a pending value, every non-blank, non-comment line must start with a verb.
            if (!isVerb)
                throw new ParseException(state.Source, state.LineNumber, "Invalid command");

            switch (verb)
            {
                case Verbs.SetDomain:
                    OnSetDomain(ref state, statements);
                    break;

                case Verbs.AddDomainValueOnce:
                    OnAddValue(result, ref state, statements);
                    break;

                case Verbs.AddDomainValue:
                    OnAddValue(result, ref state, statements, true);
                    break;

                case Verbs.AddSystemValueOnce:
                    OnAddValue(result, ref state, statements, false, true);
                    break;

                case Verbs.AddSystemValue:
                    OnAddValue(result, ref state, statements, true, true);
                    break;

                case Verbs.RemoveDomainValue:
                    OnRemoveValue(result, ref state, statements);
                    break;

                case Verbs.RemoveSystemValue:
                    OnRemoveValue(result, ref state, statements, true);
                    break;

                case Verbs.AddMetaKey:
                    OnAddMetaKey(result, ref state, statements);
                    break;

                case Verbs.RemoveMetaKey:
                    OnRemoveMetaKey(result, ref state, statements);
                    break;

                default:
                    throw new ParseException(state.Source, state.LineNumber, $"Unsupported command {verb}");
            }

            return true;
        }

        /// <summary>
        /// Turns the pending value into an ItemConfiguration: a null DomainId routes it to the
        /// system values, otherwise it goes to that domain's list. Clearing Data and Status ends
        /// the pending state.
        /// </summary>
        private static void CommitMultiLine(ScriptParseResult result, ref ParseState state)
        {
            MultiLineState multiLineState = (MultiLineState)state.Data!;

            if (multiLineState.DomainId == null)
                result.AddSystemConfiguration(new ItemConfiguration(multiLineState));
            else
                result.AddDomainConfiguration(multiLineState.DomainId, new ItemConfiguration(multiLineState));

            state.Data = null;
            state.Status = ParseStatus.None;
        }

        /// <summary>
        /// Expects exactly verb|domain; the new domain applies to the lines that follow in this
        /// script.
        /// </summary>
        private void OnSetDomain(ref ParseState state, string[] statement)
        {
            if (statement.Length != 2)
                throw new ParseException(state.Source, state.LineNumber, "Malformed command");

            string domainId = statement[1];
            if (string.IsNullOrEmpty(domainId))
                throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'domain'");

            state.Domain = domainId;
        }

        /// <summary>
        /// Expects exactly verb|key; the removal is stored with the key changes, not with the
        /// values.
        /// </summary>
        private void OnRemoveMetaKey(ScriptParseResult result, ref ParseState state, string[] statement)
        {
            if (statement.Length != 2)
                throw new ParseException(state.Source, state.LineNumber, "Malformed command");

            string key = statement[1];
            if (string.IsNullOrEmpty(key))
                throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'key'");

            var configurationKey = new KeyConfiguration(KeyAction.Remove, key);
            result.AddSystemConfiguration(configurationKey);
        }

        /// <summary>
        /// Expects verb|key|type|binding|culture, with an optional sixth realm field. Culture must
        /// parse as Independent or Local, and only Local sets hasCulture. Example:
        /// "AddMetaKey|Colors|list|bound|independent" gives a List key, Bound, without culture, in
        /// the System realm.
        /// </summary>
        private void OnAddMetaKey(ScriptParseResult result, ref ParseState state, string[] statement)
        {
            if (statement.Length is < 5 or > 6)
                throw new ParseException(state.Source, state.LineNumber, "Malformed command");

            string key = statement[1];
            if (!Enum.TryParse(statement[2], true, out ScriptConstants.ScriptKeyValueType type))
                throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'type'");
            if (!Enum.TryParse(statement[3], true, out ScriptConstants.ScriptBindingType binding))
                throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'binding'");
            if (!Enum.TryParse(statement[4], true, out ScriptConstants.ScriptCulture scriptCulture))
                throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'hasculture'");
            bool hasCulture = scriptCulture == ScriptConstants.ScriptCulture.Local;

            ScriptConstants.ScriptValueRealm realm;
            if (statement.Length > 5)
            {
                // The realm field holds one realm, or two separated by a comma. Two equal names
                // count as one, and System with Domain in either order becomes SystemAndDomain, so
                // "system,domain" and "Domain,System" agree. Any other pair, or more than two
                // names, is rejected.
                string[] realms = statement[5].Split(',');
                if (realms.Length == 1)
                {
                    if (!Enum.TryParse(realms[0], true, out realm))
                        throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'realm'");
                }
                else if (realms.Length == 2)
                {
                    if (realms[0].Equals(realms[1], StringComparison.OrdinalIgnoreCase))
                    {
                        if (!Enum.TryParse(realms[0], true, out realm))
                            throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'realm'");
                    }
                    else
                    {
                        if (!Enum.TryParse(realms[0], true, out ScriptConstants.ScriptValueRealm realm1))
                            throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'realm'");
                        if (!Enum.TryParse(realms[1], true, out ScriptConstants.ScriptValueRealm realm2))
                            throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'realm'");

                        if ((realm1 == ScriptConstants.ScriptValueRealm.System && realm2 == ScriptConstants.ScriptValueRealm.Domain) ||
                            (realm2 == ScriptConstants.ScriptValueRealm.System && realm1 == ScriptConstants.ScriptValueRealm.Domain))
                            realm = ScriptConstants.ScriptValueRealm.SystemAndDomain;
                        else
                            throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'realm'");
                    }
                }
                else
                    throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'realm'");
            }
            else
            {
                // Without a realm field, List keys default to System, and Simple or Set keys
                // default to SystemAndDomain.
                realm = type == ScriptConstants.ScriptKeyValueType.List ? ScriptConstants.ScriptValueRealm.System : ScriptConstants.ScriptValueRealm.SystemAndDomain;
            }

            KeyConfiguration configurationKey = new KeyConfiguration(KeyAction.Add, key, type.ToAbstractionEnum(), binding.ToAbstractionEnum(), hasCulture, realm.ToAbstractionEnum());
            result.AddSystemConfiguration(configurationKey);
        }

        /// <summary>
        /// Expects exactly verb|culture|key. The removal is stored at once, since it has no value
        /// to continue, and domain removals need a current domain.
        /// </summary>
        private static void OnRemoveValue(ScriptParseResult result, ref ParseState state, string[] statement, bool system = false)
        {
            if (statement.Length != 3)
                throw new ParseException(state.Source, state.LineNumber, "Malformed command");

            Culture culture = Culture.From(statement[1]);
            string key = statement[2];

            ItemConfiguration configurationItem = new ItemConfiguration(ItemAction.RemoveValue, key, culture);
            if (system)
                result.AddSystemConfiguration(configurationItem);
            else
            {
                if (string.IsNullOrEmpty(state.Domain))
                    throw new ParseException(state.Source, state.LineNumber, "Domain commands cannot be used on system domain");

                result.AddDomainConfiguration(state.Domain, configurationItem);
            }
        }

        /// <summary>
        /// Expects verb|culture|key|value, or verb|visibility|culture|key|value, with visibility
        /// defaulting to Hidden. overwrite selects AddValue over AddValueOnce, and system selects
        /// the system list.
        /// </summary>
        private static void OnAddValue(ScriptParseResult result, ref ParseState state, string[] statement, bool overwrite = false, bool system = false)
        {
            if (statement.Length is < 4 or > 5)
                throw new ParseException(state.Source, state.LineNumber, "Malformed command");

            // parameter is pre-incremented before each read. With four fields, culture, key and
            // value are fields 1 to 3; with five, visibility takes field 1 and the rest shift to
            // fields 2 to 4.
            int parameter = 0;
            ScriptConstants.ScriptVisibility visibility = ScriptConstants.ScriptVisibility.Hidden;
            if (statement.Length > 4)
            {
                if (!Enum.TryParse(statement[++parameter], true, out visibility))
                    throw new ParseException(state.Source, state.LineNumber, "Malformed parameter 'visibility'");
            }

            Culture culture = Culture.From(statement[++parameter]);
            string key = statement[++parameter];
            string value = statement[++parameter];

            if (!system && string.IsNullOrEmpty(state.Domain))
                throw new ParseException(state.Source, state.LineNumber, "Domain commands cannot be used on system domain");

            // The item is kept only as a pending value here. A domain value records the domain in
            // effect now, and a system value carries a null DomainId, which CommitMultiLine uses
            // to route it.
            state.Data = new MultiLineState(overwrite ? ItemAction.AddValue : ItemAction.AddValueOnce, system ? null : state.Domain, key, value, culture, visibility);
            state.Status = ParseStatus.ReadMultiLine;
        }
    }

    /// <summary>
    /// Reports a script error with its source name and the line number counted so far; the given
    /// text is kept apart from the base exception message.
    /// </summary>
    public class ParseException : Exception
    {
        private readonly string _source;
        private readonly int _lineNumber;
        private readonly string _message;

        internal ParseException(string source, int lineNumber, string message)
        {
            _source = source;
            _lineNumber = lineNumber;
            _message = message;
        }

        public override string Message
        {
            get
            {
                return $"Parse Exception occured. Source '{_source}' on line {_lineNumber}: {_message}";
            }
        }

        /// <summary>
        /// Each read builds a new dictionary holding Source and LineNumber, so entries added
        /// through Data are not kept.
        /// </summary>
        public override System.Collections.IDictionary Data
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Source", _source },
                    { "LineNumber", _lineNumber.ToString() }
                };
            }
        }
    }

    /// <summary>
    /// Holds an add-value command while continuation lines may still extend it; only Value is
    /// settable, because ParseCommand appends to it.
    /// </summary>
    internal class MultiLineState
    {
        public MultiLineState(ItemAction action, string domainId, string key, string value, Culture culture, ScriptConstants.ScriptVisibility visibility)
        {
            Action = action;
            DomainId = domainId;
            Key = key;
            Value = value;
            Culture = culture;
            Visibility = visibility;
        }

        public ItemAction Action { get; }
        public string DomainId { get; }
        public string Key { get; }
        public string Value { get; set; }
        public Culture Culture { get; }
        public ScriptConstants.ScriptVisibility Visibility { get; }
    }
}
