// Stands in for the game's effect lists and its sound effect component ZSFX. A ZSFX that wakes
// plays one of its clips on its AudioSource; nothing is heard.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
    }

    /// <summary>
    /// The scale argument is ignored in this stub, unlike the game, where it sizes the effects
    /// flagged to scale.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        var made = new List<GameObject>();
        foreach (EffectData e in m_effectPrefabs)
        {
            if (!e.m_enabled || e.m_prefab == null || (e.m_variant >= 0 && variant >= 0 && e.m_variant != variant)) continue;
            GameObject go = Object.Instantiate(e.m_prefab, basePos, baseRot);
            if (baseParent != null) go.transform.SetParent(baseParent, true);
            made.Add(go);
        }
        return made.ToArray();
    }
}

public class ZSFX : MonoBehaviour
{
    private static readonly System.Random s_random = new System.Random();

    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public int m_hash;
    public int m_maxConcurrentSources;
    public float m_minDelay;
    public float m_maxDelay;
    public float m_fadeInDuration;
    public bool m_fadeOutOnAwake;

    /// <summary>
    /// The delay and fade fields go unread here, whereas the game's ZSFX waits a random delay drawn
    /// from them before playing.
    /// </summary>
    private void Awake()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (m_audioClips.Length == 0 || source == null) return;
        source.clip = m_audioClips[s_random.Next(m_audioClips.Length)];
        source.volume = m_minVol + (float)s_random.NextDouble() * (m_maxVol - m_minVol);
        source.Play();
    }
}
