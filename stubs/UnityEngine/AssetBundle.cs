// Stands in for Unity's AssetBundle. The stand-in's bundle format: a zip archive whose top folders
// name the asset type (Mesh, Texture2D, Sprite, AudioClip) and whose file names, less the extension,
// are the asset names. An AudioClip is a PCM WAV file (16-bit, any rate, mono or stereo) read into its
// samples; the other types are not read beyond their names.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<Object> _assets = new List<Object>();
        private readonly List<string> _names = new List<string>();

        /// <summary>
        /// A missing file throws here, while Unity logs an error and returns null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) { return LoadFromMemory(File.ReadAllBytes(path)); }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            // Only InvalidDataException becomes null, so other errors, such as a truncated WAV,
            // escape as exceptions, whereas Unity returns null for any bundle it cannot read.
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0))
                    {
                        Object asset = Read(entry.FullName.Split('/')[0], entry);
                        if (asset == null) continue;
                        asset.name = Path.GetFileNameWithoutExtension(entry.Name);
                        bundle._assets.Add(asset);
                        bundle._names.Add(entry.FullName.ToLowerInvariant());
                    }
                return bundle;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        private static Object Read(string type, ZipArchiveEntry entry)
        {
            switch (type)
            {
                case "Mesh": return new Mesh();
                case "Texture2D": return new Texture2D();
                case "Sprite": return new Sprite();
                case "AudioClip":
                    using (var mem = new MemoryStream())
                    {
                        using (Stream s = entry.Open()) s.CopyTo(mem);
                        return ReadWav(mem.ToArray());
                    }
                default: return null;
            }
        }

        private static AudioClip ReadWav(byte[] wav)
        {
            int channels = 1, rate = 0;
            for (int at = 12; at + 8 <= wav.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, at, 4);
                int size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, at + 10);
                    rate = BitConverter.ToInt32(wav, at + 12);
                }
                else if (id == "data")
                {
                    var data = new float[size / 2];
                    for (int i = 0; i < data.Length; i++) data[i] = BitConverter.ToInt16(wav, at + 8 + 2 * i) / 32768f;
                    AudioClip clip = AudioClip.Create("", data.Length / channels, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                at += 8 + size + (size & 1);
            }
            throw new InvalidDataException("no data chunk in the WAV file");
        }

        public T[] LoadAllAssets<T>() where T : Object { return _assets.OfType<T>().ToArray(); }
        public string[] GetAllAssetNames() { return _names.ToArray(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object asset in _assets) DestroyImmediate(asset);
            _assets.Clear();
        }
    }
}
