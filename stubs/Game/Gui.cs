// Stand-in for the game's HUD, menus and windows (Valheim: Hud, Menu, InventoryGui, Minimap, Console, TextInput, StoreGui, Chat, UITooltip, Settings); not the real game.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    /// <summary>Covers the screen while no local player is ready; fades out once one is.</summary>
    public CanvasGroup m_loadingScreen;
    public GameObject m_pieceSelectionWindow;
    public TMP_Text m_buildSelection;
    public float m_loadingFadeSeconds = 0.5f;

    private void Awake()
    {
        instance = this;
        if (m_loadingScreen == null)
        {
            var screen = new GameObject("LoadingScreen");
            screen.transform.SetParent(transform, false);
            m_loadingScreen = screen.AddComponent<CanvasGroup>();
            m_loadingScreen.alpha = 1f;
        }
    }

    private void Update()
    {
        if (m_loadingScreen == null) return;
        Player player = Player.m_localPlayer;
        float target = player == null || player.IsTeleporting() ? 1f : 0f;
        float step = m_loadingFadeSeconds <= 0f ? 1f : Time.deltaTime / m_loadingFadeSeconds;
        float alpha = m_loadingScreen.alpha;
        m_loadingScreen.alpha = alpha < target ? System.Math.Min(target, alpha + step) : System.Math.Max(target, alpha - step);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>The pause menu; Escape opens it and closes it again.</summary>
public class Menu : MonoBehaviour
{
    public static Menu instance;
    /// <summary>Whether the pause menu is shown; the host may set it directly.</summary>
    public static bool Visible;

    public static bool IsVisible() => Visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        Visible = true;
    }

    public void Hide()
    {
        Visible = false;
    }

    private void Awake() => instance = this;

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape)) return;
        if (Visible) Hide();
        else Show();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

/// <summary>The inventory and crafting window; the "Inventory" button opens and closes it.</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    /// <summary>Whether the inventory is open; the host may set it directly.</summary>
    public static bool Visible;
    public RectTransform m_inventoryRoot;
    public RectTransform m_crafting;
    public GameObject m_trophiesPanel;
    public TMP_Text m_recipeDecription;
    public TMP_Text m_craftingStationName;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public Button m_dropButton;
    public Scrollbar m_recipeListScroll;
    public InventoryGrid m_playerGrid;

    public static bool IsVisible() => Visible;

    private void Awake() => instance = this;

    private void Update()
    {
        if (Player.m_localPlayer == null || Menu.IsVisible()) return;
        if (ZInput.GetButtonDown("Inventory")) Visible = !Visible;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class Minimap : MonoBehaviour
{
    /// <summary>Whether the large map is open; set by the host.</summary>
    public static bool Open;

    public static bool IsOpen() => Open;
}

/// <summary>The game's command console (not System.Console).</summary>
public class Console : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class TextInput : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class StoreGui : MonoBehaviour
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    /// <summary>Whether the chat input window is open; set by the host.</summary>
    public bool DialogVisible;

    public bool IsChatDialogWindowVisible() => DialogVisible;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

/// <summary>A hover tooltip; the one shown is UITooltip.m_current with its m_topic and m_text.</summary>
public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static UITooltip m_current;
    public GameObject m_tooltipPrefab;
    public string m_topic = "";
    public string m_text = "";

    public void OnHoverStart(GameObject source)
    {
        HideTooltip();
        if (source != null) m_current = this;
    }

    public static void HideTooltip()
    {
        m_current = null;
    }

    public void OnPointerEnter(PointerEventData eventData) => OnHoverStart(gameObject);

    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_current == this) HideTooltip();
    }

    private void OnDestroy()
    {
        if (m_current == this) HideTooltip();
    }
}

/// <summary>The game's settings window.</summary>
public class Settings : MonoBehaviour
{
    public GameObject m_settingsPanel;
}
