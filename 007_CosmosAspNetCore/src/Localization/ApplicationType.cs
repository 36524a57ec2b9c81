/*
 * Chooses which culture sources and writes the localization options turn on.
 */
namespace Cosmos.AspNetCore.Localization;

public enum ApplicationType
{
    Api,
    Web
}
