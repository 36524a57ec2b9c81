// The back end's start: creates the libraries' real classes through their own AddX/UseX extension methods.
using Microsoft.AspNetCore.Authentication;
using Velletec.MetaService.Client.Abstractions;
using Velletec.AspNetCore.Builder;
using Velletec.MetaService.Client.Configuration;
using Velletec.SysLog.Client.Options;
using Cosmos.AspNetCore.Builder;
using Cosmos.DependencyInjection;
using WE.Flow.Html.Core.Optional.Antiforgery;
using WE.Flow.Html.Core.Optional.Middleware;
using WE.Flow.Html.Core.Optional.Middleware.CSP;
var builder = WebApplication.CreateBuilder(args);
// Meta service: configuration values come from the meta service (keys ApplicationKey, MetaServiceUri,
// MetaServiceBasePath, DomainId); IConfiguration also reads "Common:*", "Public:Address:*", "Domains:{id}:*" and this
// application's own "Greeting" from it (only the allowed top-level keys are included).
builder.Configuration.AddMetaService(source => { source.WithTopLevelKey("Common"); source.WithTopLevelKey("Public"); source.WithTopLevelKey("Greeting"); });

builder.Services.AddMetaService();
// SysLog: ILogger entries at or above the level (meta Common.Services.SysLog.Level / {ApplicationKey}.SysLog.Level,
// or LogLevel) go to the log service at the meta key Public.Address.log_service, with the request's context;
// entries it can't take go to stdout instead.
builder.Logging.AddSysLogInHttpContext(o => o.FallbackTo(SysLoggerTarget.Stdout));
builder.Services.AddRuntimeInformation();
// Security: users sign in through the identity provider's portal (IdP web) and are kept in a cookie.
builder.Services.AddPrincipalProviderInAspNetCore();
builder.Services.AddAuthorization();
builder.Services
    .AddAuthentication(o =>
    {
        o.DefaultScheme = Microsoft.AspNetCore.Authentication.Cookies.CookieAuthenticationDefaults.AuthenticationScheme;
        o.DefaultChallengeScheme = Velletec.Security.Authentication.IdpWeb.IdpWebDefaults.AuthenticationScheme;
    })
    .AddCookie()
    .AddIdpWeb(o =>
    {
        // The host runs on plain http, so the correlation cookie can't be Secure-only.
        o.CorrelationCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.SameAsRequest;
        o.CorrelationCookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
        o.DomainId = builder.Configuration["DomainId"];
    })
    // OpenID Connect: beside it, the "WESECookie" cookie with code + PKCE sign-in at the authority the meta
    // key Public.Address.IdentityWeb_Public names; the access token is refreshed when less than 5 minutes remain.
    .AddIdentityWeb(o =>
    {
        // The host runs on plain http, so the correlation and nonce cookies can't be Secure-only.
        o.CorrelationCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.SameAsRequest;
        o.NonceCookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.SameAsRequest;
    });

// Cosmos: the resource agent client, and outgoing calls that carry the caller's access token.
builder.Services.AddResourceAgentClient();
builder.Services.AddAccessTokenAccessor();
builder.Services.AddHttpClient("access-token").AddAccessTokenHandler();
// Claims: a signed-in user's claims are enriched from TSS: through the TSS service (meta
// Public.Address.we_tss_service) in a domain whose Common.Databases.TSS.Source is set, else through the resource agent;
// plus the EC Common API's claims (Public.Address.we_ec_common_api), cached, filtered, with the identity's own.
builder.Services.AddTssAuthorizationReader();
builder.Services.AddClaimsProvider(Cosmos.Api.Client.ResourceAgent.Realm.Common,
    o => o.ClaimsProviderFactories.Add(Cosmos.Authorization.ClaimsProvider.ClaimsProviderOptions.CreateEcCommonApiClaimsProvider));
// Memory cache: no endpoints given, so they come from the meta key Common.Services.MemoryCache and this
// host's roles; keys are stored as "{ApplicationKey}_{key}", so the collection of this host is its ApplicationKey.
builder.Services.AddVelletecCache();
// Runtime: the meta client also takes each request's configuration domain (set by UseConfigurationDomain
// below), runtime contexts come from DeployRoles (AddRuntimeInformation above), and a health check over the domains
// is registered for diagnostics.
builder.Services.AddMetaServiceInHttpContext();
builder.Services.AddHealthChecks().AddCheck<BackEnd.Host.MetaDomainsHealthCheck>("meta-domains",
    tags: [Velletec.Deployment.Operational.HealthChecks.HealthCheckTags.Infrastructure]);

