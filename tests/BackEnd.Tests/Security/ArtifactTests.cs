using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Velletec.Security.Authentication.Artifact.Client;
using Velletec.Security.Authentication.Artifact.Client.DependencyInjection;
using Velletec.Security.Authentication.Artifact.Client.Providers;
using Velletec.Security.Principal.Abstractions;

namespace BackEnd.Tests.Security;

[Collection("stubs")]
public class ArtifactTests(StubsFixture f)
{
    private ServiceProvider Services(Action<IServiceCollection> add)
    {
        var services = new ServiceCollection()
            // The IdP REST address as the meta key Common.Web.IDP.IdentityProviderUri gives it.
            .AddSingleton<IIdentityProviderUriProvider>(new IdentityProviderUriProvider(f.BaseAddress + "/idp/REST/V1/"))
            .AddPrincipalProvider();
        add(services);
        return services.BuildServiceProvider();
    }

    // The principal accessor holds its value for the current async flow, so the test body sets it.
    private static Task<string> CreateIdentityAsync(IServiceProvider services) =>
        services.GetRequiredService<IIdentityManager>().CreateIdentityAsync([new("UserId", "anna"), new("PersonId", "191212121212")]);

    private static void SetCurrentPrincipal(IServiceProvider services, string identityKey) =>
        services.GetRequiredService<IPrincipalAccessor>().Principal = new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim("http://schemas.zaltaria.net/2013/03/identity/claims/identitykey", identityKey)], "test"));

    [Fact]
    public async Task Identity_manager_creates_finds_and_removes_an_identity()
    {
        using var services = Services(s => s.AddIdentityManager());
        var manager = services.GetRequiredService<IIdentityManager>();

        var identityKey = await manager.CreateIdentityAsync([new("UserId", "anna")]);

        Assert.False(string.IsNullOrEmpty(identityKey));
        Assert.True(await manager.ExistsIdentityAsync(identityKey));
        await manager.RemoveIdentityAsync(identityKey);
        Assert.False(await manager.ExistsIdentityAsync(identityKey));
    }

    [Fact]
    public async Task Artifacts_of_the_current_principal_resolve_once_to_its_identity_token()
    {
        using var services = Services(s => s.AddIdentityManager().AddArtifactCreator().AddArtifactResolver());
        var identityKey = await CreateIdentityAsync(services);
        SetCurrentPrincipal(services, identityKey);
        var creator = services.GetRequiredService<IArtifactCreator>();
        var resolver = services.GetRequiredService<IArtifactResolver>();

        var artifacts = (await creator.CreateManyAsync(3)).ToList();
        var token = await resolver.ResolveAsync(await creator.CreateAsync());

        Assert.Equal(3, artifacts.Distinct().Count());
        Assert.Equal(identityKey, token.IdentityKey);
        Assert.Equal("191212121212", token.Properties["PersonId"]);
        await resolver.ResolveAsync(artifacts[0]);
        var again = await Assert.ThrowsAsync<InvalidArtifactException>(() => resolver.ResolveAsync(artifacts[0]));
        Assert.Equal(artifacts[0], again.Artifact);
    }

    [Fact]
    public async Task Artifact_creator_needs_an_identity_key_and_a_known_identity()
    {
        using var services = Services(s => s.AddArtifactCreator());
        var creator = services.GetRequiredService<IArtifactCreator>();

        await Assert.ThrowsAsync<InvalidOperationException>(() => creator.CreateManyAsync(1));
        await Assert.ThrowsAsync<ArgumentException>(() => creator.CreateManyAsync(0));

        var unknown = services.GetRequiredService<IArtifactCreatorFactory>().Create("no-such-identity");
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => unknown.CreateManyAsync(1));
        Assert.Contains("does not exist", error.Message);
    }

    [Fact]
    public async Task Artifact_handler_puts_a_fresh_artifact_on_outgoing_calls()
    {
        var seen = new List<AuthenticationHeaderValue?>();
        using var services = Services(s =>
        {
            s.AddIdentityManager().AddArtifactCreator().AddArtifactResolver();
            s.AddHttpClient("target")
                .AddArtifactHandler()
                .ConfigurePrimaryHttpMessageHandler(() => new Capture(seen));
        });
        var identityKey = await CreateIdentityAsync(services);
        SetCurrentPrincipal(services, identityKey);
        var client = services.GetRequiredService<IHttpClientFactory>().CreateClient("target");

        await client.GetAsync("http://127.0.0.1/any");
        var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/any");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "kept?");
        await client.SendAsync(request);

        Assert.All(seen, h => Assert.Equal("Artifact", h!.Scheme));
        var token = await services.GetRequiredService<IArtifactResolver>().ResolveAsync(seen[0]!.Parameter!);
        Assert.Equal(identityKey, token.IdentityKey);
    }
}
