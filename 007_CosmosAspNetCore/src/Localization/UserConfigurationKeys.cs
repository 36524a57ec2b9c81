/*
 * Names the user configuration entry where the UI culture is stored and read.
 */
namespace Cosmos.AspNetCore.Localization;

public static class UserConfigurationKeys
{
    public const string UiCulture = "UICulture";
}
