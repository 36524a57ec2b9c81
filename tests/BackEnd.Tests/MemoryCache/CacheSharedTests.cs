/*
 * Reads cache settings and a service certificate thumbprint through configuration extension
 * methods that query the meta service. The tests check the port and the hosts per network. They
 * check that default settings are used only when the caller passes requireMetaService false. They
 * also check that a thumbprint stored under a key built from this machine's fully qualified name
 * is read back.
 */
using System.Net.NetworkInformation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MemoryCache.Shared;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Options;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace BackEnd.Tests.MemoryCache;

[Collection("stubs")]
public class CacheSharedTests(StubsFixture f)
{
    [Fact]
    public void Cache_configuration_is_read_from_the_meta_service()
    {
        var configuration = f.Configuration().GetCacheConfiguration();

        Assert.Equal(f.CachePort, configuration.Port);
        Assert.Equal(["127.0.0.1"], configuration.Networks.Single(n => n.Name == "Unknown").Hosts);
    }

    [Fact]
    public void Without_a_meta_service_the_defaults_are_taken_only_when_allowed()
    {
        var settings = f.Settings();
        // This path is not served by the meta service, so no cache configuration can be read from
        // it.
        settings["MetaServiceUri"] = f.BaseAddress + "/no-meta-here/";
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();

        Assert.Equal(11211, configuration.GetCacheConfiguration(requireMetaService: false).Port);
        Assert.Throws<InvalidOperationException>(() => configuration.GetCacheConfiguration());
    }

    [Fact]
    public async Task Certificate_thumbprint_is_read_for_this_host()
    {
        // The host's name as the library builds it: the machine's domain, else the meta service's.
        var ip = IPGlobalProperties.GetIPGlobalProperties();
        var fqdn = $"{ip.HostName}.{(string.IsNullOrEmpty(ip.DomainName) ? "test.local" : ip.DomainName)}".ToLower();
        // The lower-cased host name passes through MetaKey.ToSafeKeyPart before it is placed
        // between the dotted key parts.
        var key = $"ZalveraInstaller.Configuration.Hosts.{MetaKey.ToSafeKeyPart(fqdn)}.CertificateThumbprintForServices";
        // The writer is flushed and the provider disposed before the read, so the value is stored
        // when GetCertificateThumbprint asks for it.
        using (var provider = new ServiceCollection()
                   .AddMetaService(o => o.ApplicationKey("BackEnd.Tests").MetaServiceUri(f.MetaServiceUri))
                   .BuildServiceProvider())
        {
            await using var writer = await provider.GetRequiredService<IConfigurationManager>().GetSystemWriterAsync();
            writer.AddValue(key, "AB12CD");
            await writer.FlushAsync();
        }

        Assert.Equal("AB12CD", f.Configuration().GetCertificateThumbprint());
    }
}
