/*
 * Checks the TSS client abstractions by example: SecurityId splits the fixed Uuid prefix from an
 * optional domain@host:port address, an extension method resets lists of ImportStatus, and Status
 * keeps numeric codes that match no named StatusCode.
 */
using Velletec.TSS.Client.Abstractions;
using Velletec.TSS.Client.Abstractions.Extensions;

namespace BackEnd.Tests.Security;

public class TssAbstractionsTests
{
    private const string Uuid = "0123456789abcdef0123456789abcdef0123";

    [Fact]
    public void Security_id_parses_domain_host_and_port()
    {
        // The text after the prefix splits at '@' into domain and host, and at ':' into the port,
        // while ToString gives back the input unchanged.
        var id = new SecurityId(Uuid + "TSSDOM@tss.local:2200");
        Assert.Equal(("TSSDOM", "tss.local", 2200), (id.TssDomain, id.HostName, id.Port));
        Assert.Equal(Uuid + "TSSDOM@tss.local:2200", id.ToString());

        // With no '@' and no ':', the domain is empty and the port falls back to
        // TssOptions.DefaultPort.
        var plain = new SecurityId(Uuid + "tss.local");
        Assert.Equal((string.Empty, TssOptions.DefaultPort), (plain.TssDomain, plain.Port));
    }

    [Theory]
    [InlineData(Uuid + "ab")]
    [InlineData(Uuid + "DOM@")]
    public void Security_id_rejects_a_short_id_or_a_missing_address(string value)
    {
        // Two characters after the prefix, or a domain followed by '@' and nothing else, both
        // throw ArgumentException.
        Assert.Throws<ArgumentException>(() => new SecurityId(value));
    }

    [Fact]
    public void Reset_valid_import_statuses_turns_repeat_failures_into_ok()
    {
        var statuses = new List<ImportStatus>
        {
            new() { Command = "CreateObject x", Code = StatusCode.ObjectCreateFailure },
            new() { Command = "AddAuthority y", Code = StatusCode.AddAuthorityFailure },
            new() { Command = "SetProperty z", Code = StatusCode.NoAuthority },
        };

        // Create and add-authority failures become Ok, with a description saying the item already
        // exists, while NoAuthority stays as it was.
        var reset = statuses.ResetValidImportStatuses().ToList();

        Assert.Equal([StatusCode.Ok, StatusCode.Ok, StatusCode.NoAuthority], reset.Select(s => s.Code));
        Assert.Contains("already exist", reset[0].Description);
    }

    [Fact]
    public void Status_keeps_an_unknown_numeric_code()
    {
        Assert.Equal(StatusCode.Ok, new Status((int)StatusCode.Ok).Code);
        // The code 9999 is cast into the enum unchanged, and a null description becomes an empty
        // string.
        Assert.Equal(9999, (int)new Status(9999, null).Code);
        Assert.Equal(string.Empty, new Status(9999, null).Description);
    }
}
