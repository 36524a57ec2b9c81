using System;
using Microsoft.Extensions.Options;
using Velletec.Security.Principal.Abstractions;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Creates <see cref="JwtCreator"/> instances from the named <see cref="JwtCreatorOptions"/>.
/// </summary>
public class JwtCreatorFactory : IJwtCreatorFactory
{
    private readonly IOptionsMonitor<JwtCreatorOptions> _optionsMonitor;
    private readonly IPrincipalProvider? _principalProvider;

    /// <summary>
    /// Initializes a new instance of <see cref="JwtCreatorFactory"/>.
    /// </summary>
    public JwtCreatorFactory(IOptionsMonitor<JwtCreatorOptions> optionsMonitor, IPrincipalProvider? principalProvider = null)
    {
        _optionsMonitor = optionsMonitor ?? throw new ArgumentNullException(nameof(optionsMonitor));
        _principalProvider = principalProvider;
    }

    /// <inheritdoc />
    public IJwtCreator Create(string name)
    {
        if (name is null) throw new ArgumentNullException(nameof(name));

        return new JwtCreator(_optionsMonitor.Get(name), _principalProvider);
    }
}
