namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Represents a value of a culture comprised of <see cref="Language"/> and <see cref="Country"/>.
    /// </summary>
    public sealed class Culture : IEquatable<Culture>
    {
        /// <summary>
        /// Represents the default culture value.
        /// </summary>
        public static readonly Culture Fallback = new Builder().Build();

        private Culture(string language, string country)
        {
            // Null or empty parts become "*", so Language and Country are never null or empty. For
            // example, the default builder yields Language "*" and Country "*", which prints as
            // "*-*".
            Language = string.IsNullOrEmpty(language) ? "*" : language;
            // Same wildcard rule for the country part.
            Country = string.IsNullOrEmpty(country) ? "*" : country;
        }

        /// <summary>
        /// Gets the country part specified in this value.
        /// </summary>
        /// <value>The string value that represents a country.</value>
        public string Country { get; }

        /// <summary>
        /// Gets the language part specified in this value.
        /// </summary>
        /// <value>The string value that represents a language.</value>
        public string Language { get; }

        /// <summary>
        /// Builds a new <see cref="Builder"/> instance from this value.
        /// </summary>
        /// <returns>The new instance of the <see cref="Builder"/> class.</returns>
        public Builder BuildUpon() => new Builder(this);

        /// <summary>
        /// Builds a new <see cref="Builder"/> instance from the given <see cref="CultureInfo"/> instance.
        /// </summary>
        /// <param name="cultureInfo">Specifies the <see cref="CultureInfo"/> instance.</param>
        /// <returns>The new instance of the <see cref="Builder"/> class.</returns>
        public static Builder BuildUpon(CultureInfo cultureInfo) => new Builder(cultureInfo);

        /// <summary>
        /// Creates a new <see cref="Culture"/> instance from the given <see cref="CultureInfo"/> instance.
        /// </summary>
        /// <param name="cultureInfo">Specifies the <see cref="CultureInfo"/> instance.</param>
        /// <returns>The new instance of the <see cref="Culture"/> class.</returns>
        public static Culture From(CultureInfo cultureInfo) => new Builder(cultureInfo).Build();

        /// <summary>
        /// Creates a new <see cref="Culture"/> instance from the given string in a specific format.
        /// </summary>
        /// <param name="cultureString">Specifies the culture string.</param>
        /// <returns>The new instance of the <see cref="Culture"/> class.</returns>
        /// <remarks>
        /// If the given string does not match any culture format, then returns the <see cref="Fallback"/> value.
        /// </remarks>
        public static Culture From(string cultureString) => new Builder(cultureString).Build();

        /// <summary>
        /// Returns the string representation of this culture.
        /// </summary>
        /// <returns>The string value of this culture.</returns>
        public override string ToString() => $"{Language}-{Country}";

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Specifies the object to compare with the current object.</param>
        /// <returns>The value indicating whether the specified object is equal to the current object.</returns>
        public override bool Equals(object obj) => ReferenceEquals(this, obj) || obj is Culture culture && Equals(culture);

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">Specifies the object to compare with this object.</param>
        /// <returns>The value that indicates whether the current object is equal to a specified object parameter value.</returns>
        public bool Equals(Culture other) => other != null && (ReferenceEquals(this, other) || string.Equals(ToString(), other.ToString()));

        /// <summary>
        /// Returns the hash code for this culture.
        /// </summary>
        /// <returns>The hash code of this culture.</returns>
        public override int GetHashCode() => ToString().GetHashCode();

        /// <summary>
        /// Represents a builder for <see cref="Culture"/>.
        /// </summary>
        public sealed class Builder
        {
            /// <summary>
            /// Greedy groups split at the last hyphen. "zh-hant-TW" gives language "zh-hant" and
            /// country "TW", and a string with no hyphen does not match.
            /// </summary>
            private static readonly Regex CultureRegex = new Regex(@"^(.*)-(.*)$");

            private string _country;
            private string _language;

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            public Builder()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            /// <param name="culture">Specifies the <see cref="Culture"/> instance.</param>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="culture"/> is <c>null</c>.
            /// </exception>
            public Builder(Culture culture)
            {
                if (culture == null)
                {
                    throw new ArgumentNullException(nameof(culture));
                }

                // Copies the values already normalized to "*", so a culture rebuilt from another
                // keeps the wildcard parts.
                _country = culture.Country;
                _language = culture.Language;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            /// <param name="cultureInfo">Specifies the <see cref="CultureInfo"/> instance.</param>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="cultureInfo"/> is <c>null</c>.
            /// </exception>
            public Builder(CultureInfo cultureInfo)
            {
                if (cultureInfo == null)
                {
                    throw new ArgumentNullException(nameof(cultureInfo));
                }

                // RegionInfo needs a culture name with a region. For example, a neutral culture
                // such as "en" does not yield a country here and can make RegionInfo throw.
                WithCountry(cultureInfo);
                WithLanguage(cultureInfo);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            /// <param name="cultureString">Specifies the culture string.</param>
            public Builder(string cultureString)
            {
                // A null string is matched as "", which fails the pattern and falls through to the
                // fallback branch.
                var m = CultureRegex.Match(cultureString ?? string.Empty);
                if (m.Success)
                {
                    // The language is lowered and the country is upper-cased, so "EN-us" builds
                    // the same Culture as "en-US". Both calls use the current culture's casing
                    // rules.
                    _language = m.Groups[1].Value.ToLower();
                    _country = m.Groups[2].Value.ToUpper();
                }
                else
                {
                    // When the pattern does not match, both parts become empty, and Build then
                    // turns them into "*". This is how From(string) returns a value equal to
                    // Fallback.
                    _language = string.Empty;
                    _country = string.Empty;
                }
            }

            /// <summary>
            /// Builds a new <see cref="Culture"/> instance from this value.
            /// </summary>
            /// <returns>The new <see cref="Culture"/> instance.</returns>
            public Culture Build() => new Culture(_language, _country);

            /// <summary>
            /// Clears the <see cref="Country"/> property.
            /// </summary>
            /// <returns>This instance.</returns>
            public Builder WithFallbackCountry()
            {
                // Null is turned into "*" by the Culture constructor, so the country is treated as
                // a wildcard.
                _country = null;
                return this;
            }

            /// <summary>
            /// Sets the conditional <see cref="Country"/>.
            /// </summary>
            /// <param name="twoLetterIsoCountryName">Specifies the country name in ISO 3166.</param>
            /// <returns>This instance.</returns>
            public Builder WithCountry(string twoLetterIsoCountryName) => WithCountry(new RegionInfo(twoLetterIsoCountryName));

            /// <summary>
            /// Sets the country specified in <see cref="CultureInfo"/>.
            /// </summary>
            /// <param name="cultureInfo">Specifies the <see cref="CultureInfo" /> instance.</param>
            /// <returns>This instance.</returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="cultureInfo"/> is <c>null</c>.
            /// </exception>
            public Builder WithCountry(CultureInfo cultureInfo)
            {
                if (cultureInfo == null)
                {
                    throw new ArgumentNullException(nameof(cultureInfo));
                }

                // A region is derived from the culture name, e.g. "en-US" gives "US". The
                // invariant culture's empty name fails here.
                return WithCountry(new RegionInfo(cultureInfo.Name));
            }


            /// <summary>
            /// Sets the country specified in <see cref="RegionInfo"/>.
            /// </summary>
            /// <param name="regionInfo">Specifies the <see cref="RegionInfo" /> instance.</param>
            /// <returns>This instance.</returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="regionInfo"/> is <c>null</c>.
            /// </exception>
            public Builder WithCountry(RegionInfo regionInfo)
            {
                if (regionInfo == null)
                {
                    throw new ArgumentNullException(nameof(regionInfo));
                }

                // Always two letters, e.g. "US", and upper-case as RegionInfo returns it.
                _country = regionInfo.TwoLetterISORegionName;
                return this;
            }

            /// <summary>
            /// Clears the <see cref="Language"/> property.
            /// </summary>
            /// <returns>This instance.</returns>
            public Builder WithFallbackLanguage()
            {
                // As with the country, null becomes the "*" wildcard on Build.
                _language = null;
                return this;
            }

            /// <summary>
            /// Sets the conditional <see cref="Language"/>.
            /// </summary>
            /// <param name="twoLetterIsoLanguageName">Specifies the language name in ISO 639-1.</param>
            /// <returns>This instance.</returns>
            public Builder WithLanguage(string twoLetterIsoLanguageName) => WithLanguage(new CultureInfo(twoLetterIsoLanguageName));

            /// <summary>
            /// Sets the conditional <see cref="Language"/>.
            /// </summary>
            /// <param name="cultureInfo">Specifies the <see cref="CultureInfo" /> instance.</param>
            /// <returns>This instance.</returns>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="cultureInfo"/> is <c>null</c>.
            /// </exception>
            public Builder WithLanguage(CultureInfo cultureInfo)
            {
                if (cultureInfo == null)
                {
                    throw new ArgumentNullException(nameof(cultureInfo));
                }

                // The two-letter ISO 639-1 code, e.g. "en" for "en-US". Some cultures report a
                // three-letter code here instead.
                _language = cultureInfo.TwoLetterISOLanguageName;
                return this;
            }
        }
    }
}
