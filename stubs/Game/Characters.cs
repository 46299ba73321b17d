// Stand-in for the game's characters and player input (Valheim: Character, Player, PlayerController); not the real game.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>Set by the host to kill or revive the character.</summary>
    public bool Dead;

    public bool IsDead() => Dead;

    /// <summary>Whether this character acts on keyboard and mouse input: the living local player with no game menu open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        return this == Player.m_localPlayer && !IsDead() && !GameGui.AnyOpen();
    }
}

public class Player : Character
{
    /// <summary>The player this client controls; set by the host when it spawns one.</summary>
    public static Player m_localPlayer;
    /// <summary>Set by the host while the player is teleporting.</summary>
    public bool Teleporting;

    public bool IsTeleporting() => Teleporting;

    private void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }
}

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Whether input goes to the player on this object: only the local player, and not while a game
    /// menu is open; mouse look (look = true) also stops while the inventory frees the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput(bool look)
    {
        if (Player.m_localPlayer == null || gameObject != Player.m_localPlayer.gameObject) return false;
        if (GameGui.AnyOpen()) return false;
        return !look || !InventoryGui.IsVisible();
    }
}

/// <summary>Whether any game window that takes the mouse and keyboard is open.</summary>
internal static class GameGui
{
    internal static bool AnyOpen() =>
        Menu.IsVisible() || InventoryGui.IsVisible() || Minimap.IsOpen() || Console.IsVisible() ||
        TextInput.IsVisible() || StoreGui.IsVisible() || (Chat.instance != null && Chat.instance.IsChatDialogWindowVisible());
}
