/*
 * Copies one token property into a claim of a fixed type. Nothing is added when the property is
 * missing or empty, or when the identity already has that type and value.
 */
using System;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public class PropertyClaimAction : ClaimAction
    {
        /// <summary>
        /// String is the default value type. The three-argument constructor takes the value type
        /// before the property key.
        /// </summary>
        public PropertyClaimAction(string claimType, string propertyKey)
            : this(claimType, ClaimValueTypes.String, propertyKey)
        {
        }

        public PropertyClaimAction(string claimType, string valueType, string propertyKey)
            : base(claimType, valueType)
        {
            // An empty key is rejected at construction, so Run never looks up a blank key.
            if (string.IsNullOrEmpty(propertyKey))
            {
                throw new ArgumentException("The property key cannot be null or empty.", nameof(propertyKey));
            }

            PropertyKey = propertyKey;
        }

        private string PropertyKey { get; }

        public override void Run(ClaimsIdentity identity, IIdentityToken token, string issuer)
        {
            var value = token.GetPropertyValue(PropertyKey);

            if (string.IsNullOrEmpty(value) || HasClaim(identity, value))
            {
                return;
            }

            var claim = new Claim(ClaimType, value, ValueType, issuer);

            identity.AddClaim(claim);
        }
    }
}
