// Stands in for KydlCore's flight recorder: the latest describer per owner and key.
using System;
using System.Collections.Generic;

namespace KydlCore.Features.Diagnostics.Contracts
{
    public static class FlightRecorder
    {
        private static readonly Dictionary<(object, string), Func<string>> Tracked = new Dictionary<(object, string), Func<string>>();

        public static void Track(object owner, string key, Func<string> describe) { Tracked[(owner, key)] = describe; }

        public static string Describe(object owner, string key) { return Tracked.TryGetValue((owner, key), out Func<string> d) ? d() : null; }
    }
}
