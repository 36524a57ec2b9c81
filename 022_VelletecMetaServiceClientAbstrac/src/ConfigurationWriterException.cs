namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An exception thrown by the package of <see cref="IConfigurationWriter"/> for any errors.
    /// </summary>
    public class ConfigurationWriterException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationWriterException"/> class.
        /// </summary>
        /// <param name="message">Specifies the error message.</param>
        /// <param name="keyResults">Specifies the modified configuration key results.</param>
        /// <param name="itemResults">Specifies the modified configuration item results.</param>
        public ConfigurationWriterException(
            string message,
            IEnumerable<IModifiedConfigurationKeyResult> keyResults,
            IEnumerable<IModifiedConfigurationItemResult> itemResults)
            : base(message)
        {
            // A null sequence becomes empty, so callers can enumerate KeyResults without a null
            // check even when the writer gave no results.
            KeyResults = keyResults ?? Enumerable.Empty<IModifiedConfigurationKeyResult>();
            // Same rule as KeyResults: ItemResults is never null after construction.
            ItemResults = itemResults ?? Enumerable.Empty<IModifiedConfigurationItemResult>();
        }

        /// <summary>
        /// Gets the modified configuration key results.
        /// </summary>
        /// <value>The <see cref="IEnumerable{T}"/> of <see cref="IModifiedConfigurationKeyResult"/> instances.</value>
        public IEnumerable<IModifiedConfigurationKeyResult> KeyResults { get; }

        /// <summary>
        /// Gets the modified configuration item results.
        /// </summary>
        /// <value>The <see cref="IEnumerable{T}"/> of <see cref="IModifiedConfigurationItemResult"/> instances.</value>
        public IEnumerable<IModifiedConfigurationItemResult> ItemResults { get; }
    }
}
