/*
 * Loads the crop assets once from an asset bundle into static properties. OpenBundle tries the
 * DLL's embedded resources first and then a file named after the bundle next to the DLL. Load
 * sorts the assets by substrings in their names, unloads the bundle while keeping the loaded
 * objects, and checks every CropTable albedo name. The mesh and at least one albedo are required;
 * the sounds, normal map and metal/gloss map are optional.
 */
using KydlCore.Common;
using RidingCrop.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RidingCrop {
    // Contents of the crops' asset bundle: mesh, albedo textures, icons, normal and metal/gloss maps and the two sounds.
    internal static class CropAssets {
        internal const string BundleName = "ridingcrop";
        private const string WhooshClipKey = "whoosh";
        private const string SlapClipKey = "slap";

        internal static Mesh Mesh { get; private set; }
        internal static Texture2D Normal { get; private set; }
        internal static Texture2D MetalGloss { get; private set; }

        // Sounds: the swing (whoosh) and the hit (slap).
        internal static AudioClip WhooshClip { get; private set; }
        internal static AudioClip SlapClip { get; private set; }

        /// <summary>
        /// A single albedo is enough, even if some crops' textures are missing, and the sounds have
        /// no effect on the result.
        /// </summary>
        internal static bool Loaded { get { return Mesh != null && Albedos.Count > 0; } }

        // Albedo textures and icons by asset name (case-insensitive)
        internal static Dictionary<string, Texture2D> Albedos { get; } = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by sprite name. The dictionaries are never cleared, so a second Load adds to what
        /// the first one stored.
        /// </summary>
        internal static Dictionary<string, Sprite> Icons { get; } = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        internal static bool Load() {
            var bundle = OpenBundle();
            // Without a bundle nothing is assigned and no texture checks run.
            if (bundle == null) { if (RuleLog.IsOn()) ModLog.Verbose("CropAssets.Load: returns false because the asset bundle could not be opened (bundle=" + (bundle != null) + ") (line 45)"); return false; }
            try {
                // Only the first mesh in the bundle is used, and it is null if the bundle has
                // none.
                Mesh = bundle.LoadAllAssets<Mesh>().FirstOrDefault();
                var textures = bundle.LoadAllAssets<Texture2D>();
                foreach (var t in textures) {
                    // A texture counts if "Albedo" appears anywhere in its name. Two textures with
                    // the same name leave the last one in the dictionary.
                    if (t.name.IndexOf("Albedo", StringComparison.OrdinalIgnoreCase) >= 0) Albedos[t.name] = t;
                }
                foreach (var s in bundle.LoadAllAssets<Sprite>()) Icons[s.name] = s;
                // These checks are independent of the albedo check, so one texture can be stored
                // both as an albedo and as the normal map if its name contains both words.
                Normal = textures.FirstOrDefault(t => t.name.IndexOf("Normal", StringComparison.OrdinalIgnoreCase) >= 0);
                MetalGloss = textures.FirstOrDefault(t => t.name.IndexOf("MetalGloss", StringComparison.OrdinalIgnoreCase) >= 0);
                var clips = bundle.LoadAllAssets<AudioClip>();
                // Takes the first clip whose name contains "whoosh", or "slap" below, in any case.
                WhooshClip = clips.FirstOrDefault(c => c.name.IndexOf(WhooshClipKey, StringComparison.OrdinalIgnoreCase) >= 0);
                SlapClip = clips.FirstOrDefault(c => c.name.IndexOf(SlapClipKey, StringComparison.OrdinalIgnoreCase) >= 0);
            } catch (Exception e) {
                ModLog.Error("CropAssets: exception while reading the asset bundle: " + e);
            } finally {
                // Runs on success and on exception. Unload(false) frees the bundle but leaves the
                // loaded assets alive, so the stored references stay valid.
                bundle.Unload(false);
            }

            ModLog.Verbose("CropAssets: bundle contents -> mesh: " + (Mesh != null ? Mesh.name : "MISSING")
              + ", albedo textures: " + string.Join(", ", Albedos.Keys.OrderBy(k => k).ToArray())
              + ", icons: " + string.Join(", ", Icons.Keys.OrderBy(k => k).ToArray())
              + ", normal: " + (Normal != null ? Normal.name : "MISSING") + ", metal/gloss: " + (MetalGloss != null ? MetalGloss.name : "MISSING"));
            // Missing textures are reported per crop, and the ignore-case comparer means a
            // difference in case only does not count as missing.
            foreach (var def in CropTable.All)
                if (!Albedos.ContainsKey(def.AlbedoName))
                    ModLog.Error("CropAssets: texture '" + def.AlbedoName + "' for '" + def.PrefabName + "' is MISSING from the bundle (rebuild it in Unity: Valheim > Build Riding Crop Bundle). That crop will NOT be added.");
            ModLog.Verbose("CropAssets: bundle sounds -> whoosh: " + (WhooshClip != null ? WhooshClip.name : "MISSING") + ", slap: " + (SlapClip != null ? SlapClip.name : "MISSING"));
            // Only a warning, because Loaded does not depend on the sounds.
            if (WhooshClip == null || SlapClip == null)
                ModLog.Warn($"CropAssets: a sound clip is missing from the bundle (rebuild it in Unity: Valheim > Build Riding Crop Bundle). The crops will work, but without their own sound for the missing clip - whoosh={WhooshClip != null}, slap={SlapClip != null}");
            if (RuleLog.IsOn()) ModLog.Verbose($"CropAssets.Load: returns {Loaded} (line 94)");
            return Loaded;
        }

        private static AssetBundle OpenBundle() {
            var asm = Assembly.GetExecutingAssembly();
            foreach (var name in asm.GetManifestResourceNames()) {
                // Takes the resource named exactly "ridingcrop" or ending in ".ridingcrop"
                // (case-sensitive), so a namespaced name such as "RidingCrop.ridingcrop" matches.
                if (name != BundleName && !name.EndsWith("." + BundleName, StringComparison.Ordinal)) continue;
                using (var stream = asm.GetManifestResourceStream(name))
                using (var mem = new MemoryStream()) {
                    stream.CopyTo(mem);
                    // Buffered into memory because LoadFromMemory needs a byte array. If loading
                    // fails, the loop tries the remaining resources and then the file next to the
                    // DLL.
                    var bundle = AssetBundle.LoadFromMemory(mem.ToArray());
                    if (bundle != null) { ModLog.Verbose($"CropAssets: bundle '{BundleName}' loaded from the DLL ({bundle.GetAllAssetNames().Length} asset(s))"); return bundle; }
                    ModLog.Warn("CropAssets: the embedded bundle '" + name + "' could not be loaded");
                }
            }
            // If the DLL's directory is null, the path is just "ridingcrop", relative to the
            // current directory.
            var path = Path.Combine(Path.GetDirectoryName(asm.Location) ?? string.Empty, BundleName);
            if (!File.Exists(path)) {
                ModLog.Error("CropAssets: asset bundle not found (not embedded, not at " + path + "). The crops are NOT added.");
                return null;
            }
            // A null result is logged and returned, so Load then returns false.
            var loaded = AssetBundle.LoadFromFile(path);
            if (loaded == null)
                ModLog.Error("CropAssets: Unity could not load the asset bundle " + path + ". Most common cause: it was built with a different Unity version than Valheim uses.");
            else ModLog.Verbose("CropAssets: bundle loaded from " + path);
            if (RuleLog.IsOn()) ModLog.Verbose($"CropAssets.OpenBundle: returns {loaded} (line 140)");
            return loaded;
        }
    }
}
