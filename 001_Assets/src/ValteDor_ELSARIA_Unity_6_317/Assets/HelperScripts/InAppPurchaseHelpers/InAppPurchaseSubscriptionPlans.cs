/*
 * Converts SubscriptionInterval values to and from the server's names: Monthly is "Month1",
 * PerQuartal is "Month3" and Annual is "Year1". Any other value or string throws.
 */
using System;
using static ObdaRo.Purchases;

namespace ObdaRo
{
    public static class SubscriptionIntervalExtensions
    {
        public static string ToApiServerName(this SubscriptionInterval i)
        {
            switch (i) {
                case SubscriptionInterval.Monthly: return "Month1";
                case SubscriptionInterval.PerQuartal: return "Month3";
                case SubscriptionInterval.Annual: return "Year1";
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Comparison is exact and case-sensitive, so "month1" throws.
        /// </summary>
        public static SubscriptionInterval FromApiServerName(string s)
        {
            if (s == "Month1") return SubscriptionInterval.Monthly;
            if (s == "Month3") return SubscriptionInterval.PerQuartal;
            if (s == "Year1") return SubscriptionInterval.Annual;
            throw new Exception();
        }
    }
}
