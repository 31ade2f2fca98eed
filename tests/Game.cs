// The host's part for the tests: the loader starts KydlCore and the mod on a config file with old
// keys, then the game's world comes up. The mod's static state lives for the whole test process, so
// every test shares this one started game, and the tests run one after another.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BepInEx;
using KydlCore;
using RidingCrop;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RidingCrop.Tests
{
    internal static class Game
    {
        internal static readonly StringWriter Log = new StringWriter();
        internal static GameObject Loader;
        internal static Player Player;

        internal static string ConfigPath { get { return Path.Combine(Paths.ConfigPath, Plugin.ModGuid + ".cfg"); } }

        internal static void Start()
        {
            if (Loader != null) return;
            Console.SetOut(Log);
            Paths.GameRootPath = Directory.CreateTempSubdirectory("ridingcrop").FullName;
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(ConfigPath, "[General]\nEnabled = true\nDebugLogging = true\n");
            TestBundle.Write(Path.Combine(AppContext.BaseDirectory, "ridingcrop"), null);
            Loader = new GameObject("BepInEx_Manager");
            Loader.AddComponent<KydlCorePlugin>();
            Loader.AddComponent<Plugin>();
            new GameObject("_NetScene").AddComponent<ZNetScene>();
            new GameObject("_GameMain").AddComponent<ObjectDB>();
            Player = new GameObject("Player").AddComponent<Player>();
        }

        internal static void Frames(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / 0.05f); i++) MonoBehaviour.RunFrame(0.05f);
        }

        internal static ItemDrop.ItemData.SharedData Shared(string prefab)
        {
            return ZNetScene.instance.GetPrefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared;
        }

        // The game's hit: the weapon's status effect lands on the target, credited to the player.
        internal static StatusEffect Hit(Character target, string crop)
        {
            StatusEffect added = target.GetSEMan().AddStatusEffect(Shared(crop).m_attackStatusEffect, true);
            if (added != null) added.SetAttacker(Player);
            return added;
        }
    }

    // A bundle in the Unity stand-in's format, with a slap that is not silent: 50 ms of silence, then
    // 50 ms at 0.49. leaveOut names an albedo to leave out.
    internal static class TestBundle
    {
        internal static void Write(string path, string leaveOut)
        {
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                var names = new List<string> { "Mesh/crop.asset", "Texture2D/crop_Normal.png", "Texture2D/crop_MetalGloss.png" };
                foreach (string v in new[] { "", "_V1", "_V2", "_V3", "_V4", "_V5", "_V6" })
                {
                    if ("crop_Albedo" + v != leaveOut) names.Add("Texture2D/crop_Albedo" + v + ".png");
                    names.Add("Sprite/crop_Icon" + v + ".png");
                }
                foreach (string name in names) zip.CreateEntry(name);
                Wav(zip, "AudioClip/crop_whoosh.wav", Enumerable.Repeat(0.3f, 2205));
                Wav(zip, "AudioClip/crop_slap.wav", Enumerable.Repeat(0f, 2205).Concat(Enumerable.Repeat(0.49f, 2205)));
            }
        }

        private static void Wav(ZipArchive zip, string name, IEnumerable<float> samples)
        {
            short[] pcm = samples.Select(s => (short)(s * 32768)).ToArray();
            using (var w = new BinaryWriter(zip.CreateEntry(name).Open()))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + pcm.Length * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(pcm.Length * 2);
                foreach (short s in pcm) w.Write(s);
            }
        }
    }

    // Runs the job tests in the order of their names, so that the shutdown comes after the rest.
    public sealed class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
