/*
 * Builds the resource agent client through its dependency-injection registration, using domain
 * 1001 configuration from the stubs fixture and the meta service client the registration needs.
 * The calls then run against the fixture's agent data. The tests cover claim, role, URL, user and
 * configuration lookups, and a write, list, read and delete round trip for files. They also cover
 * person id normalisation under the Swedish culture and the paging and modified filters. The last
 * test checks how a missing user, empty arguments and an unknown realm are reported.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Cosmos.Api.Client.ResourceAgent;
using Cosmos.DependencyInjection;
using Cosmos.Domain.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests.Cosmos;

/// <summary>The client as AddResourceAgentClient registers it, against the resource agent stand-in (data/resource-agent.json).</summary>
[Collection("stubs")]
public class ResourceAgentClientTests(StubsFixture stubs)
{
    /// <summary>
    /// Claim type that marks the person id claim in GetClaimsAsync results.
    /// </summary>
    private const string PersonIdClaim = "http://schemas.zaltaria.net/2013/03/identity/claims/personid";
    private const string FunctionClaim = "http://schemas.zaltaria.net/2013/03/identity/claims/function";

    /// <summary>
    /// A fresh container per test keeps clients and their state from being shared between tests.
    /// </summary>
    private IResourceAgentClient CreateClient()
    {
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton(stubs.Configuration("1001"))
            .AddMetaService()
            .AddResourceAgentClient();
        return services.BuildServiceProvider().GetRequiredService<IResourceAgentClient>();
    }

    /// <summary>
    /// Joins the claim values with commas so an ordered list compares as one string; an empty list
    /// gives "".
    /// </summary>
    private static string Values(IEnumerable<ResourceAgentClaimDto> claims) => string.Join(",", claims.Select(c => c.Value));

    [Fact]
    public async Task Claims_roles_urls_users_and_configuration_come_from_the_agent()
    {
        var client = CreateClient();

        // The first claim is skipped, so only the name and role values are compared.
        Assert.Equal("Anna Andersson,HCW.Nurse", Values((await client.GetClaimsAsync(Realm.Common, "anna")).Skip(1)));
        Assert.Equal("Ward 12", Values(await client.GetUserProfileClaimsAsync(Realm.Common, "anna")));
        Assert.Equal("811228-9874,HCW.Admin", Values(await client.GetClaimsByRoleAsync(Realm.Common, "bertil", "HCW.Admin")));
        Assert.Equal("HCW.Admin", Values(await client.GetClaimsByRoleAsync(Realm.Common, "HCW.Admin")));
        var urlClaims = (await client.GetUrlClaimsByRoleAsync(Realm.Common, "HCW.Nurse")).ToList();
        Assert.Equal("care/patients,care/journal", Values(urlClaims));
        // Every URL claim carries the standard URI claim type.
        Assert.All(urlClaims, c => Assert.Equal("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/uri", c.ClaimType));
        // Functional claims are matched against both the role ids and the URLs given.
        var functional = await client.GetFunctionalClaimsAsync(Realm.Common, ["HCW.Nurse", "HCW.Admin"], ["care/journal", "admin/users"]);
        Assert.Equal("ReadJournal,ManageUsers", Values(functional));
        Assert.Equal(["HCW.Nurse"], await client.GetRoleIdsByUrlAsync(Realm.Common, "care/patients"));

        Assert.Equal(["anna", "bertil", "cecilia"], (await client.GetUsersByRolesAsync(Realm.Common, ["HCW.Nurse"], false)).Select(u => u.Id));
        // With true and two roles the list narrows to the one user holding both, whereas false
        // with one role returns all three.
        Assert.Equal(["bertil"], (await client.GetUsersByRolesAsync(Realm.Common, ["HCW.Nurse", "HCW.Admin"], true)).Select(u => u.Id));
        // Unknown ids are left out of the result instead of coming back as nulls.
        Assert.Equal(["cecilia"], (await client.GetUsersAsync(Realm.Common, ["cecilia", "nobody"])).Select(u => u.Id));

        var anna = await client.GetUserByIdAsync(Realm.Common, "anna");
        Assert.Equal(("Anna Andersson", "SE2321000016-A1B2", new DateTime(2020, 1, 1)), (anna.Name, anna.HsaId, anna.ValidFrom!.Value));
        Assert.Equal([ResourceAgentLogOnTypeDto.Idp, ResourceAgentLogOnTypeDto.Tss], anna.LogonTypes);

        var configuration = await client.GetTssConfigurationAsync(Realm.Common, "Agent", "Files");
        Assert.Equal(["RootFolder=C:\\Agent\\Files", "MaxSizeMb=20"], configuration.Select(c => $"{c.Key}={c.Value}"));
    }

    [Fact]
    public async Task A_file_written_is_listed_read_back_and_deleted()
    {
        var client = CreateClient();

        // Writes into nested folders. The text is 11 bytes in UTF-8, which is the Length checked
        // once the file is listed.
        await client.CreateFileAsync("reports/2026/summary.txt", new MemoryStream(Encoding.UTF8.GetBytes("hello agent")));
        await client.CreateFileAsync("reports/other.csv", new MemoryStream([1, 2, 3]));

        // ListFilesAsync takes a pattern and a folder. Single also fails if the file were listed
        // twice.
        var listed = (await client.ListFilesAsync("*.txt", "reports")).Single(f => f.RelativeFilePath == "reports/2026/summary.txt");
        Assert.Equal(("summary", ".txt", 11L), (listed.Name, listed.Extension, listed.Length));
        Assert.DoesNotContain(await client.ListFilesAsync("*.txt", "elsewhere"), f => f.Name == "summary");
        // The overload with no arguments also finds files inside subfolders.
        Assert.Contains(await client.ListFilesAsync(), f => f.RelativeFilePath == "reports/other.csv");
        // ReadFileAsync returns a stream, which is closed when the reader is disposed.
        using (var reader = new StreamReader(await client.ReadFileAsync("reports/2026/summary.txt")))
        {
            Assert.Equal("hello agent", await reader.ReadToEndAsync());
        }

        await client.DeleteFileAsync("reports/2026/summary.txt");

        Assert.DoesNotContain(await client.ListFilesAsync("summary.*"), f => f.RelativeFilePath == "reports/2026/summary.txt");
        // After the delete, a read throws an HttpRequestException that carries status 404.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => client.ReadFileAsync("reports/2026/summary.txt"));
        Assert.Equal(HttpStatusCode.NotFound, ex.StatusCode);
    }

    [Fact]
    public async Task Person_id_claims_are_normalised_under_the_swedish_culture()
    {
        var client = CreateClient();
        // The thread culture is changed and then restored in finally, so other tests keep theirs.
        var previous = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");

            var personId = (await client.GetClaimsAsync(Realm.Common, "anna")).First(c => c.ClaimType == PersonIdClaim);
            var tssSsn = (await client.GetClaimsAsync(Realm.Common, "bertil")).First();

            // Under sv-SE both claim values come back normalised to twelve digits, with the
            // century added.
            Assert.Equal("191212121212", personId.Value);
            Assert.Equal("198112289874", tssSsn.Value);
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public async Task Paging_and_modified_filters_narrow_the_users()
    {
        var client = CreateClient();

        // Arguments (1, 1) return only the second of the three nurses.
        var page = await client.GetUsersByRolesAsync(Realm.Common, ["HCW.Nurse"], false, new OffsetPaginationInfo(1, 1));
        // Roles are passed as null, so only the modified filter narrows the list.
        var modified = await client.GetUsersByRolesAsync(Realm.Common, null!, false, OffsetPaginationInfo.Empty,
            new ModifiedInfo(new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero), null));

        Assert.Equal(["bertil"], page.Select(u => u.Id));
        Assert.Equal(["anna", "bertil"], modified.Select(u => u.Id));
    }

    [Fact]
    public async Task Unknown_user_is_null_and_bad_arguments_throw_at_the_call()
    {
        var client = CreateClient();

        Assert.Null(await client.GetUserByIdAsync(Realm.Common, "nobody"));
        Assert.Empty(await client.GetClaimsAsync(Realm.Common, "nobody"));
        // Empty ids are rejected when the method is called, before any task is awaited. That is
        // why Assert.Throws is used and the returned task is discarded.
        Assert.Throws<ArgumentException>(() => { _ = client.GetClaimsAsync(Realm.Common, ""); });
        Assert.Throws<ArgumentException>(() => { _ = client.GetClaimsByRoleAsync(Realm.Common, "anna", ""); });
        // An unknown realm surfaces as an HttpRequestException with 404, whereas an unknown user
        // gives null or an empty list.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetClaimsAsync(Realm.Fc, "anna"));
        Assert.Equal(HttpStatusCode.NotFound, ex.StatusCode);
    }
}