// Operational: the operational API controller (api/v1/operational: cached-configurations, application-informations,
// diagnostics over the health checks above, install), Brotli/Gzip compression, and per-domain security headers whose CSP
// resolves mak:// addresses through the meta service and adds the domain's own list under Common.Web.Csp.
builder.Services.AddOperationalApi();
builder.Services.AddStaticCompression();
builder.Services.AddSecurityHeadersSuitableForFlow(o =>
{
    o.AllowedUrls.Add(new CSPAllowedUrl { Target = CSPTarget.ConnectSrc, Url = "mak://meta_service" });
    o.UrlWhitelistKey = "Common.Web.Csp";
});

var app = builder.Build();
app.Services.InitializeMetaServiceConfigurationProvider();

// Runtime: forwarded headers and the client-certificate header, when the meta key
// Common.Web.RuntimeContext.{runtime context}.UseLoadBalancerHeaders is true for this host's context.
app.UseLoadBalancerHeaders();
// Operational: a 302 becomes 360 for "ajax-no-cross-domain-redirect: true"; compression; security headers;
// the maintenance / relocation announcement (meta Common.Features.[System_]ServiceAnnouncement_*; api/v1/operational
// passes); *.map refused unless the domain's Common.Features.Flow_SourceMaps is on; ./dist served at /dist; POSTs under
// /flow need the LEGACY-TOKEN cookie and a matching X-LEGACY-TOKEN header.
app.UseAjaxNoCrossDomainRedirect();
app.UseStaticCompression();
app.UseSecurityHeaders();
app.UseServiceAnnouncement();
app.UseSourceMapProtection();
app.UseDistFolder();
app.UseWhen(context => context.Request.Path.StartsWithSegments("/flow"), flow => flow.UseValidateAntiforgery());
app.UseAuthentication();
// Each request's configuration domain: the user's domainid claim, a bearer JWT, ?domain=, X-API-Domain, the metadomain
// cookie or the host name under Common.Environment.DomainHostName; checked with the meta service and kept for the
// request (and in the cookie). A request without one goes on without a domain; an unknown one is refused.
// The operational API reads ?domain= itself (AllDomains included), so it is left out here.
app.UseWhen(c => !c.Request.Path.StartsWithSegments("/api/v1/operational"), domains => domains.UseConfigurationDomain(o =>
{
    o.RequiresDomain = false;
    o.Events.OnInvalidConfigurationDomain = async context =>
    {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        await context.Response.WriteAsync($"Unknown configuration domain '{context.DomainId}'.");
        context.HandleResponse();
    };
}));
app.UseAuthorization();
// A page that needs a signed-in user: the claims of the current user (IPrincipalProvider gives the request's user).
app.MapGet("/me", (Velletec.Security.Principal.Abstractions.IPrincipalProvider principals) =>
    principals.TryGet(out var user) ? Results.Json(user.Claims.Select(c => new { c.Type, c.Value })) : Results.Unauthorized())
    .RequireAuthorization();
// Signs out here and at the identity provider, then comes back to the start page.
app.MapGet("/signout", async (HttpContext context) =>
{
    await context.SignOutAsync(Microsoft.AspNetCore.Authentication.Cookies.CookieAuthenticationDefaults.AuthenticationScheme);
    await context.SignOutAsync(Velletec.Security.Authentication.IdpWeb.IdpWebDefaults.AuthenticationScheme,
        new Microsoft.AspNetCore.Authentication.AuthenticationProperties { RedirectUri = "/" });
});

// Meta service: domains, values (domain over "*"), writes, per-user settings and IConfiguration look-ups.
var meta = app.MapGroup("/meta");
meta.MapGet("domains", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m) =>
    (await m.ListDomainsAsync()).Select(d => new { d.DomainId, d.CloudDomainId, DefaultCulture = d.DefaultCulture.Name }));
meta.MapGet("values/{domainId}/{key}", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m, string domainId, string key, int? depth) =>
{
    var (found, items) = await (await m.GetReaderAsync(domainId)).TryGetItemsAsync(key, depth ?? 0, true);
    return found ? Results.Json(items!.Select(i => new { i.Key, i.Value, Type = i.Type.ToString() })) : Results.NotFound();
});
meta.MapPut("values/{domainId}/{key}", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m, string domainId, string key, HttpRequest request) =>
{
    await using var writer = await m.GetWriterAsync(domainId);
    writer.AddValue(key, await new StreamReader(request.Body).ReadToEndAsync());
    var (success, result) = await writer.TryFlushAsync();
    return success ? Results.NoContent() : Results.BadRequest(result.ModifiedItemResults.Select(r => r.Message));
});
meta.MapGet("users/{domainId}/{userId}/{key}", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m, string domainId, string userId, string key) =>
    await (await m.GetUserConfigurationAsync(domainId, userId)).GetAsync<string>(key) is { } value ? Results.Text(value) : Results.NotFound());
