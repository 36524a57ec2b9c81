/*
 * Exercises the person identifier value types: Swedish and Norwegian social security numbers,
 * HSA-ids, and the PersonId entry point that picks among them by culture region. Options builds
 * SsnOptions pinned to a fixed culture, so the tests do not depend on the thread culture. The
 * exception is the last test, which sets CultureInfo.CurrentCulture itself and restores it. The
 * tests check the normalised ids and the derived birth date, age and gender. They also check the
 * number types and the status codes carried by the parse exceptions.
 */
using System.Globalization;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Exceptions;
using Cosmos.Domain.ValueObjects;

namespace BackEnd.Tests.Cosmos;

public class PersonIdTests
{
    /// <summary>
    /// Temporary numbers are allowed and test numbers refused unless the caller says otherwise.
    /// UseFixedCulture makes parsing follow the given culture instead of the current one.
    /// </summary>
    private static SsnOptions Options(string culture, bool allowTemporary = true, bool allowTest = false)
    {
        var options = new SsnOptions { AllowTemporary = allowTemporary, AllowTest = allowTest };
        options.UseFixedCulture(new CultureInfo(culture));
        return options;
    }

    [Fact]
    public void Swedish_ssn_is_normalised_with_birth_date_age_and_gender()
    {
        // A ten-digit number with a '-' separator comes back as twelve digits, with the century
        // added.
        var ssn = Ssn.Create("640823-3234", Options("sv-SE"));

        var swedish = Assert.IsType<SwedishSsn>(ssn);
        Assert.Equal("196408233234", swedish.Id);
        Assert.Equal(new DateTime(1964, 8, 23), swedish.BirthDate);
        var today = DateTime.Today;
        // The expected age is the difference in years, less one when today falls before this
        // year's birthday.
        Assert.Equal(today.Year - 1964 - (today < new DateTime(today.Year, 8, 23) ? 1 : 0), swedish.Age);
        Assert.Equal(Gender.Male, swedish.Gender);
        Assert.False(swedish.IsCoordinationNumber);
        Assert.Equal("640823-3234", swedish.ToString(includeCentury: false, includeSeparator: true));
    }

    [Fact]
    public void Swedish_coordination_and_temporary_numbers()
    {
        // A day part of 83 is accepted as a coordination number, and the birth date is read with
        // 60 taken off the day (83 becomes 23).
        var coordination = new SwedishSsn("19640883-3231", Options("sv-SE"));
        Assert.True(coordination.IsCoordinationNumber);
        Assert.Equal(new DateTime(1964, 8, 23), coordination.BirthDate);

        // A 't' in the serial part marks a temporary number and is upper-cased in Id.
        var temporary = new SwedishSsn("19640823t234", Options("sv-SE"));
        Assert.True(temporary.IsTemporary);
        Assert.Equal("19640823T234", temporary.Id);

        // SwedishPermanentSsn refuses temporary numbers. Its specific SsnStatus maps to the
        // general InvalidFormat status.
        var ex = Assert.Throws<InvalidSsnException>(() => new SwedishPermanentSsn("19640823T234"));
        Assert.Equal(SsnParseResultStatus.TemporaryNotAllowed, ex.SsnStatus);
        Assert.Equal(PersonIdParseResultStatus.InvalidFormat, ex.Status);
    }

    [Fact]
    public void Plus_separator_moves_the_number_a_century_back()
    {
        // With '+' as the separator the year comes out as 1912, and ToString keeps the '+' when
        // the century is left out.
        var ssn = new SwedishSsn("121212+1212", Options("sv-SE"));

        Assert.Equal(1912, ssn.FullYear);
        Assert.Equal("121212+1212", ssn.ToString(includeCentury: false, includeSeparator: true));
    }

    /// <summary>
    /// The rows are: empty input, a five-digit date part, month 13, and a wrong final check digit.
    /// </summary>
    [Theory]
    [InlineData("", SsnParseResultStatus.NullOrEmpty)]
    [InlineData("64082-3234", SsnParseResultStatus.InvalidFormat)]
    [InlineData("641323-3234", SsnParseResultStatus.InvalidDate)]
    [InlineData("640823-3235", SsnParseResultStatus.InvalidCheckDigit)]
    public void Wrong_swedish_numbers_give_their_status(string id, SsnParseResultStatus status)
    {
        // TryCreate returns false and hands back the exception instead of throwing it. The
        // exception keeps the input as InvalidValue.
        Assert.False(Ssn.TryCreate(id, Options("sv-SE"), out _, out var exception));
        Assert.Equal(status, exception!.SsnStatus);
        Assert.Equal(id, exception.InvalidValue);
    }

