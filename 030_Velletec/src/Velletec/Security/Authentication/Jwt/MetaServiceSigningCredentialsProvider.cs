using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Reads the signing key of backend tokens from the meta service (system domain): a base64 text of
/// at least 32 bytes, used for HMAC-SHA256. The key lives in configuration, never in code.
/// </summary>
public class MetaServiceSigningCredentialsProvider : ISigningCredentialsProvider
{
    /// <summary>
    /// The meta key that holds the backend token signing key.
    /// </summary>
    public const string BackendSigningKeyMetaKey = "Common.Security.BackendJwt.SigningKey";

    private readonly IConfigurationManager _configurationManager;

    /// <summary>
    /// Initializes a new instance of <see cref="MetaServiceSigningCredentialsProvider"/>.
    /// </summary>
    public MetaServiceSigningCredentialsProvider(IConfigurationManager configurationManager)
    {
        _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
    }

    /// <inheritdoc />
    public async Task<SigningCredentials> GetSigningCredentialsAsync()
    {
        var reader = await _configurationManager.GetSystemReaderAsync().ConfigureAwait(false);
        var (found, value) = await reader.TryGetStringAsync(BackendSigningKeyMetaKey).ConfigureAwait(false);

        if (!found || string.IsNullOrEmpty(value))
        {
            throw new InvalidOperationException($"The meta service has no value for '{BackendSigningKeyMetaKey}', the signing key of backend tokens.");
        }

        var key = new SymmetricSecurityKey(Convert.FromBase64String(value));

        return new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
    }
}
