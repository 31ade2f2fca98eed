// The host's part, played by a console program: the loader starts KydlCore and the mod, the game's
// world comes up, the Lab calls the mod's hooks, a player swings a crop at two targets, frames run
// until a line arrives on standard input (edit the config file meanwhile), and the plugins are destroyed.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BepInEx;
using KydlCore;
using KydlCore.Common;
using RidingCrop;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class Program
{
    private static void Main()
    {
        // Set before any plugin is created, since the plugin base class builds its config file
        // under Paths.ConfigPath, which is GameRootPath plus BepInEx/config.
        Paths.GameRootPath = Environment.CurrentDirectory;
        // Both plugins sit on this one object, so the single Destroy at the end tears down both.
        var loader = new GameObject("BepInEx_Manager");
        loader.AddComponent<KydlCorePlugin>();
        loader.AddComponent<Plugin>();
        Console.WriteLine("host: config in " + Paths.ConfigPath);

        // Until ZNetScene and ObjectDB both exist, KyPrefabs.WhenVanillaAvailable queues its
        // actions instead of running them.
        new GameObject("_NetScene").AddComponent<ZNetScene>();
        new GameObject("_GameMain").AddComponent<ObjectDB>();
        Player player = new GameObject("Player").AddComponent<Player>();
        Character boar = new GameObject("Boar").AddComponent<Character>();
        Character neck = new GameObject("Neck").AddComponent<Character>();
        // Two targets two units ahead of the origin, one on each side, for the hit effects below.
        boar.transform.position = new Vector3(1f, 0f, 2f);
        neck.transform.position = new Vector3(-1f, 0f, 2f);

        // The Lab's arguments: a crop's prefab name, or a feature's id.
        string[] crops = CropTable.All.Select(c => c.PrefabName).ToArray();
        string[] features = { CropsFeature.FeatureId, SoundsFeature.FeatureId };
        // Scans every static method, public or not, of every type in the mod's assembly; only
        // those carrying a TestHook name are called.
        foreach (MethodInfo hook in typeof(Plugin).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
        {
            string name = hook.GetCustomAttribute<TestHookAttribute>()?.Name;
            if (name == null) continue;
            ParameterInfo[] parameters = hook.GetParameters();
            // A hook with no parameters runs once with null; one whose first parameter is named
            // prefab runs once per crop prefab name; any other runs once per feature id, so a hook
            // taking (string id) prints two lines.
            foreach (string argument in parameters.Length == 0 ? new string[] { null } : parameters[0].Name == "prefab" ? crops : features)
            {
                // The first parameter gets the argument and each later one its declared default;
                // for a parameterless hook Select yields an empty array.
                object[] args = parameters.Select((p, i) => i == 0 ? argument : p.DefaultValue).ToArray();
                object answer;
                // An exception thrown inside a hook arrives wrapped, so its inner message is
                // printed and the scan goes on to the next hook.
                try { answer = hook.Invoke(null, args); }
                catch (TargetInvocationException e) { answer = "threw " + e.InnerException.Message; }
                Console.WriteLine(name + "(" + argument + ") = " + answer);
            }
        }

        // Only the first crop in CropTable is swung; a null prefab means the ObjectDB does not
        // hold it, and the whole swing is skipped.
        GameObject prefab = ObjectDB.instance.GetItemPrefab(crops[0]);
        if (prefab == null) Console.WriteLine("host: no crop in the ObjectDB, so no swing");
        else
        {
            ItemDrop.ItemData crop = player.GetInventory().AddItem(prefab, 1);
            player.EquipItem(crop);
            ItemDrop.ItemData.SharedData shared = crop.m_shared;
            // Start and trigger effects spawn at the player, hit effects at each target's centre;
            // Names lists what each Create call spawned.
            Console.WriteLine("host: " + player.name + " swings " + shared.m_name + ": " + Names(shared.m_startEffect.Create(player.transform.position, Quaternion.identity)
                .Concat(shared.m_triggerEffect.Create(player.transform.position, Quaternion.identity)).ToArray()));
            foreach (Character target in new[] { boar, neck })
                Console.WriteLine("host: hit effects on " + target.name + ": " + Names(shared.m_hitEffect.Create(target.GetCenterPoint(), Quaternion.identity)));
            // 120 frames of 0.05 s make the 6 s of game time in the health report; the hits on
            // frames 0 and 40 land at 0 s and 2 s.
            for (int frame = 0; frame < 120; frame++)
            {
                // Only the boar is hit with the status effect; the neck gets hit effects alone, so
                // its health is the baseline to compare against.
                if (frame == 0 || frame == 40) Hit(boar, player, shared.m_attackStatusEffect);
                MonoBehaviour.RunFrame(0.05f);
            }
            Console.WriteLine("host: health after 6 s - " + boar.name + " " + boar.GetHealth() + ", " + neck.name + " " + neck.GetHealth());
        }

        Console.WriteLine("host: running; edit " + Paths.ConfigPath + " and press Enter to quit");
        // ReadLine blocks, so it runs on a pool thread while this thread keeps stepping frames
        // until Enter is pressed.
        Task<string> line = Task.Run(() => Console.In.ReadLine());
        while (!line.IsCompleted)
        {
            MonoBehaviour.RunFrame(0.05f);
            // The sleep keeps wall time roughly in step with the 0.05 s frame.
            Thread.Sleep(50);
        }
        Object.Destroy(loader);
        Console.WriteLine("host: plugins destroyed, quitting");
    }

    // The game's hit: the weapon's status effect lands on the target, credited to the attacker.
    private static void Hit(Character target, Character attacker, StatusEffect effect)
    {
        // A null result counts as refused; the attacker is set only on an effect that was actually
        // added.
        StatusEffect added = target.GetSEMan().AddStatusEffect(effect, true);
        if (added != null) added.SetAttacker(attacker);
        Console.WriteLine("host: " + attacker.name + " hits " + target.name + " with " + effect.name + (added != null ? "" : " (refused)"));
    }

    private static string Names(GameObject[] spawned)
    {
        // An empty array gives an empty string.
        return string.Join(", ", spawned.Select(s => s.name));
    }
}
