/*
 * Reports whether a closed configuration panel still needs ticking: true if any save, read,
 * delayed refresh or comparison is still outstanding.
 */
namespace TeleportEverything.ConfigurationUi
{
    internal static class ClosedPanelWorkState
    {
        internal static bool NeedsTick(bool savePending, bool wasPending, int pendingReads,
            int delayedRefreshes, bool comparing)
        {
            return savePending || wasPending || pendingReads != 0 ||
                delayedRefreshes != 0 || comparing;
        }
    }
}
