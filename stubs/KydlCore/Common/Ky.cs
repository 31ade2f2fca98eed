// Stands in for KydlCore's prefab, skill and status effect registries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KydlCore.Common
{
    public static class KyPrefabs
    {
        private static readonly List<GameObject> Added = new List<GameObject>();
        private static readonly List<Action> Pending = new List<Action>();
        private static GameObject _container;

        private static bool VanillaAvailable { get { return ZNetScene.instance != null && ObjectDB.instance != null; } }

        // A copy kept out of the running scene, as prefabs are: under an inactive container.
        public static GameObject Clone(string name, string vanillaName) { return Clone(name, ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(vanillaName) : null); }

        public static GameObject Clone(string name, GameObject template)
        {
            if (template == null) return null;
            if (_container == null)
            {
                _container = new GameObject("KyPrefabs") { hideFlags = HideFlags.HideAndDontSave };
                _container.SetActive(false);
            }
            GameObject copy = UnityEngine.Object.Instantiate(template, _container.transform);
            copy.name = name;
            return copy;
        }

        public static void Add(GameObject prefab)
        {
            if (!Added.Contains(prefab)) Added.Add(prefab);
            if (ZNetScene.instance != null && !ZNetScene.instance.m_prefabs.Contains(prefab)) ZNetScene.instance.m_prefabs.Add(prefab);
        }

        public static GameObject Get(string name)
        {
            GameObject vanilla = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            return vanilla != null ? vanilla : Added.FirstOrDefault(p => p != null && p.name == name);
        }

        public static void WhenVanillaAvailable(Action action)
        {
            if (VanillaAvailable) action();
            else Pending.Add(action);
        }

        internal static void RunWhenVanillaAvailable()
        {
            if (!VanillaAvailable) return;
            Action[] ready = Pending.ToArray();
            Pending.Clear();
            foreach (Action action in ready) action();
        }
    }

    public static class KySkills
    {
        private sealed class Skill { public string Name, Description; public Sprite Icon; }
        private static readonly Dictionary<Skills.SkillType, Skill> Added = new Dictionary<Skills.SkillType, Skill>();

        // The type comes from the identifier's stable hash, above the game's own skill numbers.
        public static Skills.SkillType Add(string identifier, string name, string description)
        {
            var type = (Skills.SkillType)(1000 + Math.Abs(identifier.GetStableHashCode() % 1000000));
            Added[type] = new Skill { Name = name, Description = description };
            return type;
        }

        public static bool SetIcon(Skills.SkillType type, Sprite icon)
        {
            if (!Added.TryGetValue(type, out Skill skill)) return false;
            skill.Icon = icon;
            return true;
        }

        public static Sprite Icon(Skills.SkillType type) { return Added.TryGetValue(type, out Skill skill) ? skill.Icon : null; }
    }

    public static class KyStatusEffects
    {
        private static readonly List<StatusEffect> Added = new List<StatusEffect>();

        // False when an effect of that name is there already.
        public static bool Add(StatusEffect effect)
        {
            if (Added.Any(e => e.name == effect.name)) return false;
            Added.Add(effect);
            if (ObjectDB.instance != null) AddTo(ObjectDB.instance);
            return true;
        }

        internal static void AddTo(ObjectDB db)
        {
            foreach (StatusEffect effect in Added)
                if (!db.m_StatusEffects.Any(e => e != null && e.name == effect.name)) db.m_StatusEffects.Add(effect);
        }
    }
}
