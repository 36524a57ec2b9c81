/*
 * Holds the memory cache service's settings with defaults filled in by the constructor, and gives
 * kilobyte views over byte sizes, a lazily built retry TimeSpan, and value equality over part of
 * the settings. The nested RolePrioritization helper picks one role name from a list by a fixed
 * priority order.
 */
namespace Velletec.MemoryCache.Shared.Configuration
{
    public class CacheConfiguration
    {
        // Default size for a single line in protocol, used to allocate byte array for processing incoming requests
        public const int DefaultMaxLineLength = 32768;
        // Default max cache time span any client can use to store items in cache (regardless of item expire time).
        public const int DefaultMaxCacheTimeSpan = 3 * 3600;

        /// <summary>
        /// TimeSpan.MinValue marks "not built yet"; ClientRetryInterval replaces it on first read.
        /// </summary>
        private TimeSpan _clientRetryInterval = TimeSpan.MinValue;
        public CacheConfiguration()
        {
            ClientRetryIntervalS = 5;
            MaxCacheTimeSpan = DefaultMaxCacheTimeSpan;
            ItemMaxSizeKb = 1024 * 2; // 2 megabytes
            MaxSizeKb = 1024 * 512; // 512 megabytes
            MaxLineLength = DefaultMaxLineLength;
            ExpireIntervalS = 300;
            Listen = "::";
            Port = 11211;
            StatisticsLevel = StatisticsLevelEnum.Normal;
            SyncListen = "::";
            SyncPort = 11212;
            Networks = new List<NetworkSegment>();

            OperationalVirtualDirectory = "/Velletec.MemoryCache";
            OperationalPort = 9092;
            ConcurrentCache = false;
        }

        public int ClientRetryIntervalS { get; set; }
        public int MaxCacheTimeSpan { get; set; }

        public int ItemMaxSizeBytes { get; private set; }
        /// <summary>
        /// The setter stores bytes, and the getter divides back and floors at 1. For example,
        /// setting 2048 stores 2097152 bytes and reads back 2048, while setting 0 stores 0 bytes
        /// but reads back 1.
        /// </summary>
        public int ItemMaxSizeKb { get => Math.Max(1, ItemMaxSizeBytes / 1024); set => ItemMaxSizeBytes = value * 1024; }

        public int MaxSizeBytes { get; private set; }
        /// <summary>
        /// Same scheme as ItemMaxSizeKb: the default of 524288 KB is kept as 536870912 bytes, and
        /// any stored value under 1024 bytes reads back as 1.
        /// </summary>
        public int MaxSizeKb { get => Math.Max(1, MaxSizeBytes / 1024); set => MaxSizeBytes = value * 1024; }

         public int MaxLineLength { get; set; }
        public int ExpireIntervalS { get; set; }

        public string OperationalVirtualDirectory { get; set; }
        public string Listen { get; set; }
        public int Port { get; set; }
        public int OperationalPort { get; set; }
        public StatisticsLevelEnum StatisticsLevel { get; set; }

        public string SyncListen { get; set; }
        public int SyncPort { get; set; }

        public List<NetworkSegment> Networks { get; set; }

        public TimeSpan ClientRetryInterval
        {
            get
            {
                // The value is cached on the first read, so a later change to ClientRetryIntervalS
                // is not reflected in this property.
                if (_clientRetryInterval == TimeSpan.MinValue)
                {
                    _clientRetryInterval = new TimeSpan(0, 0, this.ClientRetryIntervalS);
                }
                return _clientRetryInterval;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as CacheConfiguration;
            if (other == null)
                return false;

            // Only these settings take part in equality; MaxCacheTimeSpan, MaxLineLength,
            // StatisticsLevel, the operational settings and ConcurrentCache are not compared.
            var eq = ClientRetryIntervalS == other.ClientRetryIntervalS
                && ItemMaxSizeKb == other.ItemMaxSizeKb
                && MaxSizeKb == other.MaxSizeKb
                && ExpireIntervalS == other.ExpireIntervalS
                && Listen == other.Listen
                && Port == other.Port
                && SyncListen == other.SyncListen
                && SyncPort == other.SyncPort
                && Networks.Count == other.Networks.Count;
            // Networks are compared position by position, so the same segments listed in a
            // different order make the configurations unequal.
            for (int i = 0; eq && i < Networks.Count; i++)
            {
                eq = Networks[i].Equals(other.Networks[i]);
            }

            return eq;
        }
        public bool ConcurrentCache { get; set; }

        public override int GetHashCode()
        {
            // Built by summing member hashes, so two configurations with equal compared settings
            // give the same sum.
            return ClientRetryIntervalS.GetHashCode()
                + ItemMaxSizeKb.GetHashCode()
                + MaxSizeKb
                + ExpireIntervalS
                + Listen.GetHashCode()
                + Port.GetHashCode()
                + SyncListen.GetHashCode()
                + SyncPort.GetHashCode()
                + Networks.Aggregate(0, (sum, network) => unchecked(sum + network.GetHashCode()))
                + ConcurrentCache.GetHashCode();
        }

        public enum StatisticsLevelEnum
        {
            Normal,
            Verbose
        }

        public class RolePrioritization
        {
            private static readonly string[] RolePriority = new[]
            {
                "PaaS",
                "Private",
                "Public",
                "Intranet",
                "Compute"
            };

            public static string GetPrioritizedRole(IEnumerable<string> roles)
            {
                // Returns the first entry of RolePriority that appears in roles, using
                // case-sensitive matching. If none appears, it returns the first given role, which
                // is null for an empty list. For example, ["Compute","Private"] gives "Private"
                // and ["Edge"] gives "Edge"; null input gives null.
                return roles == null ? null : RolePriority.Where(role => roles.Contains(role)).DefaultIfEmpty(roles.FirstOrDefault()).First();
            }
        }
    }
}
