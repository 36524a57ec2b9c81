/*
 * Names a network segment and its ordered host list, serializable to XML as a Hosts element with
 * Host children, with value equality over name and hosts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Velletec.MemoryCache.Shared.Configuration
{
    public class NetworkSegment
    {
        public NetworkSegment()
        {
            // Hosts starts non-null so Equals and GetHashCode can use Count and Aggregate without
            // checks.
            Hosts = new List<string>();
        }

        public string Name { get; set; }
        [XmlArray("Hosts")]
        [XmlArrayItem("Host", typeof(string))]
        public List<string> Hosts { get; set; }

        public override bool Equals(object obj)
        {
            NetworkSegment otherNetwork = obj as NetworkSegment;
            if (otherNetwork == null)
                return false;

            bool hostsMatch = this.Name == otherNetwork.Name && this.Hosts.Count == otherNetwork.Hosts.Count;
            // Hosts are compared in order and case-sensitively, so a reordered list is unequal.
            for (int i = 0; hostsMatch && i < this.Hosts.Count; i++)
            {
                hostsMatch = this.Hosts[i] == otherNetwork.Hosts[i];
            }
            return hostsMatch;
        }
        public override int GetHashCode()
        {
            // A null Name hashes as an empty string. Summing host hashes ignores order, so equal
            // segments always get equal hashes.
            return unchecked((Name ?? "").GetHashCode() + Hosts.Aggregate(0, (sum, host) => unchecked(sum + host.GetHashCode())));
        }
    }
}
