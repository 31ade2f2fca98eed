// Stands in for KydlCore's item contributions: checks each contribution and puts its prefab and its
// recipe into the game's ObjectDB and ZNetScene, now and in every ObjectDB that wakes later.
using System.Collections.Generic;
using System.Linq;
using KydlCore.Common;
using UnityEngine;

namespace KydlCore.Features.Items.Contracts
{
    public enum KyKind { Item }

    public sealed class KyResource
    {
        public KyResource(string item, int amount) { Item = item; Amount = amount; }
        public string Item { get; }
        public int Amount { get; }
        public int AmountPerLevel { get; set; }
    }

    public sealed class KyRecipe
    {
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; }
        public int Amount { get; set; }
        public KyResource[] Resources { get; set; }
    }

    public sealed class KyContribution
    {
        public string Id { get; set; }
        public string ModGuid { get; set; }
        public string DisplayName { get; set; }
        public GameObject Prefab { get; set; }
        public KyKind Kind { get; set; }
        public KyRecipe Recipe { get; set; }
        public bool RegisterInGame { get; set; }
        public string[] Tags { get; set; }
    }

    public sealed class KyResult
    {
        public bool Accepted { get; set; }
        public string Reason { get; set; }
    }

    public static class KyItems
    {
        private static readonly List<KyContribution> Accepted = new List<KyContribution>();

        public static KyResult Contribute(KyContribution contribution)
        {
            string reason = string.IsNullOrEmpty(contribution.Id) ? "the id is empty"
                : Accepted.Any(c => c.Id == contribution.Id) ? "the id '" + contribution.Id + "' is taken"
                : contribution.Prefab == null ? "the prefab is missing"
                : contribution.Prefab.GetComponent<ItemDrop>() == null ? "the prefab '" + contribution.Prefab.name + "' has no ItemDrop"
                : null;
            if (reason != null) return new KyResult { Accepted = false, Reason = reason };
            Accepted.Add(contribution);
            if (contribution.RegisterInGame && ObjectDB.instance != null) Register(ObjectDB.instance, contribution);
            return new KyResult { Accepted = true };
        }

        internal static void AddTo(ObjectDB db)
        {
            foreach (KyContribution contribution in Accepted.Where(c => c.RegisterInGame)) Register(db, contribution);
        }

        private static void Register(ObjectDB db, KyContribution contribution)
        {
            GameObject prefab = contribution.Prefab;
            if (db.m_items.Contains(prefab)) return;
            db.m_items.Add(prefab);
            KyPrefabs.Add(prefab);
            KyRecipe r = contribution.Recipe;
            if (r == null) return;
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + prefab.name;
            recipe.m_item = prefab.GetComponent<ItemDrop>();
            recipe.m_amount = r.Amount;
            GameObject station = KyPrefabs.Get(r.CraftingStation);
            recipe.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
            recipe.m_minStationLevel = r.MinStationLevel;
            recipe.m_resources = r.Resources.Select(res => new Piece.Requirement
            {
                m_resItem = KyPrefabs.Get(res.Item)?.GetComponent<ItemDrop>(),
                m_amount = res.Amount,
                m_amountPerLevel = res.AmountPerLevel
            }).ToArray();
            db.m_recipes.Add(recipe);
        }
    }
}
