/*
 * Validates and normalizes HSA id strings. A case-insensitive regex accepts two or three letters,
 * ten to twelve digits, a hyphen and an alphanumeric suffix, with optional whitespace around them.
 * Parse produces a ParseResult. The public constructor throws when parsing fails, while TryCreate
 * and IsValid report failure by returning false instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Exceptions;

namespace Cosmos.Domain.ValueObjects;

public class HsaId : PersonId
{
   public HsaId(string id) : this(Parse(id))
   {

   }

   /// <summary>
   /// The public constructor chains here, so the base constructor has already run with the parsed
   /// value before the status check throws.
   /// </summary>
   private HsaId(ParseResult parseResult) : base(parseResult.HsaId, PersonIdType.HsaId)
   {
      ArgumentNullException.ThrowIfNull(parseResult);

      if (parseResult.Status != HsaIdParseResultStatus.Success)
      {
         throw new InvalidHsaIdException(parseResult.HsaId, parseResult.Status);
      }
   }

   public static bool IsValid(string id)
   {
      return TryCreate(id, out _);
   }

   public static bool TryCreate(string id, [NotNullWhen(true)] out HsaId? hsaId)
   {
      return TryCreate(id, out hsaId, out _);
   }

   /// <summary>
   /// The exception is built from the caller's original id, not the parsed value, so the error
   /// reflects exactly what was passed in.
   /// </summary>
   public static bool TryCreate(string id, [NotNullWhen(true)] out HsaId? hsaId, [NotNullWhen(false)] out InvalidHsaIdException? exception)
   {
      var parseResult = Parse(id);

      if (parseResult.Status == HsaIdParseResultStatus.Success)
      {
         hsaId = new HsaId(parseResult);
         exception = null;

         return true;
      }

      hsaId = null;
      exception = new InvalidHsaIdException(id, parseResult.Status);
      return false;
   }

   private static ParseResult Parse(string id)
   {
      if (string.IsNullOrEmpty(id))
      {
         return ParseResult.Fail(HsaIdParseResultStatus.NullOrEmpty);
      }

      var match = Pattern.Match(id);
      if (!match.Success)
      {
         return ParseResult.Fail(HsaIdParseResultStatus.InvalidFormat);
      }

      // Match.Value is the whole match, including any surrounding whitespace, so it is trimmed and
      // uppercased. For example, " abc1234567890-x1 " becomes "ABC1234567890-X1".
      return ParseResult.Success(match.Value.Trim().ToUpper());
   }

   private static readonly Regex Pattern = new("^\\s*([A-Z]{2,3})([0-9]{10,12})-([0-9A-Z]+)\\s*$", RegexOptions.IgnoreCase);

   private sealed class ParseResult
   {
      public ParseResult(HsaIdParseResultStatus status, string hsaId)
      {
         Status = status;
         HsaId = hsaId;
      }

      public HsaIdParseResultStatus Status { get; }
      public string HsaId { get; }

      public static ParseResult Fail(HsaIdParseResultStatus status)
      {
         if (status == HsaIdParseResultStatus.Success)
         {
            throw new ArgumentException("The success status is not allowed if the parsing fails.", nameof(status));
         }

         return new ParseResult(status, "invalid");
      }

      public static ParseResult Success(string hsaId)
      {
         return new ParseResult(HsaIdParseResultStatus.Success, hsaId);
      }
   }
}
