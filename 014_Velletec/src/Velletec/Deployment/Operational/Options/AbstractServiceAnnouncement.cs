/*
 * Base for announcement payloads: holds the title and text the middleware reads from configuration
 * and passes to a response writer.
 */
using JetBrains.Annotations;

namespace Velletec.Deployment.Operational.Options
{
    public abstract class AbstractServiceAnnouncement
    {
        protected AbstractServiceAnnouncement([NotNull] string title, [NotNull] string text)
        {
            Title = title;
            Text = text;
        }

        public string Title { get; }
        public string Text { get; }
    }
}
