namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides extensions for the <see cref="IConfigurationWriter"/> interface.
    /// </summary>
    public static class ConfigurationWriterExtensions
    {
        /// <summary>
        /// Flushes the changes.
        /// </summary>
        /// <param name="writer">Specifies the <see cref="IConfigurationWriter"/> instance.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="InvalidConfigurationDomainException">
        /// The configured domain is invalid or cannot be resolved.
        /// </exception>
        /// <exception cref="InvalidConfigurationWriteException">
        /// The configuration items containing invalid value types for the existing keys.
        /// </exception>
        /// <exception cref="ConfigurationWriterException">
        /// There is something that caused the failure of the writer.
        /// </exception>
        public static void Flush(this IConfigurationWriter writer)
        {
            // Checked up front so a null writer fails with ArgumentNullException naming the
            // parameter instead of a NullReferenceException.
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Blocks the calling thread until the flush completes; ConfigureAwait(false) keeps the
            // wait from needing the caller's synchronization context. GetResult rethrows the
            // task's own exception rather than wrapping it in AggregateException.
            writer.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Adds (or replaces) the visible, culture-neutral value of a key.
        /// </summary>
        /// <param name="writer">Specifies the <see cref="IBufferedSimpleConfigurationItems"/> instance.</param>
        /// <param name="key">Specifies the key.</param>
        /// <param name="value">Specifies the value.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/> is <c>null</c>.
        /// </exception>
        public static void AddValue(this IBufferedSimpleConfigurationItems writer, string key, string value)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.AddValue(Visibility.Visible, key, value, true);
        }

        /// <summary>
        /// Tries to flush the changes.
        /// </summary>
        /// <param name="writer">Specifies the <see cref="IConfigurationWriter"/> instance.</param>
        /// <param name="keyResults">
        /// When this method returns, contains the <see cref="IEnumerable{T}"/> of <see cref="IModifiedConfigurationKeyResult"/> instances
        /// that hold the information about the modified keys if the writer provides; otherwise empty.
        /// </param>
        /// <param name="itemResults">
        /// When this method returns, contains the <see cref="IEnumerable{T}"/> of <see cref="IModifiedConfigurationItemResult"/> instances
        /// that hold the information about the modified items if the writer provides; otherwise empty.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/> value indicating whether the changes were successfully made.
        /// If <c>false</c> and any item/key was exists, you can inspect causes from <paramref name="keyResults"/> or <paramref name="itemResults"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="InvalidConfigurationDomainException">
        /// The configured domain is invalid or cannot be resolved.
        /// </exception>
        /// <exception cref="InvalidConfigurationWriteException">
        /// The configuration items containing invalid value types for the existing keys.
        /// </exception>
        public static bool TryFlush(
            this IConfigurationWriter writer,
            out IEnumerable<IModifiedConfigurationKeyResult> keyResults,
            out IEnumerable<IModifiedConfigurationItemResult> itemResults)
        {
            // Same null guard as Flush.
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Blocks synchronously on the async try-flush and unpacks the returned tuple of
            // success flag and result.
            var (succeeded, result) = writer.TryFlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            // The result object is dereferenced here without a check, so TryFlushAsync must return
            // a non-null result even when the flush fails.
            keyResults = result.ModifiedKeyResults;
            itemResults = result.ModifiedItemResults;
            // The out collections are assigned whether or not the flush succeeded, so a caller can
            // inspect them after a false return.
            return succeeded;
        }
    }
}
