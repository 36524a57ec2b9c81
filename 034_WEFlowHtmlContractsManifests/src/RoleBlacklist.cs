/*
 * Serializable list of blacklisted role strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace WE.Flow.Html.Contracts.Manifests
{
    [Serializable]
    [DataContract]
    public class RoleBlacklist
    {
        public RoleBlacklist()
        {
            Blacklist = new List<string>();
        }

        public RoleBlacklist(IEnumerable<string> blacklist)
        {
            // ToList copies the input, so later changes to the source do not reach this list; a
            // null argument throws.
            Blacklist = blacklist.ToList();
        }

        [DataMember]
        public List<string> Blacklist { get; set; }
    }
}
