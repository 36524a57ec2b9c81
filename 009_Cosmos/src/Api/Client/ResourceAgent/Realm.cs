/*
 * Defines a fixed set of realm values as static instances, each wrapping a non-empty string.
 * Equality, hashing and text output all go by that string, so two instances with the same text
 * compare equal.
 */
using System;

namespace Cosmos.Api.Client.ResourceAgent
{
    public class Realm : IEquatable<Realm>
    {
        public static readonly Realm Common = new Realm("HCWCommon");
		
        public static readonly Realm Ec = new Realm("VoO");

        public static readonly Realm Fc = new Realm("IFO");
		
        public static readonly Realm Kir = new Realm("KIR");
		
        public static readonly Realm Ftb = new Realm("IoF");
		
        private readonly string _realm;

        /// <summary>
        /// Private, so the static fields are the only instances; rejecting null or empty keeps
        /// GetHashCode and string comparison from meeting a null.
        /// </summary>
        private Realm(string realm)
        {
            if (string.IsNullOrEmpty(realm)) throw new ArgumentException("The realm cannot be null or empty.");
            _realm = realm;
        }
    
        public bool Equals(Realm? other)
        {
            if (other is null) return false;
            return ReferenceEquals(this, other) || _realm == other._realm;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((Realm)obj);
        }

        public override int GetHashCode() => _realm.GetHashCode();

        public override string ToString() => _realm;

        /// <summary>
        /// object.Equals(left, right) returns true when both are null and false when only one is,
        /// then defers to the overridden Equals.
        /// </summary>
        public static bool operator ==(Realm left, Realm right) => Equals(left, right);

        public static bool operator !=(Realm left, Realm right) => !Equals(left, right);
    }
}
