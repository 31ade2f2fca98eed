using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using KydlCore.Common;
using UnityEngine;

namespace RidingCrop
{
    /// <summary>
    /// Loads the crops' mesh, textures and sounds from the "ridingcrop" asset
    /// bundle: the copy embedded in the DLL first, then the bundle file next
    /// to the DLL.
    /// </summary>
    internal static class CropAssets
    {
        internal const string BundleName = "ridingcrop";

        // The swing and hit sounds; null when the bundle lacks them.
        internal static AudioClip WhooshClip { get; private set; }
        internal static AudioClip SlapClip { get; private set; }

        // The one mesh the whole set shares.
        internal static Mesh Mesh { get; private set; }

        /// <summary>
        /// Albedo textures keyed by their bundle asset name, e.g.
        /// "crop_Albedo", "crop_Albedo_V1" ... "crop_Albedo_V6". A crop's texture is
        /// found by its CropDef.AlbedoName rather than by array position.
        /// </summary>
        internal static Dictionary<string, Texture2D> Albedos { get; } =
            new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);

        // One Normal and one MetalGloss, shared by every crop.
        internal static Texture2D Normal { get; private set; }
        internal static Texture2D MetalGloss { get; private set; }

        internal static bool Loaded => Mesh != null && Albedos.Count > 0;

        /// <summary>
        /// Returns true when the mesh and at least one albedo texture are
        /// loaded. Missing textures and sounds are logged.
        /// </summary>
        internal static bool Load()
        {
            AssetBundle bundle = OpenBundle();
            if (bundle == null) return false;

            try
            {
                Mesh = bundle.LoadAllAssets<Mesh>().FirstOrDefault();

                Texture2D[] textures = bundle.LoadAllAssets<Texture2D>();
                foreach (var t in textures)
                {
                    if (t.name.IndexOf("Albedo", StringComparison.OrdinalIgnoreCase) >= 0)
                        Albedos[t.name] = t;
                }
                Normal = textures.FirstOrDefault(t => t.name.IndexOf("Normal", StringComparison.OrdinalIgnoreCase) >= 0);
                MetalGloss = textures.FirstOrDefault(t => t.name.IndexOf("MetalGloss", StringComparison.OrdinalIgnoreCase) >= 0);

                AudioClip[] clips = bundle.LoadAllAssets<AudioClip>();
                WhooshClip = clips.FirstOrDefault(c => c.name.IndexOf(WhooshClipKey, StringComparison.OrdinalIgnoreCase) >= 0);
                SlapClip = clips.FirstOrDefault(c => c.name.IndexOf(SlapClipKey, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            catch (Exception e)
            {
                ModLog.Error("CropAssets: exception while reading the asset bundle: " + e);
            }
            finally
            {
                bundle.Unload(false);
            }

            ModLog.Verbose("CropAssets: bundle contents -> mesh: " + (Mesh != null ? Mesh.name : "MISSING")
                + ", albedo textures: " + string.Join(", ", Albedos.Keys.OrderBy(k => k).ToArray())
                + ", normal: " + (Normal != null ? Normal.name : "MISSING")
                + ", metal/gloss: " + (MetalGloss != null ? MetalGloss.name : "MISSING"));
            foreach (CropDef d in CropTable.All)
                if (!Albedos.ContainsKey(d.AlbedoName))
                    ModLog.Error("CropAssets: texture '" + d.AlbedoName + "' for '" + d.PrefabName
                        + "' is MISSING from the bundle (rebuild it in Unity: Valheim > Build Riding Crop Bundle). That crop will NOT be added.");
            ModLog.Verbose("CropAssets: bundle sounds -> whoosh: " + (WhooshClip != null ? WhooshClip.name : "MISSING")
                + ", slap: " + (SlapClip != null ? SlapClip.name : "MISSING"));
            if (WhooshClip == null || SlapClip == null)
                ModLog.Warn("CropAssets: a sound clip is missing from the bundle (rebuild it in Unity: Valheim > Build Riding Crop Bundle). "
                    + "The crops will work, but without their own sound for the missing clip.");
            return Loaded;
        }

        private static AssetBundle OpenBundle()
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            foreach (string name in asm.GetManifestResourceNames())
            {
                if (name != BundleName
                 && !name.EndsWith(".ridingcrop", StringComparison.Ordinal)) continue;
                using (Stream stream = asm.GetManifestResourceStream(name))
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    AssetBundle bundle = AssetBundle.LoadFromMemory(buffer.ToArray());
                    if (bundle != null)
                    {
                        ModLog.Verbose("CropAssets: bundle 'ridingcrop' loaded from the DLL (" + bundle.GetAllAssetNames().Length + " asset(s))");
                        return bundle;
                    }
                    ModLog.Warn("CropAssets: the embedded bundle '" + name + "' could not be loaded");
                }
            }

            string dir = Path.GetDirectoryName(asm.Location) ?? string.Empty;
            string path = Path.Combine(dir, BundleName);
            if (!File.Exists(path))
            {
                ModLog.Error("CropAssets: asset bundle not found (not embedded, not at " + path + "). The crops are NOT added.");
                return null;
            }

            AssetBundle file = AssetBundle.LoadFromFile(path);
            if (file == null)
                ModLog.Error("CropAssets: Unity could not load the asset bundle " + path
                    + ". Most common cause: it was built with a different Unity version than Valheim uses.");
            else
                ModLog.Verbose("CropAssets: bundle loaded from " + path);
            return file;
        }

        private const string WhooshClipKey = "whoosh";
        private const string SlapClipKey = "slap";
    }
}
