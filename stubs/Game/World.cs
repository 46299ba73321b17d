// Stand-in for the game's world session, prefabs, portals and effects (Valheim: ZNet, ZNetScene, Game, TeleportWorld, Teleport, EffectFade); not the real game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The network session: exists while a world is loaded.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    /// <summary>Set by the host for a dedicated server session.</summary>
    public bool Dedicated;

    public bool IsDedicated() => Dedicated;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>Set by the host while the arrival intro plays.</summary>
    public bool Intro;

    /// <summary>Whether the intro plays; with includeSpawn also while no local player has spawned yet.</summary>
    public bool InIntro(bool includeSpawn) => Intro || (includeSpawn && Player.m_localPlayer == null);

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>A portal: shows its target-found signal while the local player is within the activation range.</summary>
public class TeleportWorld : MonoBehaviour
{
    public float m_activationRange = 5f;
    public float m_hoverOffset = 0.5f;
    /// <summary>Result of the last UpdatePortal.</summary>
    public bool TargetFound;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        TargetFound = false;
    }

    private void Update()
    {
        UpdatePortal();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePortal()
    {
        Player player = Player.m_localPlayer;
        TargetFound = player != null && Vector3.Distance(transform.position, player.transform.position) <= m_activationRange;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetHoverOffset() => m_hoverOffset;
}

/// <summary>A dungeon entrance or exit.</summary>
public class Teleport : MonoBehaviour
{
    public float m_hoverOffset;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetHoverOffset() => m_hoverOffset;
}

/// <summary>Sets the effect's audio volume to its base volume times the fade intensity.</summary>
public class EffectFade : MonoBehaviour
{
    private float m_baseVolume;
    private AudioSource m_audioSource;
    private float m_intensity = 1f;

    /// <summary>Fade intensity (0 to 1); the host sets it to fade the effect in or out.</summary>
    public float Intensity
    {
        get => m_intensity;
        set => m_intensity = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_audioSource = GetComponentInChildren<AudioSource>();
        if (m_audioSource != null) m_baseVolume = m_audioSource.volume;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (m_audioSource != null) m_audioSource.volume = m_baseVolume * m_intensity;
    }
}
