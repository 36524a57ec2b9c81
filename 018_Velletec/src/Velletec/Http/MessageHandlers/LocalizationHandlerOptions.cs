namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Options for the <see cref="LocalizationHandler"/> class.
/// </summary>
public class LocalizationHandlerOptions
{
    private string _cultureHeaderName;
    private string _uiCultureHeaderName;

    private Func<CurrentCulture>? _currentCultureRetriever;

    /// <summary>
    /// Gets or sets a value indicating whether to override current values.
    /// </summary>
    public bool OverrideCurrent { get; set; } = true;

    /// <summary>
    /// Constructor.
    /// </summary>
    public LocalizationHandlerOptions()
    {
        // Setup defaults

        _cultureHeaderName = "X-API-Culture";
        _uiCultureHeaderName = "X-API-UICulture";

        // The default builds a fresh CurrentCulture per call, reading the thread's current
        // cultures at that moment.
        _currentCultureRetriever = GetCurrentCulture;
    }

    /// <summary>
    /// The name of the header that will contain the culture.
    /// Default value is <c>X-API-Culture</c>.
    /// </summary>
    public string CultureHeaderName
    {
        get => _cultureHeaderName;
        set => _cultureHeaderName = string.IsNullOrEmpty(value) ?
            throw new ArgumentException("The culture header name cannot be null or empty.", nameof(CultureHeaderName)) :
            value;
    }

    /// <summary>
    /// The name of the header that will contain the UI culture.
    /// Default value is <c>X-API-UICulture</c>.
    /// </summary>
    public string UiCultureHeaderName
    {
        get => _uiCultureHeaderName;
        set => _uiCultureHeaderName = string.IsNullOrEmpty(value) ?
            throw new ArgumentException("The UI culture header name cannot be null or empty.", nameof(UiCultureHeaderName)) :
            value;
    }

    /// <summary>
    /// Sets the current culture information.
    /// </summary>
    public CurrentCulture? CurrentCulture
    {
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(CurrentCulture));
            }

            // The given instance is captured, so every request sends the same fixed cultures
            // instead of the caller's.
            CurrentCultureRetriever = () => value;
        }
    }

    /// <summary>
    /// Gets or sets a function that retrieves the current culture.
    /// </summary>
    public Func<CurrentCulture>? CurrentCultureRetriever
    {
        get => _currentCultureRetriever;
        // Null is refused so the handler's retriever check in its constructor only fails when
        // nothing was ever assigned.
        set => _currentCultureRetriever = value ?? throw new ArgumentNullException(nameof(CurrentCultureRetriever));
    }

    private static CurrentCulture GetCurrentCulture() => new();
}
