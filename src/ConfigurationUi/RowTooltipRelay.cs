/*
 * Forwards a row's pointer enter and exit to a UITooltip, showing it for Hover. It hides the
 * tooltip only when this relay's tooltip is the current one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace TeleportEverything.ConfigurationUi;
internal sealed class RowTooltipRelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UITooltip Tooltip;
    public GameObject Hover;

    public void OnPointerEnter(PointerEventData data)
    {
        if (Tooltip != null && Hover != null) Tooltip.OnHoverStart(Hover);
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (Tooltip != null && UITooltip.m_current == Tooltip) UITooltip.HideTooltip();
    }
}
