/*
 * Converts a host's Role configuration value between a comma-separated string and a list of role
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MemoryCache.Client
{
  internal class EnvironmentHostRolesConverter : ConfigurationConverter<List<string>>
  {
    private const char RoleSeparator = ',';

    /// <summary>
    /// A null item or value gives an empty list. Blank entries are dropped, so "a,,b" gives [a, b],
    /// but entries are not trimmed.
    /// </summary>
    protected override Task<List<string>> ReadAsync(IConfigurationItem item) => Task.FromResult((item?.Value ?? string.Empty).Split(RoleSeparator).Where(IsValidRole).ToList());
    protected override string? Write(List<string>? roles) => roles != null ? string.Join(RoleSeparator, roles) : string.Empty;

    private static bool IsValidRole(string role) => !string.IsNullOrWhiteSpace(role);
  }
}
