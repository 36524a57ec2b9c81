namespace Velletec.MetaService.Client.Abstractions
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides extension methods for the instances that are implemented <see cref="IEnumerable{T}"/>.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Gets the subset of the given <see cref="IModifiedConfigurationResult"/> instances, filtering those which are not a success.
        /// </summary>
        /// <typeparam name="T">The type arguement of <see cref="EnumerableExtensions"/></typeparam>
        /// <param name="results">Specifies the list of <see cref="IModifiedConfigurationResult"/> instance to filter.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance containing the failed <see cref="IModifiedConfigurationResult"/> instances.</returns>
        public static IEnumerable<T> GetFailed<T>(this IEnumerable<T> results)
            where T : IModifiedConfigurationResult =>
            (results ?? Enumerable.Empty<T>()).Where(x => x.Status != ModifiedConfigurationStatus.Succeeded);

        /// <summary>
        /// Gets the subset count of the given <see cref="IModifiedConfigurationResult"/> instances, filtering those which are not a success.
        /// </summary>
        /// <typeparam name="T">The type arguement of <see cref="EnumerableExtensions"/></typeparam>
        /// <param name="results">Specifies the list of <see cref="IModifiedConfigurationResult"/> instance to filter.</param>
        /// <returns>The <see cref="int"/> value that represents the number of failed <see cref="IModifiedConfigurationResult"/> instances.</returns>
        public static int GetFailedCount<T>(this IEnumerable<T> results)
            where T : IModifiedConfigurationResult => results.GetFailed().Count();

        /// <summary>
        /// Gets the subset of the given <see cref="IModifiedConfigurationResult"/> instances, filtering those which are a success.
        /// </summary>
        /// <typeparam name="T">The type arguement of <see cref="EnumerableExtensions"/></typeparam>
        /// <param name="results">Specifies the list of <see cref="IModifiedConfigurationResult"/> instance to filter.</param>
        /// <returns>The <see cref="IEnumerable{T}"/> instance containing the succeeded <see cref="IModifiedConfigurationResult"/> instances.</returns>
        public static IEnumerable<T> GetSucceeded<T>(this IEnumerable<T> results)
            where T : IModifiedConfigurationResult =>
            (results ?? Enumerable.Empty<T>()).Where(x => x.Status == ModifiedConfigurationStatus.Succeeded);

        /// <summary>
        /// Gets the subset count of the given <see cref="IModifiedConfigurationResult"/> instances, filtering those which are a success.
        /// </summary>
        /// <typeparam name="T">The type arguement of <see cref="EnumerableExtensions"/></typeparam>
        /// <param name="results">Specifies the list of <see cref="IModifiedConfigurationResult"/> instance to filter.</param>
        /// <returns>The <see cref="int"/> value that represents the number of succeeded <see cref="IModifiedConfigurationResult"/> instances.</returns>
        public static int GetSucceededCount<T>(this IEnumerable<T> results)
            where T : IModifiedConfigurationResult => results.GetSucceeded().Count();
    }
}
