/*
 * Describes a configured host with its name and role list. The roles are read from a single
 * comma-separated configuration value by a custom converter and written back the same way.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Velletec.MemoryCache.Shared.Configuration
{
    public class EnvironmentHost
    {
        [ConfigurationKey("Name")]
        public string Name { get; set; } = string.Empty;

        [ConfigurationKey("Role")]
        [ConfigurationConverter(typeof(EnvironmentHostRolesConverter))]
        public List<string> Roles { get; set; } = new List<string>();
    }

    internal class EnvironmentHostRolesConverter : ConfigurationConverter<List<string>>
    {
        private const char RoleSeparator = ',';

        protected override Task<List<string>> ReadAsync(IConfigurationItem item)
        {
            // A null value becomes an empty list, and blank entries are dropped but kept entries
            // are not trimmed: "a, ,b" gives ["a","b"], while "a, b" gives ["a"," b"].
            return Task.FromResult((item.Value ?? string.Empty).Split(RoleSeparator).Where(IsValidRole).ToList());
        }

        protected override string Write(List<string> roles)
        {
            // Joins with the same separator ReadAsync splits on, so a list with no blank entries
            // round-trips unchanged.
            return string.Join(RoleSeparator, roles);
        }

        private static bool IsValidRole(string role)
        {
            return !string.IsNullOrWhiteSpace(role);
        }
    }
}
