namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Provides typed access to the value of an <see cref="IConfigurationItem"/>.
    /// Numbers and dates are read in the invariant culture; a value that does not parse throws <see cref="FormatException"/>.
    /// </summary>
    public static class ConfigurationItemExtensions
    {
        /// <summary>
        /// Gets the value as a string.
        /// </summary>
        public static string GetString(this IConfigurationItem item) => NotNull(item).Value;

        /// <summary>
        /// Gets the value as a <see cref="bool"/> ("true"/"false", any case; also "1"/"0").
        /// </summary>
        public static bool GetBool(this IConfigurationItem item)
        {
            var value = NotNull(item).Value?.Trim();
            if (value == "1")
            {
                return true;
            }

            if (value == "0")
            {
                return false;
            }

            return bool.Parse(value ?? string.Empty);
        }

        /// <summary>
        /// Gets the value as an <see cref="int"/>.
        /// </summary>
        public static int GetInt(this IConfigurationItem item) => int.Parse(NotNull(item).Value ?? string.Empty, NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the value as a <see cref="long"/>.
        /// </summary>
        public static long GetLong(this IConfigurationItem item) => long.Parse(NotNull(item).Value ?? string.Empty, NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the value as a <see cref="double"/>.
        /// </summary>
        public static double GetDouble(this IConfigurationItem item) => double.Parse(NotNull(item).Value ?? string.Empty, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the value as a <see cref="DateTime"/> (round-trip kind kept).
        /// </summary>
        public static DateTime GetDateTime(this IConfigurationItem item) => DateTime.Parse(NotNull(item).Value ?? string.Empty, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        /// <summary>
        /// Gets the value as HTML text.
        /// </summary>
        public static string GetHtml(this IConfigurationItem item) => NotNull(item).Value;

        /// <summary>
        /// Gets the value as a password (clear text as stored).
        /// </summary>
        public static string GetPassword(this IConfigurationItem item) => NotNull(item).Value;

        /// <summary>
        /// Determines whether the item's key equals <paramref name="key"/> or is a descendant of it.
        /// </summary>
        public static bool IsKeyEqualsOrDescendantOf(this IConfigurationItem item, string key) => NotNull(item).Key.AsMetaKey().IsEqualsOrDescendantOf(key);

        /// <summary>
        /// Starts a <see cref="ConfigurationItem.Builder"/> from the item.
        /// </summary>
        public static ConfigurationItem.Builder BuildUpon(this IConfigurationItem item) => new ConfigurationItem.Builder(item);

        private static IConfigurationItem NotNull(IConfigurationItem item) => item ?? throw new ArgumentNullException(nameof(item));
    }
}
