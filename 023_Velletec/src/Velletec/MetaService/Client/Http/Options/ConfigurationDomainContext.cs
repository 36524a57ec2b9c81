using Microsoft.AspNetCore.Http;

namespace Velletec.MetaService.Client.Http.Options
{
    /// <summary>
    /// Provides context information for configuration domain events.
    /// </summary>
    public class ConfigurationDomainContext
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConfigurationDomainContext"/>.
        /// </summary>
        /// <param name="context">
        /// An instance of <see cref="HttpContext"/>.
        /// </param>
        /// <param name="domainId">
        /// The name of the domain the context belongs to.
        /// </param>
        public ConfigurationDomainContext(
            HttpContext context,
            string domainId = null)
        {
            HttpContext = context;
            // Handlers always see a non-null DomainId. The middleware passes no ID for either
            // event, so both events receive an empty string here.
            DomainId = domainId ?? string.Empty;
        }

        /// <summary>
        /// Gets an instance of <see cref="HttpContext"/> for the current request.
        /// </summary>
        public HttpContext HttpContext { get; }

        /// <summary>
        /// Gets an instance of <see cref="HttpRequest"/> for the current request.
        /// </summary>
        public HttpRequest Request => HttpContext.Request;

        /// <summary>
        /// Gets an instance of <see cref="HttpResponse"/> for the current request.
        /// </summary>
        public HttpResponse Response => HttpContext.Response;

        /// <summary>
        /// Gets the name of the domain the context belongs to.
        /// </summary>
        public string DomainId { get; }

        /// <summary>
        /// Gets the status of the response.
        /// </summary>
        public bool Handled { get; private set; }

        /// <summary>
        /// Marks the response as handled.
        /// </summary>
        public void HandleResponse()
        {
            // Handled can only be set, never cleared. Once any handler sets it, the middleware
            // ends the pipeline.
            Handled = true;
        }
    }
}
