/*
 * Appends query parameters to a URI string, placing them before any fragment so the "#" part stays
 * last, and URL-encodes each key and value.
 */
namespace Velletec.MetaService.Client.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.Encodings.Web;

    /// <summary>
    /// The <see cref="Uri"/> extensions.
    /// </summary>
    internal static class UriExtensions
    {
        /// <summary>
        /// Appends the query string.
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <param name="queryString">The query string.</param>
        /// <returns>
        /// The appended url.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="uri"/> is <c>null</c>.</para>
        /// <para>or</para>
        /// <para><paramref name="queryString"/> is <c>null</c>.</para>
        /// </exception>
        public static string AddQueryString(this string uri, IEnumerable<KeyValuePair<string, string>> queryString)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (queryString == null)
            {
                throw new ArgumentNullException(nameof(queryString));
            }

            // The fragment starts at the first '#'. Everything from it on is held aside and
            // appended after the parameters, e.g. "a?x=1#top" plus (y,2) gives "a?x=1&y=2#top".
            var anchorIndex = uri.IndexOf('#');
            var uriToBeAppended = uri.AsSpan();
            var anchorText = ReadOnlySpan<char>.Empty;

            if (anchorIndex != -1)
            {
                anchorText = uriToBeAppended.Slice(anchorIndex, uriToBeAppended.Length - anchorIndex);
                uriToBeAppended = uriToBeAppended.Slice(0, anchorIndex);
            }

            // Only the part before the fragment is searched, so a '?' inside the fragment does not
            // make the first separator '&'.
            var hasQuery = uriToBeAppended.IndexOf('?') != -1;

            var sb = new StringBuilder();

            sb.Append(uriToBeAppended);
            
            foreach (var parameter in queryString)
            {
                // A parameter with a null value is dropped entirely rather than written as "key=",
                // and it does not change the separator.
                if (parameter.Value != null)
                {
                    sb.Append(hasQuery ? '&' : '?');
                    sb.Append(UrlEncoder.Default.Encode(parameter.Key));
                    sb.Append('=');
                    sb.Append(UrlEncoder.Default.Encode(parameter.Value));
                    // After the first parameter is written, every later one uses '&'.
                    hasQuery = true;
                }
            }

            sb.Append(anchorText);

            return sb.ToString();
        }
    }
}
