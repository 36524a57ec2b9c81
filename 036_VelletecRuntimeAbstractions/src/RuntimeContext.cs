using System;

namespace Velletec.Runtime.Abstractions
{
    /// <summary>
    /// A named runtime context (deployment role), e.g. "prod". Its name is used in configuration
    /// keys such as <c>Common.Web.RuntimeContext.{name}.UseLoadBalancerHeaders</c>.
    /// </summary>
    public sealed class RuntimeContext
    {
        private RuntimeContext(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the context.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Creates a context with the given name; surrounding white space is removed.
        /// </summary>
        public static RuntimeContext Create(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A runtime context needs a name.", nameof(name));
            }

            return new RuntimeContext(name.Trim());
        }

        /// <summary>
        /// Returns the name, so the context can be put straight into configuration keys.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