meta.MapPut("users/{domainId}/{userId}/{key}", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m, string domainId, string userId, string key, HttpRequest request) =>
{
    await (await m.GetUserConfigurationAsync(domainId, userId)).SetAsync(key, await new StreamReader(request.Body).ReadToEndAsync());
    return Results.NoContent();
});
meta.MapGet("config/{**path}", (IConfiguration configuration, string path) =>
    configuration[path.Replace('/', ':')] is { } value ? Results.Text(value) : Results.NotFound());

// Memory cache: PUT a text value (?ttl= seconds, default 1 hour), GET it, list the host's collection, DELETE it.
var cache = app.MapGroup("/cache");
cache.MapPut("{key}", async (Velletec.MemoryCache.Client.IVelletecCache c, string key, int? ttl, HttpRequest request) =>
{
    await Velletec.MemoryCache.Client.VelletecCacheExtensions.SetStringAsync(c, key, await new StreamReader(request.Body).ReadToEndAsync(),
        new Microsoft.Extensions.Caching.Distributed.DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(ttl ?? 3600) });
    return Results.NoContent();
});
cache.MapGet("{key}", async (Velletec.MemoryCache.Client.IVelletecCache c, string key) =>
    await Velletec.MemoryCache.Client.VelletecCacheExtensions.GetStringAsync(c, key) is { } value ? Results.Text(value) : Results.NotFound());
cache.MapGet("", async (Velletec.MemoryCache.Client.IVelletecCache c, Microsoft.Extensions.Options.IOptions<Velletec.MemoryCache.Client.VelletecCacheOptions> o) =>
    (await c.ListCollectionAsync(o.Value.KeyPrefix.Value)).Select(i => i.Key));
cache.MapDelete("{key}", async (Velletec.MemoryCache.Client.IVelletecCache c, string key) =>
{
    await c.RemoveAsync(key);
    return Results.NoContent();
});

app.MapGet("/", () => "BackEnd.Host");

// Cosmos. The UI culture of a request: ?uiculture=, X-API-UICulture, the UICulture cookie, the user's setting.
app.UseLocalization(Cosmos.AspNetCore.Localization.ApplicationType.Web);
app.MapGet("/culture", () => $"{System.Globalization.CultureInfo.CurrentCulture.Name}|{System.Globalization.CultureInfo.CurrentUICulture.Name}");
// The resource agent (realm HCWCommon) through IResourceAgentClient.
var agent = app.MapGroup("/agent");
agent.MapGet("/users/{id}", async (string id, Cosmos.Api.Client.ResourceAgent.IResourceAgentClient client) =>
    await client.GetUserByIdAsync(Cosmos.Api.Client.ResourceAgent.Realm.Common, id) is { } user ? Results.Json(user) : Results.NotFound());
agent.MapGet("/users/{id}/claims", async (string id, Cosmos.Api.Client.ResourceAgent.IResourceAgentClient client) =>
    Results.Json(await client.GetClaimsAsync(Cosmos.Api.Client.ResourceAgent.Realm.Common, id)));
agent.MapGet("/files", async (Cosmos.Api.Client.ResourceAgent.IResourceAgentClient client) =>
    Results.Json(await Cosmos.Api.Client.ResourceAgent.ResourceAgentClientExtensions.ListFilesAsync(client)));
agent.MapPut("/files/{**path}", async (string path, HttpRequest request, Cosmos.Api.Client.ResourceAgent.IResourceAgentClient client) =>
{
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    body.Position = 0;
    await client.CreateFileAsync(path, body);
    return Results.Ok();
});
agent.MapGet("/files/{**path}", async (string path, Cosmos.Api.Client.ResourceAgent.IResourceAgentClient client) =>
    Results.Stream(await client.ReadFileAsync(path), "application/octet-stream"));
agent.MapDelete("/files/{**path}", async (string path, Cosmos.Api.Client.ResourceAgent.IResourceAgentClient client) =>
{
    await client.DeleteFileAsync(path);
    return Results.Ok();
});
// TSS reader: whether the signed-in user has a URL matching ?filter= ('*' wildcard; 403 when not), and the
// roles that hold a URL, in the user's domain.
var tss = app.MapGroup("/tss").RequireAuthorization();
tss.MapGet("/access", async (string filter, System.Security.Claims.ClaimsPrincipal user, Cosmos.Authorization.TSS.Client.ITssAuthorizationReader reader) =>
    await reader.HasAccessToUrl(user.FindFirst("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid")?.Value ?? "", filter)
        ? Results.Text("allowed") : Results.StatusCode(StatusCodes.Status403Forbidden));
