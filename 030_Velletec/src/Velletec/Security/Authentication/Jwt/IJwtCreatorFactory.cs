namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Facilitates the JWT creator pattern.
/// </summary>
public interface IJwtCreatorFactory
{
    /// <summary>
    /// Creates a JWT creator with the specified name.
    /// </summary>
    /// <param name="name">The configuration name of the JWT.</param>
    /// <returns>The JWT creator.</returns>
    IJwtCreator Create(string name);
}
