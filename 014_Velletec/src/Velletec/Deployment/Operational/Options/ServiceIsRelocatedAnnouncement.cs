/*
 * Adds the target URL, which the middleware builds from the current request using the configured
 * scheme, host and port.
 */
using JetBrains.Annotations;

namespace Velletec.Deployment.Operational.Options
{
    public class ServiceIsRelocatedAnnouncement : AbstractServiceAnnouncement
    {
        public ServiceIsRelocatedAnnouncement([NotNull] string title, [NotNull] string text, string relocatedUrl)
            : base(title, text)
        {
            RelocatedUrl = relocatedUrl;
        }

        public string RelocatedUrl { get; }
    }
}
