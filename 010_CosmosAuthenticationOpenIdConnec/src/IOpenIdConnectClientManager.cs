using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cosmos.Authentication.OpenIdConnect;

/// <summary>
/// Defines the <see cref="IOpenIdConnectClientManager" />
/// </summary>
internal interface IOpenIdConnectClientManager
{
    /// <summary>
    /// The GetOpenIdConnectClientDetailsAsync
    /// </summary>
    /// <param name="scopes">The scopes<see cref="IEnumerable{string}"/></param>
    /// <returns>The <see cref="Task{OpenIdConnectClientDetails}"/></returns>
    Task<OpenIdConnectClientDetails> GetOpenIdConnectClientDetailsAsync(IEnumerable<string> scopes);
}