tss.MapGet("/roles", async (string url, Cosmos.Authorization.TSS.Client.ITssAuthorizationReader reader) =>
    Results.Json((await reader.GetRoleClaimsByUrlAsync(url)).Select(c => c.Value)));
// OpenID Connect sign-in: the claims of the user of the "WESECookie" cookie (each request may refresh its
// access token, or sign it out when the refresh is refused); without one, a challenge through the OpenID Connect stand-in.
app.MapGet("/oidc/me", async (HttpContext context) =>
{
    var result = await context.AuthenticateAsync(Cosmos.Authentication.OpenIdConnect.CosmosOpenIdConnectAuthenticationDefaults.CookieAuthenticationScheme);
    if (!result.Succeeded)
    {
        await context.ChallengeAsync(Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectDefaults.AuthenticationScheme,
            new AuthenticationProperties { RedirectUri = context.Request.Path + context.Request.QueryString });
        return;
    }
    await context.Response.WriteAsJsonAsync(result.Principal!.Claims.Select(c => new { c.Type, c.Value }));
});
// Access-token forwarding: /token/forward calls /token/echo through a client with AddAccessTokenHandler;
// the token is ?token= (set on IAccessTokenAccessor) or else the signed-in user's saved access_token.
app.MapGet("/token/echo", (HttpRequest request) => request.Headers.Authorization.ToString());
app.MapGet("/token/forward", async (string? token, HttpContext context, Cosmos.Authorization.IAccessTokenAccessor accessor, IHttpClientFactory clients) =>
{
    if (token != null) accessor.AccessToken = token;
    var echo = new Uri(new Uri($"{context.Request.Scheme}://{context.Request.Host}"), "/token/echo");
    return await clients.CreateClient("access-token").GetStringAsync(echo);
});

// Runtime: the request's domain and a value read in it through the scoped reader, this host's runtime
// contexts, and the scheme / client certificate as the load-balancer headers left them.
var runtime = app.MapGroup("/runtime");
runtime.MapGet("", async (HttpContext context, Velletec.Runtime.Abstractions.IRuntimeInformation info,
    IConfigurationDomainProvider domains, IConfigurationReader reader) => new
{
    Domain = domains.GetOrDefault()?.DomainId,
    Greeting = domains.GetOrDefault() is null ? null : await reader.GetStringAsync("Runtime.Test.Greeting"),
    RuntimeContexts = info.GetRuntimeContexts().Select(x => x.Name),
    context.Request.Scheme,
    ClientCertificate = context.Connection.ClientCertificate?.Subject,
});
// The items under a key as JSON, nested (default) or flat (?flat=true), through the 024 converters.
runtime.MapGet("json/{domainId}/{key}", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m, string domainId, string key, bool? flat) =>
{
    var (_, items) = await (await m.GetReaderAsync(domainId)).TryGetItemsAsync(key, 10, true);
    var options = new System.Text.Json.JsonSerializerOptions();
    options.Converters.Add(flat == true
        ? new Velletec.MetaService.Client.Json.ConfigurationItemsFlatConverter()
        : new Velletec.MetaService.Client.Json.ConfigurationItemsHierarchicalConverter());
    return Results.Text(System.Text.Json.JsonSerializer.Serialize(items ?? [], options), "application/json");
});
// A .meta script in the body is parsed and installed into the meta service; the answer is the installer's summary.
runtime.MapPost("scripts", async (Velletec.MetaService.Client.Abstractions.IConfigurationManager m, HttpRequest request) =>
{
    var script = await new StreamReader(request.Body).ReadToEndAsync();
    List<Velletec.MetaService.Client.Script.ScriptParseResult> parsed;
    try
    {
        parsed = await new Velletec.MetaService.Client.Script.MetaScriptParser()
            .ParseScriptsAsync(new Velletec.MetaService.Client.Script.Providers.StringScriptProvider(script, "request"));
    }
    catch (Velletec.MetaService.Client.Script.ParseException e)
    {
        return Results.Text(e.Message, statusCode: 400);
    }
    var summary = new StringWriter();
    var success = true;
    foreach (var result in parsed)
    {
        var installed = await new Velletec.MetaService.Client.Script.MetaScriptInstaller(result).WriteTo(m);
        installed.WriteTo(summary);
        success &= installed.Success;
    }
    return Results.Text(summary.ToString(), statusCode: success ? 200 : 400);
});

// Operational: the operational API, and a POST that the antiforgery check guards.
app.MapControllers();
app.MapPost("/flow/save", () => "saved");

app.Run();
