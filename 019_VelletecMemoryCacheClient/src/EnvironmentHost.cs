/*
 * One environment host: its name and the roles parsed from its comma-separated Role value.
 */
using System.Collections.Generic;
using Velletec.MetaService.Client.Abstractions;


namespace Velletec.MemoryCache.Client
{
  internal class EnvironmentHost
  {
    [ConfigurationKey("Name")]
    public string Name { get; set; } = default!;

    [ConfigurationKey("Role")]
    [ConfigurationConverter(typeof(EnvironmentHostRolesConverter))]
    public List<string> Roles { get; set; } = default!;
  }
}
