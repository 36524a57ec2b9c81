using Velletec.Security.Authentication.Artifact.Client;

namespace Velletec.Security.Authentication.IdpWeb
{
    /// <summary>
    /// Parameters used to resolve the artifact to an identity token.
    /// </summary>
    public class ResolveArtifactParameters
    {
        /// <summary>
        /// A null resolver leaves ResolverFactory null, and post-configure then fills it in.
        /// </summary>
        public ResolveArtifactParameters(IArtifactResolver? resolver = default)
        {
            Resolver = resolver;
        }

        /// <summary>
        /// Sets the resolver used to resolve artifact to assertion.
        /// </summary>
        public IArtifactResolver? Resolver
        {
            set
            {
                if (value != null)
                {
                    // Wraps one fixed instance, which every request then shares.
                    ResolverFactory = (_) => value;
                }
                else
                {
                    ResolverFactory = null;
                }
            }
        }

        public Func<IServiceProvider, IArtifactResolver?>? ResolverFactory { get; set; }
    }
}
