// Stands in for the game's prefab registry (ZNetScene) and item database (ObjectDB). ZNetScene
// makes the vanilla prefabs when it wakes; ObjectDB, woken after it, lists those that are items.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        m_prefabs.AddRange(VanillaPrefabs.Build());
    }

    public GameObject GetPrefab(string name) { return m_prefabs.Find(p => p != null && p.name == name); }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_items.AddRange(ZNetScene.instance.m_prefabs.Where(p => p.GetComponent<ItemDrop>() != null));
    }

    public GameObject GetItemPrefab(string name) { return m_items.Find(p => p != null && p.name == name); }
}
