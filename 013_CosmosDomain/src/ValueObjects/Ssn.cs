/*
 * Represents a national identity number. Parsing is dispatched by the region of the options'
 * culture to NorwegianSsn or SwedishSsn, and any other region fails with UnsupportedCulture. The
 * country types pass decoded birth-date parts and metadata to the protected constructor, and the
 * properties here read from those two objects. Create throws the parse exception, while TryCreate
 * and IsValid return false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Exceptions;

namespace Cosmos.Domain.ValueObjects;

public class Ssn : PersonId
{
   /// <summary>
   /// Builds a country-specific instance through Create, then copies its id, date part and metadata
   /// into a new object through the private copy constructor. The result's runtime type is
   /// therefore Ssn, and overrides in the country type do not apply to it.
   /// </summary>
   public Ssn(string id) : this(Create(id))
   {

   }

   public Ssn(string id, SsnOptions options) : this(Create(id, options))
   {

   }

   protected Ssn(string id, BirthDatePart birthDatePart, MetaData metaData) : base(id, PersonIdType.Ssn)
   {
      ArgumentNullException.ThrowIfNull(birthDatePart);
      ArgumentNullException.ThrowIfNull(metaData);

      _birthDatePart = birthDatePart;
      _metaData = metaData;
   }

   private Ssn(Ssn ssn) : this(ssn.Id, ssn._birthDatePart, ssn._metaData)
   {

   }

   /// <summary>
   /// Returns -1 when there is no birth date, as with Norwegian Fh numbers. Otherwise it takes the
   /// year difference and subtracts one if the birthday has not yet come this year. For example,
   /// birth month 6 day 15 and today month 6 day 14, with a year difference of 24, gives 23.
   /// </summary>
   public virtual int Age
   {
      get
      {
         if (!BirthDate.HasValue)
         {
            return -1;
         }

         var birthDate = BirthDate.Value;
         var today = DateTime.Today;

         var age = today.Year - birthDate.Year;
         if (today.Month > birthDate.Month)
         {
            return age;
         }

         return today.Month == birthDate.Month && today.Day >= birthDate.Day
            ? age
            : age - 1;
      }
   }

   public DateTime? BirthDate => _birthDatePart.RealDate;
   public int Century => _birthDatePart.Century;
   public int FullYear => _birthDatePart.FullYear;
   public int Year => _birthDatePart.Year;
   public int Month => _birthDatePart.Month;
   public int Day => _birthDatePart.Day;
   public bool IsPermanent => !IsTemporary;
   public virtual bool IsTemporary => _metaData.IsTemporary;
   public virtual bool IsTest => _metaData.IsTest;
   public virtual Gender Gender => _metaData.Gender;
   public bool IsFemale => Gender == Gender.Female;
   public bool IsMale => Gender == Gender.Male;

   public static Ssn Create(string id)
   {
      return Create(id, SsnOptions.Default);
   }

   public static Ssn Create(string id, SsnOptions options)
   {
      // The empty check comes first, so an empty id throws InvalidSsnException even when options
      // is null.
      if (string.IsNullOrEmpty(id))
      {
         throw new InvalidSsnException(id, SsnParseResultStatus.NullOrEmpty);
      }

      ArgumentNullException.ThrowIfNull(options);

      if (TryCreate(id, options, out var ssn, out var exception))
      {
         return ssn;
      }

      throw exception;
   }

   public static bool IsValid(string id, SsnOptions? options = null)
   {
      return TryCreate(id, options ?? SsnOptions.Default, out _);
   }

   public static bool TryCreate(string id, [NotNullWhen(true)] out Ssn? ssn) => TryCreate(id, SsnOptions.Default, out ssn);

   public static bool TryCreate(string id, SsnOptions options, [NotNullWhen(true)] out Ssn? ssn)
   {
      return TryCreate(id, options, out ssn, out _);
   }

   public static bool TryCreate(string id, SsnOptions options, [NotNullWhen(true)] out Ssn? ssn, [NotNullWhen(false)] out InvalidSsnException? exception)
   {
      ssn = null;

      if (string.IsNullOrEmpty(id))
      {
         exception = new InvalidSsnException(id, SsnParseResultStatus.NullOrEmpty);
         return false;
      }

      var twoLetterRegionName = GetTwoLetterRegionName(options.Culture);
      // When a country type fails, its exception is kept as the out value and control falls
      // through to return false.
      switch (twoLetterRegionName)
      {
         case "NO":
            if (NorwegianSsn.TryCreate(id, options, out var norwegianSsn, out exception))
            {
               ssn = norwegianSsn;
               return true;
            }
            break;

         case "SE":
            if (SwedishSsn.TryCreate(id, options, out var swedishSsn, out exception))
            {
               ssn = swedishSsn;
               return true;
            }
            break;

         default:
            exception = new InvalidSsnException(id, SsnParseResultStatus.UnsupportedCulture);
            return false;
      }

      return false;
   }

   /// <summary>
   /// Converting from a string calls the public constructor, so an invalid id throws.
   /// </summary>
   public static implicit operator Ssn(string id) => new(id);
   public static implicit operator string(Ssn ssn) => ssn.Id;

   protected sealed class BirthDatePart
   {
      public BirthDatePart(DateTime? realDate = null, int century = 0, int fullYear = 0, int year = 0, int month = 0, int day = 0)
      {
         // The default DateTime, DateTime.MinValue, is stored as null. This is how a parsed number
         // without a real date ends up with no BirthDate.
         RealDate = realDate == default(DateTime) ? null : realDate;
         Century = century;
         FullYear = fullYear;
         Year = year;
         Month = month;
         Day = day;
      }

      public DateTime? RealDate { get; }
      public int Century { get; }
      public int FullYear { get; }
      public int Year { get; }
      public int Month { get; }
      public int Day { get; }

      public static BirthDatePart Empty { get; } = new();
   }

   protected class MetaData
   {
      public MetaData(bool isTemporary = false, bool isTest = false, Gender gender = Gender.Unknown)
      {
         IsTemporary = isTemporary;
         IsTest = isTest;
         Gender = gender;
      }

      public bool IsTemporary { get; }
      public bool IsTest { get; }
      public Gender Gender { get; }

      public static MetaData Empty { get; } = new(false, false, Gender.Unknown);
   }

   private readonly BirthDatePart _birthDatePart;
   private readonly MetaData _metaData;
}
