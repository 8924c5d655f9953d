/*
 * Holds the developer panel's text as init-only string properties grouped by the layout they
 * serve. The groups are users table columns, per-user actions, status labels, duration presets,
 * filter chips, server stats, extend actions and bulk operations. Each starts as an empty string,
 * so an entry never set at initialization shows as blank text instead of null.
 */
namespace Detour.Core.Localization;

public sealed class DeveloperPanelStrings
{
    public string Title { get; init; } = string.Empty;
    public string Hint { get; init; } = string.Empty;
    public string UsersTitle { get; init; } = string.Empty;
    public string UsersHint { get; init; } = string.Empty;
    public string SearchPlaceholder { get; init; } = string.Empty;
    public string RefreshButton { get; init; } = string.Empty;
    /// <summary>
    /// These six Column entries, together with ColumnLastSeen further down, make up the users table
    /// headers.
    /// </summary>
    public string ColumnMachineId { get; init; } = string.Empty;
    public string ColumnHostname { get; init; } = string.Empty;
    public string ColumnIpAddress { get; init; } = string.Empty;
    public string ColumnStatus { get; init; } = string.Empty;
    public string ColumnExpires { get; init; } = string.Empty;
    public string ColumnNote { get; init; } = string.Empty;
    public string RevokeButton { get; init; } = string.Empty;
    public string RestoreButton { get; init; } = string.Empty;
    public string IssueButton { get; init; } = string.Empty;
    public string IssueTitle { get; init; } = string.Empty;
    public string IssueHint { get; init; } = string.Empty;
    public string NoteLabel { get; init; } = string.Empty;
    public string SaveNoteButton { get; init; } = string.Empty;
    public string EmptyUsers { get; init; } = string.Empty;
    public string LoadedUsers { get; init; } = string.Empty;
    public string RevokedSuccess { get; init; } = string.Empty;
    public string RestoredSuccess { get; init; } = string.Empty;
    public string IssuedSuccess { get; init; } = string.Empty;
    public string NoteSaved { get; init; } = string.Empty;
    public string ServerUnavailable { get; init; } = string.Empty;
    /// <summary>
    /// There are five Status values. The filter chips further down offer only All, Active,
    /// NotActivated and Revoked, with no Lifetime or Expired chip.
    /// </summary>
    public string StatusActive { get; init; } = string.Empty;
    public string StatusLifetime { get; init; } = string.Empty;
    public string StatusExpired { get; init; } = string.Empty;
    public string StatusRevoked { get; init; } = string.Empty;
    public string StatusNotActivated { get; init; } = string.Empty;
    public string ExpiresLifetime { get; init; } = string.Empty;
    public string SelectUserHint { get; init; } = string.Empty;
    public string RevokeByIdButton { get; init; } = string.Empty;
    public string RestoreByIdButton { get; init; } = string.Empty;
    public string AdminUnauthorized { get; init; } = string.Empty;

    // Grouped layout + preset durations
    public string ActionsTitle { get; init; } = string.Empty;
    public string TargetIdHint { get; init; } = string.Empty;
    public string SelectedUserSummaryFormat { get; init; } = string.Empty;
    public string ActionsNoTarget { get; init; } = string.Empty;
    public string SubscriptionSectionTitle { get; init; } = string.Empty;
    public string ManagementSectionTitle { get; init; } = string.Empty;
    public string DurationPresetsTitle { get; init; } = string.Empty;
    /// <summary>
    /// The presets cover 7, 30 and 90 days plus lifetime. The Extend entries further down offer
    /// only 7 and 30 days.
    /// </summary>
    public string Preset7Days { get; init; } = string.Empty;
    public string Preset30Days { get; init; } = string.Empty;
    public string Preset90Days { get; init; } = string.Empty;
    public string PresetLifetime { get; init; } = string.Empty;

    // Users filter chips + server stats + extend + bulk actions
    public string StatsFormat { get; init; } = string.Empty;
    public string FilterAll { get; init; } = string.Empty;
    public string FilterActive { get; init; } = string.Empty;
    public string FilterNotActivated { get; init; } = string.Empty;
    public string FilterRevoked { get; init; } = string.Empty;
    public string NewManualIdHint { get; init; } = string.Empty;
    public string ColumnLastSeen { get; init; } = string.Empty;
    public string ServerStatsTitle { get; init; } = string.Empty;
    public string ServerStatsFormat { get; init; } = string.Empty;
    public string Extend7Days { get; init; } = string.Empty;
    public string Extend30Days { get; init; } = string.Empty;
    public string ExtendSuccess { get; init; } = string.Empty;
    public string ExtendNoSubscription { get; init; } = string.Empty;
    public string BulkSelectedFormat { get; init; } = string.Empty;
    /// <summary>
    /// Bulk revoke and restore mirror the single-user RevokeButton and RestoreButton and the by-id
    /// variants. Each has its own success message.
    /// </summary>
    public string BulkRevokeButton { get; init; } = string.Empty;
    public string BulkRestoreButton { get; init; } = string.Empty;
    public string BulkRevokedSuccess { get; init; } = string.Empty;
    public string BulkRestoredSuccess { get; init; } = string.Empty;
}
