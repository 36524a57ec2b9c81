/*
 * Holds flags that choose where the middleware reads a UI culture from and where it writes one it
 * finds. The defaults follow the application type. Api reads only the header and query string and
 * writes nothing, while Web turns on every read and every write.
 */
namespace Cosmos.AspNetCore.Localization;

internal class LocalizationMiddlewareOptions
{
    /// <summary>
    /// An instance made without an explicit type starts with the Api profile.
    /// </summary>
    public LocalizationMiddlewareOptions()
    {
        SetDefaultsByApplicationType(ApplicationType.Api);
    }

    public bool SetUiCultureCookie { get; set; }

    public bool SetUiCultureToUserConfiguration { get; set; }

    public bool TryGetUiCultureFromCookie { get; set; }

    public bool TryGetUiCultureFromHeader { get; set; }

    public bool TryGetUiCultureFromQueryString { get; set; }

    public bool TryGetUiCultureFromUserConfiguration { get; set; }

    /// <summary>
    /// Any value other than Web takes the Api branch.
    /// </summary>
    public void SetDefaultsByApplicationType(ApplicationType applicationType)
    {
        if (applicationType == ApplicationType.Web)
        {
            SetUiCultureCookie = true;
            SetUiCultureToUserConfiguration = true;

            TryGetUiCultureFromCookie = true;
            TryGetUiCultureFromHeader = true;
            TryGetUiCultureFromQueryString = true;
            TryGetUiCultureFromUserConfiguration = true;
        }
        else
        {
            SetUiCultureCookie = false;
            SetUiCultureToUserConfiguration = false;

            TryGetUiCultureFromCookie = false;
            TryGetUiCultureFromHeader = true;
            TryGetUiCultureFromQueryString = true;
            TryGetUiCultureFromUserConfiguration = false;
        }
    }
}
