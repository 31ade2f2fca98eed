// Stands in for KydlCore's hub: the tabs that mods register. The hub's UI is not rebuilt.
using System.Collections.Generic;

namespace KydlCore.Features.Hub.Contracts
{
    public static class KyHub
    {
        private static readonly HashSet<(string, string)> Tabs = new HashSet<(string, string)>();

        public static void RegisterTab(string modGuid, string id) { Tabs.Add((modGuid, id)); }

        public static bool HasTab(string modGuid, string id) { return Tabs.Contains((modGuid, id)); }
    }
}
