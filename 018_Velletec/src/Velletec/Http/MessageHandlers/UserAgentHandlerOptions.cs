namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Options for the <see cref="UserAgentHandler"/> class.
/// </summary>
public class UserAgentHandlerOptions
{
    /// <summary>
    /// No default is set, so the retriever is null until configured or filled in by the
    /// registration extension.
    /// </summary>
    private Func<string>? _userAgentRetriever;

    /// <summary>
    /// Sets the <see cref="UserAgentRetriever"/> to a function that returns the user agent.
    /// </summary>
    public string UserAgent
    {
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The user agent cannot be null or empty.", nameof(UserAgent));
            }

            // Empty strings are rejected up front, as an empty product token would fail when the
            // header is built.
            UserAgentRetriever = () => value;
        }
    }

    /// <summary>
    /// Gets or sets a function that retrieves the user agent.
    /// </summary>
    public Func<string>? UserAgentRetriever
    {
        get => _userAgentRetriever;
        set => _userAgentRetriever = value ?? throw new ArgumentNullException(nameof(UserAgentRetriever));
    }

    /// <summary>
    /// Gets or sets a value indicating whether to override current values.
    /// </summary>
    public bool OverrideCurrent { get; set; } = true;
}
