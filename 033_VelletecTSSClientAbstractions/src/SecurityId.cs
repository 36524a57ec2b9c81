/*
 * Parses a security id string. It is a 36-character uuid followed by either an address, or a
 * domain, '@' and an address, where the address is host[:port]. ToString rebuilds the string from
 * the parts.
 */
using System;

namespace Velletec.TSS.Client.Abstractions
{
    public class SecurityId
    {
        const int UuidLength = 36;
        readonly string _uuid;

        public SecurityId(string securityId)
        {
            if (securityId == null)
            {
                throw new ArgumentNullException(nameof(securityId));
            }
            // Requires at least 39 characters: the uuid plus at least three more.
            if (securityId.Length < UuidLength + 3)
            {
                throw new ArgumentException("Invalid security ID format.", nameof(securityId));
            }

            _uuid = securityId.Substring(0, UuidLength);
            // With "<uuid>dom@host:2200", '@' sits at index 39, so TssDomain is "dom", Address is
            // "host:2200", HostName is "host" and Port is 2200. Without '@', "<uuid>host" gives an
            // empty TssDomain and Address "host".
            var idx = securityId.IndexOf('@');
            if (idx == -1)
            {
                TssDomain = string.Empty;
                Address = securityId.Substring(UuidLength);
            }
            else
            {
                TssDomain = securityId.Substring(UuidLength, idx - UuidLength);
                Address = securityId.Substring(idx + 1);
            }

            if (string.IsNullOrEmpty(Address))
            {
                throw new ArgumentException("Invalid security ID format. The address is missing.", nameof(securityId));
            }

            // Splits at the first colon only. A missing port falls back to TssOptions.DefaultPort
            // (2100); a non-numeric port makes int.Parse throw FormatException.
            var parts = Address.Split(new[] { ':' }, 2);
            HostName = parts[0];
            Port = parts.Length == 1 ? TssOptions.DefaultPort : int.Parse(parts[1]);
        }

        public string TssDomain { get; }
        public string Address { get; }
        public string HostName { get; }
        public int Port { get; }
        public bool IsEmpty => _uuid.Length != UuidLength;

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(TssDomain))
            {
                return _uuid + TssDomain + "@" + Address;
            }

            return _uuid + Address;
        }
    }
}
