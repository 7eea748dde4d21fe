/*
 * Holds one entry of a package's activity log: when, what kind, and which user.
 */
using System;

namespace selbeVio.eSign
{
    public class PackageActivityLogModel
    {
        public DateTime activityDate { get; set; }
        public string activityType { get; set; }
        public string activityUser { get; set; }
    }
}