    [Fact]
    public void Norwegian_birth_d_and_test_numbers()
    {
        // The space between the date part and the serial part is dropped in Id.
        var birth = Assert.IsType<NorwegianSsn>(Ssn.Create("010190 12480", Options("nb-NO")));
        Assert.Equal("01019012480", birth.Id);
        Assert.Equal(new DateTime(1990, 1, 1), birth.BirthDate);
        Assert.Equal(Gender.Female, birth.Gender);
        Assert.Equal(NorwegianSsnNumberType.Birth, birth.NumberType);

        // A day raised by 40 (41 for day 1) marks a D number, and the birth date still comes out
        // as day 1.
        var d = new NorwegianSsn("41019012393", Options("nb-NO"));
        Assert.Equal(NorwegianSsnNumberType.D, d.NumberType);
        Assert.Equal(new DateTime(1990, 1, 1), d.BirthDate);

        // A month raised by 40 (41 for January) marks an H number.
        var h = new NorwegianSsn("01419012382", Options("nb-NO"));
        Assert.Equal((NorwegianSsnNumberType.H, new DateTime(1990, 1, 1)), (h.NumberType, h.BirthDate!.Value));

        // Fh numbers carry no birth date: no age and no gender.
        var fh = new NorwegianSsn("81019012387", Options("nb-NO"));
        // Age is -1 and Gender is Unknown when there is no birth date.
        Assert.Equal((NorwegianSsnNumberType.Fh, (DateTime?)null, -1, Gender.Unknown), (fh.NumberType, fh.BirthDate, fh.Age, fh.Gender));

        // A month raised by 80 (85 for May) is a test number: it is invalid by default and
        // accepted only with allowTest.
        Assert.False(NorwegianSsn.IsValid("01859012325", Options("nb-NO")));
        var test = new NorwegianSsn("01859012325", Options("nb-NO", allowTest: true));
        Assert.True(test.IsTest);
        Assert.Equal(new DateTime(1990, 5, 1), test.BirthDate);

        // Without options the constructor still validates the number and throws on a wrong check
        // digit.
        var ex = Assert.Throws<InvalidSsnException>(() => new NorwegianSsn("01019012481"));
        Assert.Equal(SsnParseResultStatus.InvalidCheckDigit, ex.SsnStatus);
    }

    [Fact]
    public void Hsa_id_is_upper_cased_and_a_wrong_one_has_its_status()
    {
        var hsaId = new HsaId("se2321000016-15cq");
        Assert.Equal("SE2321000016-15CQ", hsaId.Id);
        Assert.Equal(PersonIdType.HsaId, hsaId.Type);

        // A body that is too short fails with InvalidFormat, in both the HSA-specific status and
        // the general one.
        Assert.False(HsaId.TryCreate("SE23-15CQ", out _, out var exception));
        Assert.Equal(HsaIdParseResultStatus.InvalidFormat, exception!.HsaIdStatus);
        Assert.Equal(PersonIdParseResultStatus.InvalidFormat, exception.Status);
    }

    [Fact]
    public void Hsa_id_drops_surrounding_whitespace()
    {
        // The leading space and trailing tab are trimmed, and the letters upper-cased.
        const string id = " se2321000016-a1B2\t";
        Assert.Equal("SE2321000016-A1B2", new HsaId(id).Id);
        // Under a Swedish culture, PersonId accepts this value through the HSA-id fallback.
        Assert.True(PersonId.TryCreate(id, Options("sv-SE"), out var personId));
        Assert.Equal("SE2321000016-A1B2", personId!.Id);
    }

    [Fact]
    public void Person_id_follows_the_culture_region()
    {
        // Sweden: an SSN, else an HSA-id.
        Assert.True(PersonId.TryCreate("196408233234", Options("sv-SE"), out var ssn));
        Assert.Equal(PersonIdType.Ssn, ssn!.Type);
        Assert.True(PersonId.TryCreate("SE2321000016-15CQ", Options("sv-SE"), out var hsa));
        Assert.IsType<HsaId>(hsa);

        // Norway does not fall back to HSA-ids.
        Assert.False(PersonId.TryCreate("SE2321000016-15CQ", Options("nb-NO"), out _, out var noException));
        Assert.Equal(PersonIdParseResultStatus.InvalidFormat, noException!.Status);

        // Other regions are not supported.
        Assert.False(PersonId.TryCreate("196408233234", Options("en-US"), out _, out var usException));
        Assert.Equal(PersonIdParseResultStatus.UnsupportedCulture, usException!.Status);
        // Create throws ArgumentException for an unsupported region, whereas TryCreate reports
        // UnsupportedCulture as a status.
        Assert.Throws<ArgumentException>(() => PersonId.Create("196408233234", Options("en-US")));
        Assert.False(Ssn.TryCreate("196408233234", Options("en-US"), out _, out var ssnException));
        Assert.Equal(SsnParseResultStatus.UnsupportedCulture, ssnException!.SsnStatus);
    }

    [Fact]
    public void Default_options_follow_the_current_culture()
    {
        // The thread culture is changed below, so it is restored in finally to keep it from
        // leaking into other tests on this thread.
        var previous = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            Assert.True(PersonId.IsValid("640823-3234"));
            CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
            // The same Swedish number is not valid once the culture is Norwegian.
            Assert.False(PersonId.IsValid("640823-3234"));
            Assert.True(PersonId.IsValid("01019012480"));
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }
}
