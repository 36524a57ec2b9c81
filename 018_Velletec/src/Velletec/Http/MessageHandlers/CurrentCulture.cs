using System.Globalization;

namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Provides the current culture information.
/// </summary>
/// <param name="culture">The culture.</param>
/// <param name="uiCulture">The UI culture.</param>
public class CurrentCulture(CultureInfo? culture, CultureInfo? uiCulture)
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public CurrentCulture() : this(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="culture">The culture.</param>
    public CurrentCulture(CultureInfo culture) : this(culture, culture)
    {
    }

    /// <summary>
    /// The culture.
    /// </summary>
    public CultureInfo Culture { get; } = culture ?? CultureInfo.CurrentCulture;

    /// <summary>
    /// The UI culture.
    /// </summary>
    public CultureInfo UiCulture { get; } = uiCulture ?? CultureInfo.CurrentUICulture;
}
