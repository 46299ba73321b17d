// Stand-in for the game's input, cursor and camera (Valheim: ZInput, ZCursor, GameCamera); not the real game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ZInput
{
    /// <summary>Keys of the game's named buttons.</summary>
    public static readonly Dictionary<string, KeyCode> ButtonKeys = new Dictionary<string, KeyCode>
    {
        ["Inventory"] = KeyCode.Tab
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) =>
        ButtonKeys.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);
}

/// <summary>The mouse cursor's lock state and visibility.</summary>
public static class ZCursor
{
    public static CursorLockMode LockState { get; set; } = CursorLockMode.None;
    public static bool IsVisible { get; private set; } = true;

    public static void Show() => IsVisible = true;
    public static void Hide() => IsVisible = false;
}

/// <summary>The player camera: captures the mouse while playing and reads the scroll wheel.</summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    /// <summary>The scroll wheel movement the camera read in its last LateUpdate.</summary>
    public float LastScroll;

    private void Awake() => instance = this;

    private void LateUpdate()
    {
        UpdateMouseCapture();
        LastScroll = Player.m_localPlayer == null || GameGui.AnyOpen() ? 0f : ZInput.GetMouseScrollWheel();
    }

    /// <summary>Locks and hides the cursor while playing; frees it while no player exists or a game window is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        bool free = Player.m_localPlayer == null || GameGui.AnyOpen();
        ZCursor.LockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        if (free) ZCursor.Show();
        else ZCursor.Hide();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
