/*
 * Parses and validates Norwegian national identity numbers. The accepted form is DDMMYY, an
 * optional space or hyphen, a three-digit individual number, and then either two check digits or
 * TF. Parse decodes the D, H and Fh variants and the test-number month offsets, derives the
 * century, checks the date and the mod-11 check digits, and returns a ParseResult holding the
 * canonical string, the date parts and the metadata. The constructors throw on a failed result,
 * while TryCreate and IsValid return false. The options decide whether temporary and test numbers
 * are accepted.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Exceptions;

namespace Cosmos.Domain.ValueObjects;

public class NorwegianSsn : Ssn
{
   public NorwegianSsn(string id) : this(id, SsnOptions.Default)
   {

   }

   public NorwegianSsn(string id, SsnOptions options) : this(Parse(id, options))
   {

   }

   /// <summary>
   /// GetId runs as a base-constructor argument, before the constructor body. It throws only for
   /// NullOrEmpty, so the base always receives a non-empty string. The body then throws for every
   /// other failure status.
   /// </summary>
   private NorwegianSsn(ParseResult parseResult) : base(GetId(parseResult), parseResult.BirthDatePart, parseResult.MetaData)
   {
      ArgumentNullException.ThrowIfNull(parseResult);

      if (parseResult.Status != SsnParseResultStatus.Success)
      {
         throw new InvalidSsnException(parseResult.Ssn, parseResult.Status);
      }

      IndividualNumber = parseResult.IndividualNumber;
      CheckDigits = parseResult.CheckDigits;
      NumberType = parseResult.NumberType;
   }

   public string IndividualNumber { get; }
   public string CheckDigits { get; }
   public NorwegianSsnNumberType NumberType { get; }

   public static bool IsValid(string id, SsnOptions? options = null)
   {
      return Parse(id, options).Status == SsnParseResultStatus.Success;
   }

   public new static bool TryCreate(string id, [NotNullWhen(true)] out NorwegianSsn? norwegianSsn)
   {
      return TryCreate(id, SsnOptions.Default, out norwegianSsn);
   }

   public new static bool TryCreate(string id, [NotNullWhen(true)] out NorwegianSsn? norwegianSsn, [NotNullWhen(false)] out InvalidSsnException? exception)
   {
      return TryCreate(id, SsnOptions.Default, out norwegianSsn, out exception);
   }

   public static bool TryCreate(string id, SsnOptions options, [NotNullWhen(true)] out NorwegianSsn? norwegianSsn)
   {
      return TryCreate(id, options, out norwegianSsn, out _);
   }

   public static bool TryCreate(string id, SsnOptions options, [NotNullWhen(true)] out NorwegianSsn? norwegianSsn, [NotNullWhen(false)] out InvalidSsnException? exception)
   {
      var parseResult = Parse(id, options);

      if (parseResult.Status == SsnParseResultStatus.Success)
      {
         norwegianSsn = new NorwegianSsn(parseResult);
         exception = null;

         return true;
      }

      norwegianSsn = null;
      exception = new InvalidSsnException(id, parseResult.Status);
      return false;
   }

   /// <summary>
   /// Maps the individual number and two-digit year to a century. Individual numbers 000–499 give
   /// 19. Numbers 500–749 with year 54–99 give 18, so individual 600 with year 60 means 1860.
   /// Numbers 900–999 with year 40–99 give 19. Everything else gives 20, so individual 600 with
   /// year 10 means 2010, and 800 with year 70 means 2070.
   /// </summary>
   private static int GetCentury(int individualNumber, int year)
   {
      // See https://no.wikipedia.org/wiki/F%C3%B8dselsnummer
      if (individualNumber is >= 000 and <= 499)
      {
         // From 1900 to 1999
         return 19;
      }

      if (individualNumber is >= 500 and <= 749 && year is >= 54 and <= 99)
      {
         // From 1855 to 1899
         return 18;
      }

      if (individualNumber is >= 900 and <= 999 && year is >= 40 and <= 99)
      {
         // From 1940 to 1999
         return 19;
      }

      return 20;
   }

   private static string GetId(ParseResult parseResult)
   {
      ArgumentNullException.ThrowIfNull(parseResult);

      if (parseResult.Status == SsnParseResultStatus.NullOrEmpty)
      {
         throw new InvalidSsnException(parseResult.Ssn, parseResult.Status);
      }

      return parseResult.Ssn;
   }

   private static ParseResult Parse(string id, SsnOptions? options = null)
   {
      if (string.IsNullOrEmpty(id))
      {
         return ParseResult.Fail(SsnParseResultStatus.NullOrEmpty, id);
      }

      // A null options value falls back to the defaults here, which is why IsValid accepts null
      // options.
      options ??= SsnOptions.Default;

      var match = Pattern.Match(id);
      if (!match.Success)
      {
         return ParseResult.Fail(SsnParseResultStatus.InvalidFormat, id);
      }

      var groups = match.Groups;

      var checkDigits = groups["checkDigits"].Value.ToUpper();
      // The pattern allows only TF or two digits in this group, so after uppercasing, a leading T
      // always means a temporary TF number.
      var isTemporary = checkDigits[0] == 'T';
      if (!options.AllowTemporary && isTemporary)
      {
         return ParseResult.Fail(SsnParseResultStatus.TemporaryNotAllowed, id);
      }

      var individualNumber = PersonId.ToInt(groups["individualNumber"].Value);
      var individualNumericDay = PersonId.ToInt(groups["day"].Value);
      var realDay = individualNumericDay;
      var individualNumericMonth = PersonId.ToInt(groups["month"].Value);
      var realMonth = individualNumericMonth;

      // Day 80–99 marks an Fh number, which has no usable day. Day 40–79 marks a D number whose
      // real day is 40 lower, so day 41 is the 1st. Otherwise, month 40–59 marks an H number whose
      // real month is 40 lower. The raw day and month are kept separately for the canonical
      // string.
      var numberType = NorwegianSsnNumberType.Birth;
      // Fh-nummer (predecessur til D-nummer brukt fram til juli 2013
      if (individualNumericDay is >= 80 and <= 99)
      {
         numberType = NorwegianSsnNumberType.Fh;
         realDay = 0;
      }
      else if (individualNumericDay is >= 40 and <= 79) // D-nummer
      {
         numberType = NorwegianSsnNumberType.D;
         realDay = individualNumericDay - 40;
      }
      else if (individualNumericMonth is >= 40 and <= 59) // H-nummer
      {
         numberType = NorwegianSsnNumberType.H;
         realMonth = individualNumericMonth - 40;
      }

      var isTest = false;
      // Test numbers are decoded only when allowed. Month 81–92 maps to 1–12 by subtracting 80,
      // and month 66–77 by subtracting 65, so 85 becomes 5. Without AllowTest, such months reach
      // the date check unchanged and make non-Fh numbers fail as invalid dates.
      if (options.AllowTest)
      {
         if (individualNumericMonth is >= 81 and <= 92)
         {
            realMonth = individualNumericMonth - 80;
            isTest = true;
         }
         else if (individualNumericMonth is >= 66 and <= 77)
         {
            realMonth = individualNumericMonth - 65;
            isTest = true;
         }
      }

      var individualNumericYear = PersonId.ToInt(groups["year"].Value);
      var century = GetCentury(individualNumber, individualNumericYear);
      var fullYear = (century * 100) + individualNumericYear;

      // Fh numbers skip the date check and keep DateTime.MinValue. BirthDatePart then turns that
      // value into a null BirthDate.
      var realDateTime = DateTime.MinValue;
      if (numberType != NorwegianSsnNumberType.Fh)
      {
         // Rejects impossible dates once the offsets are removed, such as day 30 of month 2.
         if (!DateTime.TryParse($"{fullYear:0000}-{realMonth:00}-{realDay:00}", out realDateTime))
         {
            return ParseResult.Fail(SsnParseResultStatus.InvalidDate, id);
         }
      }

      // Temporary numbers end in TF and have no numeric check digits, so only permanent numbers
      // are verified.
      if (!isTemporary && !IsCheckDigitsValid(groups))
      {
         return ParseResult.Fail(SsnParseResultStatus.InvalidCheckDigit, id);
      }

      var individualNumberString = $"{individualNumber:000}";

      var gender = Gender.Unknown;
      // Gender comes from the last digit of the individual number, with even meaning female. Fh
      // numbers keep Gender.Unknown.
      if (numberType != NorwegianSsnNumberType.Fh)
      {
         // See https://skatteetaten.no/en/person/national-registry/identity/national-id-number/
         gender = PersonId.ToInt(individualNumberString[2]) % 2 == 0 ? Gender.Female : Gender.Male;
      }

      // The canonical form drops the whitespace and separator but keeps the raw day and month, so
      // D, H and test offsets remain visible in the id.
      var ssn = $"{individualNumericDay:00}{individualNumericMonth:00}{individualNumericYear:00}{individualNumberString}{checkDigits}";

      var datePart = new Ssn.BirthDatePart(realDateTime, century, fullYear, individualNumericYear, individualNumericMonth, individualNumericDay);
      var metaData = new Ssn.MetaData(isTemporary, isTest, gender);

      return ParseResult.Success(ssn, datePart, individualNumberString, checkDigits, numberType, metaData);
   }

   private static bool IsCheckDigitsValid(GroupCollection groups)
   {
      // Concatenates the eleven matched digits in their written order. This is only reached for
      // non-temporary numbers, so the check-digit group is always numeric here.
      var digitsSource = string.Join(string.Empty, groups["day"].Value, groups["month"].Value, groups["year"].Value, groups["individualNumber"].Value, groups["checkDigits"].Value);
      var digits = digitsSource.Select(PersonId.ToInt).ToArray();

      return IsCheckDigitsValid(digits);
   }

   private static bool IsCheckDigitsValid(int[] digits)
   {
      if (digits.Length < 11)
      {
         return false;
      }

      // Uses a mod-11 scheme. The first nine digits weighted by weights1 produce the first check
      // digit. The first ten digits, including that check digit, weighted by weights2 produce the
      // second.
      var weights1 = new[] { 3, 7, 6, 1, 8, 9, 4, 5, 2 };
      var weights2 = new[] { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
      var sum1 = weights1.Select((weight, index) => digits[index] * weight).Sum();
      var sum2 = weights2.Select((weight, index) => digits[index] * weight).Sum();

      // A sum divisible by 11 gives (11 - 0) % 11 = 0. A remainder of 1 gives 10, which can never
      // equal a single digit, so such numbers are always rejected.
      var checkDigit1 = (11 - sum1 % 11) % 11;
      var checkDigit2 = (11 - sum2 % 11) % 11;

      return checkDigit1 == digits[9] && checkDigit2 == digits[10];
   }

   private static readonly Regex Pattern = new("^\\s*(?<day>[0-9]{2})(?<month>[0-9]{2})(?<year>[0-9]{2})[ -]?(?<individualNumber>[0-9]{3})(?<checkDigits>TF|[0-9]{2})\\s*$", RegexOptions.IgnoreCase);

   /// <summary>
   /// Immutable outcome of Parse. The constructor replaces missing parts with their Empty defaults,
   /// so even failed results carry no null date part or metadata.
   /// </summary>
   private sealed class ParseResult
   {
      public ParseResult(SsnParseResultStatus status, string ssn, BirthDatePart? birthDatePart = null, string? individualNumber = null, string? checkDigits = null, NorwegianSsnNumberType numberType = NorwegianSsnNumberType.Birth, MetaData? metaData = null)
      {
         Status = status;
         Ssn = ssn;
         BirthDatePart = birthDatePart ?? BirthDatePart.Empty;
         IndividualNumber = individualNumber ?? string.Empty;
         CheckDigits = checkDigits ?? string.Empty;
         NumberType = numberType;
         MetaData = metaData ?? MetaData.Empty;
      }

      public SsnParseResultStatus Status { get; }
      public string Ssn { get; }
      public BirthDatePart BirthDatePart { get; }
      public string IndividualNumber { get; }
      public string CheckDigits { get; }
      public NorwegianSsnNumberType NumberType { get; }
      public MetaData MetaData { get; }

      public static ParseResult Fail(SsnParseResultStatus status, string ssn)
      {
         if (status == SsnParseResultStatus.Success)
         {
            throw new ArgumentException("The success status is not allowed if the parsing fails.", nameof(status));
         }

         return new ParseResult(status, ssn);
      }

      public static ParseResult Success(string ssn, BirthDatePart? birthDatePart = null, string? individualNumber = null, string? checkDigits = null, NorwegianSsnNumberType numberType = NorwegianSsnNumberType.Birth, MetaData? metaData = null)
      {
         return new ParseResult(SsnParseResultStatus.Success, ssn, birthDatePart, individualNumber, checkDigits, numberType, metaData);
      }
   }
}
