namespace TeleportEverything.ConfigurationUi
{
    /// <summary>
    /// What a read of the owning module did to a draft; see DraftRefreshState.Apply.
    /// </summary>
    internal enum DraftOwnerReadDecision
    {
        Adopt,
        Preserve,
        ExternalChange,
        ReadFailed
    }

    /// <summary>
    /// Colour class of a status text, picked by NativeUiTheme.StatusColor.
    /// </summary>
    internal enum StatusTone
    {
        Ok,
        Error,
        Muted
    }

    /// <summary>
    /// Informational module warnings that the panel shows as notices; see ModuleNotices.Classify.
    /// </summary>
    internal enum ModuleNoticeKind
    {
        None,
        Basements,
        PlayerFilters
    }
}
