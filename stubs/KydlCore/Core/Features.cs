// Stands in for KydlCore's feature contract and its supervisor.
using System.Collections.Generic;
using System.Linq;

namespace KydlCore.Core
{
    public interface IFeature
    {
        string Id { get; }
        bool IsEnabled();
        bool Start();
        bool Stop();
    }

    // Starts each enabled feature that is not running, stops each running one that is disabled, and
    // keeps what Start and Stop returned.
    public sealed class FeatureSupervisor
    {
        private readonly List<IFeature> _features = new List<IFeature>();
        private readonly HashSet<string> _running = new HashSet<string>();

        public IEnumerable<IFeature> All { get { return _features; } }

        public void Add(IFeature feature) { _features.Add(feature); }

        public bool IsRunning(string id) { return _running.Contains(id); }

        public void Reconcile()
        {
            foreach (IFeature feature in _features)
            {
                bool running = IsRunning(feature.Id);
                if (feature.IsEnabled() && !running && feature.Start()) _running.Add(feature.Id);
                else if (!feature.IsEnabled() && running && feature.Stop()) _running.Remove(feature.Id);
            }
        }

        public void StopAll()
        {
            foreach (IFeature feature in _features.Where(f => IsRunning(f.Id)))
                if (feature.Stop()) _running.Remove(feature.Id);
        }
    }
}
