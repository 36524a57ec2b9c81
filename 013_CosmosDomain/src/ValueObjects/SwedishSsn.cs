/*
 * Validates and builds Swedish personal identity numbers. A single private Parse turns the input
 * into a ParseResult, which holds either a failure status with the raw input or the normalized
 * twelve-digit number with its birth-date, birth-number, check-digit and metadata parts. The
 * public constructors throw InvalidSsnException on failure, while IsValid and the TryCreate
 * overloads report failure without throwing. Parsing runs in a fixed order: regex shape,
 * temporary-number policy, century inference for short input, calendar date, then the Luhn check
 * digit, and the first failing step decides the status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Exceptions;

namespace Cosmos.Domain.ValueObjects;

public class SwedishSsn : Ssn
{
    /// <summary>
    /// Uses SsnOptions.Default, so that default decides whether temporary numbers are accepted.
    /// </summary>
    public SwedishSsn(string id)
        : this(id, SsnOptions.Default)
    {
    }

    /// <summary>
    /// Parses first and hands the result to the private constructor, which throws
    /// InvalidSsnException for any non-success status.
    /// </summary>
    public SwedishSsn(string id, SsnOptions options)
        : this(Parse(id, options))
    {
    }

    /// <summary>
    /// GetId runs while the base-constructor arguments are evaluated, so a NullOrEmpty result
    /// throws before the base is built; every other failure status is caught by the check in the
    /// body.
    /// </summary>
    private SwedishSsn(ParseResult parseResult) : base(
        GetId(parseResult), parseResult.BirthDatePart, parseResult.MetaData)
    {
        ArgumentNullException.ThrowIfNull(parseResult, nameof(parseResult));

        if (parseResult.Status != SsnParseResultStatus.Success)
        {
            throw new InvalidSsnException(parseResult.Ssn, parseResult.Status);
        }

        BirthNumber = parseResult.BirthNumber;
        CheckDigit = parseResult.CheckDigit;
        IsCoordinationNumber = parseResult.IsCoordinationNumber;
    }

    /// <summary>
    /// Three characters: three digits, T plus two digits, or TF plus one digit, always upper-cased
    /// by Parse.
    /// </summary>
    public string BirthNumber { get; }

    public int CheckDigit { get; }

    /// <summary>
    /// True when the parsed day field exceeded 60; the birth date is then built from the day minus
    /// 60.
    /// </summary>
    public bool IsCoordinationNumber { get; }

    /// <summary>
    /// Without the century the separator carries the age: '+' from 100 years on, matching Parse,
    /// which reads '+' as one century earlier; with the century the separator is always '-'.
    /// </summary>
    public string ToString(bool includeCentury, bool includeSeparator)
    {
        var sb = new StringBuilder();

        sb.Append(includeCentury ? $"{FullYear:0000}" : $"{Year:00}");
        sb.Append($"{Month:00}");
        sb.Append($"{Day:00}");

        if (includeSeparator)
        {
            if (includeCentury)
            {
                sb.Append("-");
            }
            else
            {
                sb.Append(Age >= 100 ? "+" : "-");
            }
        }

        sb.Append(BirthNumber);
        sb.Append(CheckDigit);

        return sb.ToString();
    }

    /// <summary>
    /// A null options value falls back to SsnOptions.Default inside Parse.
    /// </summary>
    public static bool IsValid(string id, SsnOptions options = default)
    {
        return Parse(id, options).Status == SsnParseResultStatus.Success;
    }

    public static bool TryCreate(
        string id, [NotNullWhen(true)] out SwedishSsn swedishSsn)
    {
        return TryCreate(id, SsnOptions.Default, out swedishSsn);
    }

    public static bool TryCreate(
        string id, [NotNullWhen(true)] out SwedishSsn swedishSsn,
        [NotNullWhen(false)] out InvalidSsnException exception)
    {
        return TryCreate(id, SsnOptions.Default, out swedishSsn, out exception);
    }

    public static bool TryCreate(
        string id, SsnOptions options, [NotNullWhen(true)] out SwedishSsn swedishSsn)
    {
        return TryCreate(id, options, out swedishSsn, out _);
    }

    /// <summary>
    /// Parses once and reuses that result for construction, so the private constructor's status
    /// check cannot throw here; on failure the exception carries the original id and status and is
    /// returned, not thrown.
    /// </summary>
    public static bool TryCreate(
        string id, SsnOptions options, [NotNullWhen(true)] out SwedishSsn swedishSsn,
        [NotNullWhen(false)] out InvalidSsnException exception)
    {
        var parseResult = Parse(id, options);

        if (parseResult.Status == SsnParseResultStatus.Success)
        {
            swedishSsn = new SwedishSsn(parseResult);
            exception = default;

            return true;
        }

        swedishSsn = default;
        exception = new InvalidSsnException(id, parseResult.Status);

        return false;
    }

    /// <summary>
    /// Only NullOrEmpty is rejected here; other failures pass through so the constructor body can
    /// report them.
    /// </summary>
    private static string GetId(ParseResult parseResult)
    {
        ArgumentNullException.ThrowIfNull(parseResult, nameof(parseResult));

        if (parseResult.Status == SsnParseResultStatus.NullOrEmpty)
        {
            throw new InvalidSsnException(parseResult.Ssn, parseResult.Status);
        }

        return parseResult.Ssn;
    }

    /// <summary>
    /// Regex for SSN ({CC}?YYMMDD[+-]?N₁N₂N₃C₁), which the actual SSN is extracted from,
    /// where CC is the century and C₁ is the check digit.
    /// See https://sv.wikipedia.org/wiki/Personnummer
    /// </summary>
    private static readonly Regex Pattern = new(
        @"^\s*(?<century>|\d{2})(?<year>\d{2})(?<month>\d{2})(?<day>\d{2})(?<separator>[-+]?)(?<birthNumber>TF\d|T\d{2}|\d{3})(?<checkDigit>\d)\s*$",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// Each check returns at the first failure, so an input with both a bad date and a bad check
    /// digit reports InvalidDate.
    /// </summary>
    private static ParseResult Parse(string id, SsnOptions options = default)
    {
        if (string.IsNullOrEmpty(id))
        {
            return ParseResult.Fail(SsnParseResultStatus.NullOrEmpty, id);
        }

        options ??= SsnOptions.Default;

        // The regex trims surrounding whitespace and accepts an optional two-digit century and an
        // optional '+' or '-' separator. It matches T or TF case-insensitively, and any other
        // shape is InvalidFormat.
        var match = Pattern.Match(id);

        if (!match.Success)
        {
            return ParseResult.Fail(SsnParseResultStatus.InvalidFormat, id);
        }

        var groups = match.Groups;

        // Upper-cased so a lower-case 't' or 'tf' is detected as temporary on the next line and
        // appears upper-case in the normalized SSN.
        var birthNumber = groups["birthNumber"].Value.ToUpper();
        var isTemporary = birthNumber[0] == 'T';

        // Runs before any date or check-digit work, so a disallowed temporary number is reported
        // as TemporaryNotAllowed even if its date is also invalid.
        if (!options.AllowTemporary & isTemporary)
        {
            return ParseResult.Fail(SsnParseResultStatus.TemporaryNotAllowed, id);
        }

        // The regex guarantees that century and year parts are 2-digit strings (if present)
        // or 2-digit is calculated from provided four-digit year, so converting them is safe.
        var century = groups["century"].Value;
        var year = PersonId.ToInt(groups["year"].Value);

        // For ten-digit input, the current year minus YY gives the century digits. For example, YY
        // 85 with a current year of 2030 gives 1945, so century 19 and full year 1985; a '+'
        // separator makes it 1845, so century 18.
        if (string.IsNullOrEmpty(century))
        {
            // CC does not exist in SSN. Probably a 10-digit short version (YYMMDD-XXXX).
            // Calculate short year century. If the separator is a plus sign,
            // the current year-100 should be used to calculate the century age.
            int estimatedFullYear = DateTime.Now.Year - year;

            if (groups["separator"].Value == "+")
            {
                estimatedFullYear -= 100;
            }

            century = estimatedFullYear.ToString().Substring(0, 2);
        }

        var day = PersonId.ToInt(groups["day"].Value);
        // Coordination numbers add 60 to the day: day 72 means the 12th.
        var coordinationNumber = day > 60;
        var calculatedDay = coordinationNumber ? day - 60 : day;
        // For example, century 19 and YY 85 give 1985.
        var fullYear = PersonId.ToInt(century) * 100 + year;
        var month = PersonId.ToInt(groups["month"].Value);

        // Impossible dates such as month 13, day 00 or 30 February fail here as InvalidDate.
        if (!DateTime.TryParse($"{fullYear:0000}-{month:00}-{calculatedDay:00}", out var birthDate))
        {
            return ParseResult.Fail(SsnParseResultStatus.InvalidDate, id);
        }

        // Temporary numbers are exempt from the Luhn test, whose input would otherwise include the
        // letters T or F.
        if (!isTemporary && !IsCheckDigitValid(groups))
        {
            return ParseResult.Fail(SsnParseResultStatus.InvalidCheckDigit, id);
        }

        var checkDigit = PersonId.ToInt(groups["checkDigit"].Value);
        // Parity of the birth number's third character: even gives Female, odd gives Male, so
        // birth number 123 gives Male.
        var gender = PersonId.ToInt(birthNumber[2]) % 2 == 0 ? Gender.Female : Gender.Male;

        // Twelve characters with the four-digit year and the raw day, so a coordination number
        // keeps its day plus 60.
        var normalizedSsn = $"{fullYear:0000}{month:00}{day:00}{birthNumber}{checkDigit}";
        var birthDatePart = new BirthDatePart(birthDate, PersonId.ToInt(century), fullYear, year, month, day);
        var metaData = new MetaData(isTemporary, false, gender);

        return ParseResult.Success(
            normalizedSsn, birthDatePart, birthNumber, checkDigit, coordinationNumber, metaData);
    }

    /// <summary>
    /// Joins YY, MM, DD, birth number and check digit into ten digits, leaving out the century, and
    /// converts each character to an int.
    /// </summary>
    private static bool IsCheckDigitValid(GroupCollection groups)
    {
        return IsCheckDigitValid(string.Join(string.Empty,
            groups["year"].Value, groups["month"].Value, groups["day"].Value,
            groups["birthNumber"].Value, groups["checkDigit"].Value).Select(PersonId.ToInt));
    }

    /// <summary>
    /// The algorithm is based on Luhn algorithm. The SSN has the format YYMMDDNNNC, where N
    /// represents the birth order-number for those born on the same date + gender.
    /// Starting with the rightmost digit (the check digit), every second number is doubled and if the
    /// doubled number is greater than nine, nine is subtracted from the doubled number.
    /// All numbers are summed and if the sum is a multiple of 10, the SSN is correct.
    /// </summary>
    private static bool IsCheckDigitValid(IEnumerable<int> digits)
    {
        // Reversed so index 0 is the check digit, which stays undoubled; odd indexes are doubled
        // and reduced by 9 above 9. For example, 850101-1236 reversed is 6,3,2,1,1,0,1,0,5,8,
        // which gives 6+6+2+2+1+0+1+0+5+7 = 30, a multiple of 10.
        return digits.Reverse()
            .Select((digit, index) =>
            {
                if (index % 2 == 0)
                {
                    return digit;
                }

                var doubled = digit * 2;

                return doubled <= 9
                    ? doubled
                    : doubled - 9;
            })
            .Sum() % 10 == 0;
    }

    /// <summary>
    /// Holds either a failure status with the raw input or a success status with every parsed part.
    /// Null parts are replaced with empty values so readers need no null checks.
    /// </summary>
    private sealed class ParseResult
    {
        public ParseResult(
            SsnParseResultStatus status,
            string ssn,
            BirthDatePart birthDatePart = default,
            string birthNumber = default,
            int checkDigit = default,
            bool isCoordinationNumber = default,
            MetaData metaData = default)
        {
            Status = status;
            Ssn = ssn;
            BirthDatePart = birthDatePart ?? BirthDatePart.Empty;
            BirthNumber = birthNumber ?? string.Empty;
            CheckDigit = checkDigit;
            IsCoordinationNumber = isCoordinationNumber;
            MetaData = metaData ?? ValueObjects.Ssn.MetaData.Empty;
        }

        public SsnParseResultStatus Status { get; }
        public string Ssn { get; }
        public BirthDatePart BirthDatePart { get; }
        public string BirthNumber { get; }
        public int CheckDigit { get; }
        public bool IsCoordinationNumber { get; }
        public MetaData MetaData { get; }

        /// <summary>
        /// Keeps the rule that a failed result never carries Success status, since the constructor
        /// and TryCreate treat Success as meaning all parts are filled.
        /// </summary>
        public static ParseResult Fail(SsnParseResultStatus status, string ssn)
        {
            if (status == SsnParseResultStatus.Success)
            {
                throw new ArgumentException(
                    "The success status is not allowed if the parsing fails.", nameof(status));
            }

            return new ParseResult(status, ssn);
        }

        public static ParseResult Success(
            string ssn,
            BirthDatePart birthDatePart = default,
            string birthNumber = default,
            int checkDigit = default,
            bool isCoordinationNumber = default,
            MetaData metaData = default)
        {
            return new ParseResult(
                SsnParseResultStatus.Success, ssn, birthDatePart, birthNumber, checkDigit,
                isCoordinationNumber, metaData);
        }
    }
}
