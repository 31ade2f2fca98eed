/*
 * Puts the mod's two features, the crops and the sounds, under KydlCore's feature supervisor and
 * keeps them in line with the settings. Install registers a hub tab for each and starts those that
 * are switched on; Refresh runs after every setting change and starts or stops what the switches
 * now say; Uninstall stops them all. Current is the installed instance, for the Lab hooks.
 */
using BepInEx.Configuration;
using KydlCore.Common;
using KydlCore.Core;
using KydlCore.Features.Hub.Contracts;
using RidingCrop.Core;
using System.Linq;

namespace RidingCrop.Bootstrap {
    // Installs the features and follows the switches.
    internal sealed class ModInstaller {
        private readonly ConfigFile _config;

        internal ModInstaller(ConfigFile config) {
            _config = config;
        }

        internal static ModInstaller Current { get; private set; }

        internal FeatureSupervisor Features { get; } = new FeatureSupervisor();

        // False when a feature that is switched on did not start.
        internal bool Install() {
            foreach (IFeature feature in new IFeature[] { new CropsFeature(), new SoundsFeature() }) {
                Features.Add(feature);
                KyHub.RegisterTab(Plugin.ModGuid, feature.Id);
            }
            Features.Reconcile();
            Current = this;
            bool installed = Features.All.All(f => !f.IsEnabled() || Features.IsRunning(f.Id));
            ModLog.Verbose("ModInstaller: installed - crops=" + Features.IsRunning(CropsFeature.FeatureId) + ", sounds=" + Features.IsRunning(SoundsFeature.FeatureId) + ", config=" + _config.ConfigFilePath);
            if (RuleLog.IsOn()) ModLog.Verbose($"ModInstaller.Install: returns {installed}");
            return installed;
        }

        internal void Refresh() {
            Features.Reconcile();
            if (RuleLog.IsOn()) ModLog.Verbose("ModInstaller.Refresh: crops=" + Features.IsRunning(CropsFeature.FeatureId) + ", sounds=" + Features.IsRunning(SoundsFeature.FeatureId));
        }

        internal void Uninstall() {
            Features.StopAll();
            Current = null;
            ModLog.Verbose("ModInstaller: uninstalled, every feature stopped");
        }
    }
}
