using System.Diagnostics;
using Velletec.MetaService.Client.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Velletec.MemoryCache.Client
{
  /// <summary>
  /// Fills KeyPrefix and EndPoints from central configuration when the caller left them unset. Does
  /// nothing when no configuration manager is registered.
  /// </summary>
  internal class CacheClientMetaConfigureOptions : IPostConfigureOptions<VelletecCacheOptions>
  {
    private readonly IConfigurationManager _configurationManager;
    private readonly IEnvironmentInfo _environmentInfo;
    private readonly ILogger<CacheClientMetaConfigureOptions> _logger;

    public CacheClientMetaConfigureOptions(IEnvironmentInfo environmentInfo, ILogger<CacheClientMetaConfigureOptions>? logger = null, IConfigurationManager? configurationManager = null)
    {
      ArgumentNullException.ThrowIfNull(environmentInfo, nameof(environmentInfo));
      _environmentInfo = environmentInfo;
      _logger = logger ?? NullLogger<CacheClientMetaConfigureOptions>.Instance;
      _configurationManager = configurationManager!;
    }

    public void PostConfigure(string name, VelletecCacheOptions options)
    {
      // No configuration manager? Maybe we are not running in a network context.
      if (_configurationManager == null)
      {
        return;
      }

      // If the option KeyPrefix was not set during configuration read it from the Configuration Manager.
      if (!options.KeyPrefix.HasBeenSet)
      {
        // Use the application key.
        if (string.IsNullOrWhiteSpace(options.KeyPrefix.Value))
        {
          options.KeyPrefix = _configurationManager.ApplicationKey;
        }
        // If it's not available, use the process name and process id.
        if (string.IsNullOrWhiteSpace(options.KeyPrefix.Value))
        {
          // Example: process "worker" with id 4120 gets the prefix "worker_4120".
          options.KeyPrefix = $"{Process.GetCurrentProcess().ProcessName}_{Process.GetCurrentProcess().Id}";
        }
      }

      // If no endpoints are configured, use the meta extended configuration for this.network if available
      if (!options.EndPoints.Any())
      {
        // PostConfigure is synchronous, so the read blocks here. It runs only when no endpoints
        // were configured.
        var config = _configurationManager.GetSystemReader().GetAsync<CacheMetaConfiguration>("Common.Services.MemoryCache").GetAwaiter().GetResult();
        ReadEndpoints(options, config);
      }
    }

    private void ReadEndpoints(VelletecCacheOptions options, CacheMetaConfiguration? configuration)
    {
      var hosts = new List<string>();
      List<string> networks = new();

      if (configuration?.Networks == null)
      {
        return;
      }

      // If the network is explicitly set, use hosts from this network
      if (!string.IsNullOrEmpty(options.Network))
      {
        networks.Add(options.Network);
        // An explicit network that is missing or has no hosts leaves the host list empty; host
        // roles are not consulted.
        var network = configuration.Networks.FirstOrDefault(n => n.Name == options.Network);
        if (network != null && network.Hosts.Count > 0)
        {
          hosts = network.Hosts;
        }
      }
      else
      {
        networks.Add("Unknown");
        var host = _environmentInfo.GetHost();
        if (host != null)
        {
          _logger.LogInformation("This host is (hostname/roles): {HostName}/{Roles}", host.Name, string.Join(",", host.Roles));
          networks.AddRange(host.Roles);
          // Roles come after "Unknown", and the whole list is then reversed. So the last role is
          // tried first and "Unknown" last. Example: roles web,api give api, web, Unknown.
          networks.Reverse();
        }

        // Lookup the network hosts for this hosts role(s).
        foreach (var role in networks)
        {
          var network = configuration.Networks.FirstOrDefault(n => n.Name == role);
          if (network != null && network.Hosts.Count > 0)
          {
            // The first network in that order with at least one host wins. Every host shares the
            // single configured port.
            hosts = network.Hosts;
            break;
          }
        }
      }

      // Add the hosts to the endpoints configuration.
      hosts.ForEach(h => options.EndPoints.Add(h, configuration.Port));
      _logger.LogInformation("Added hosts: {Hosts}", string.Join(", ", options.EndPoints.Select(ep => $"{ep.Host}:{ep.Port}")));
    }
  }
}
