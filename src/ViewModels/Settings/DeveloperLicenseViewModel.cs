/*
 * Backs the developer licence panel: it loads the licence user list from the developer licence
 * service, narrows it by a status filter and a search box into the bound Users collection, and
 * runs per-user and bulk actions (revoke, restore, issue, extend, save note, generate code)
 * against one target machine. The target is the selected grid row when there is one, otherwise the
 * machine ID typed by hand, and the change handlers keep those two in step. Most successful
 * actions reload the list and then reselect the target. Loads run only while the admin service is
 * authorized, and every new non-blank status message is also shown as a tray notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Core.Licensing;
using Detour.Infrastructure.Navigation;
using Detour.Models.Admin;
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.ViewModels.Settings;

public sealed partial class DeveloperLicenseViewModel : ObservableObject
{
    /// <summary>
    /// Services are injected once and kept for the lifetime of the view model; the constructor
    /// subscribes to their events and never unsubscribes.
    /// </summary>
    private readonly IDeveloperLicenseService _developerLicense;
    private readonly ILicenseAdminService _licenseAdmin;
    private readonly ILicenseService _licenseService;
    private readonly ILocalizationService _localizationService;
    private readonly ITrayIconService _trayIconService;
    /// <summary>
    /// Set only while OnSelectedUserChanged copies the selected row's ID into
    /// GenerateTargetMachineId, so OnGenerateTargetMachineIdChanged returns early during that copy.
    /// </summary>
    private bool _syncingTarget;

    /// <summary>
    /// Set at the start of each server call and cleared in its finally block; nested refreshes set
    /// and clear it themselves.
    /// </summary>
    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private DeveloperLicenseUser? _selectedUser;

    /// <summary>
    /// Hours and minutes start at 0, are sent together with days and the lifetime flag, and are
    /// only reset by the duration presets.
    /// </summary>
    [ObservableProperty]
    private int _generateHours;

    [ObservableProperty]
    private int _generateMinutes;

    [ObservableProperty]
    private bool _generateLifetime;

    /// <summary>
    /// Changing it refilters Users and restyles the four filter chips (see OnUserFilterChanged).
    /// </summary>
    [ObservableProperty]
    private DeveloperUserFilter _userFilter;

    /// <summary>
    /// The unfiltered list from the last successful load; Users is rebuilt from it by ApplyFilter,
    /// and the stats line and ResolveExtendTargetUser read it rather than the filtered view.
    /// </summary>
    private List<DeveloperLicenseUser> _allUsers = [];

    /// <summary>
    /// The filtered view bound to the grid; it is cleared and refilled in place, never replaced, so
    /// the binding keeps the same instance.
    /// </summary>
    public ObservableCollection<DeveloperLicenseUser> Users { get; } = [];

    [ObservableProperty]
    private string _selectedSectionId = "users";

    /// <summary>
    /// Plain properties rather than observable fields, so every writer raises their change
    /// notification by hand. ServerStatusText shows a dash until the first stats load.
    /// </summary>
    public string UsersStatsText { get; private set; } = string.Empty;
    public string ServerStatusText { get; private set; } = "—";

    /// <summary>
    /// Rows currently selected in the grid, as passed to UpdateGridSelection; it drives the bulk
    /// actions and is emptied after a successful bulk action.
    /// </summary>
    private List<DeveloperLicenseUser> _bulkSelectedUsers = [];

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private string _searchQuery = string.Empty;

    [ObservableProperty]
    private string _generateTargetMachineId = string.Empty;

    /// <summary>
    /// Defaults to a 30-day duration, the same as the 30-day preset with lifetime off.
    /// </summary>
    [ObservableProperty]
    private int _generateDays = 30;

    [ObservableProperty]
    private string _generatedLicenseCode = string.Empty;

    [ObservableProperty]
    private string _selectedUserNote = string.Empty;

    public DeveloperLicenseViewModel(
        IDeveloperLicenseService developerLicense,
        ILicenseAdminService licenseAdmin,
        ILicenseService licenseService,
        ILocalizationService localizationService,
        INavigationCoordinator navigationCoordinator,
        ITrayIconService trayIconService)
    {
        _developerLicense = developerLicense;
        _licenseAdmin = licenseAdmin;
        _licenseService = licenseService;
        _localizationService = localizationService;
        _trayIconService = trayIconService;
        _localizationService.LanguageChanged += (_, _) => OnLanguageChanged();
        _licenseAdmin.AuthorizationChanged += OnLicenseAdminAuthorizationChanged;
        // The navigation subscription reloads users and stats each time the "developer" section is
        // opened, so the list stays current without a manual refresh.
        navigationCoordinator.Navigated += OnNavigated;
    }

    /// <summary>
    /// Raised when admin authorization changes. CanManageUsers has no backing field, so its
    /// notification is raised here, and a load starts only when authorization is now granted.
    /// </summary>
    private void OnLicenseAdminAuthorizationChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(CanManageUsers));
        if (CanManageUsers)
        {
            // Both loads are started without awaiting; each method catches its own exceptions and
            // reports them as text, so the discarded tasks do not fault silently.
            _ = RefreshUsersAsync();
            _ = RefreshServerStatsAsync();
        }
    }

    private void OnNavigated(object? sender, NavigationChangedEventArgs e)
    {
        if (e.SectionId != "developer")
        {
            return;
        }

        if (CanManageUsers)
        {
            _ = RefreshUsersAsync();
            _ = RefreshServerStatsAsync();
        }
    }

    /// <summary>
    /// Localized labels are read from AppCopy on every get, so after a language switch they only
    /// need their change notifications, which OnLanguageChanged raises.
    /// </summary>
    public string Title => AppCopy.DeveloperPanel.Title;
    public string Hint => AppCopy.DeveloperPanel.Hint;
    public string UsersTitle => AppCopy.DeveloperPanel.UsersTitle;
    public string UsersHint => AppCopy.DeveloperPanel.UsersHint;
    public string ActionsTitle => AppCopy.DeveloperPanel.ActionsTitle;
    public string TargetIdHint => AppCopy.DeveloperPanel.TargetIdHint;
    public string SearchPlaceholder => AppCopy.DeveloperPanel.SearchPlaceholder;
    public string RefreshButtonLabel => AppCopy.DeveloperPanel.RefreshButton;
    public string ColumnMachineId => AppCopy.DeveloperPanel.ColumnMachineId;
    public string ColumnHostname => AppCopy.DeveloperPanel.ColumnHostname;
    public string ColumnIpAddress => AppCopy.DeveloperPanel.ColumnIpAddress;
    public string ColumnStatus => AppCopy.DeveloperPanel.ColumnStatus;
    public string ColumnExpires => AppCopy.DeveloperPanel.ColumnExpires;
    public string ColumnNote => AppCopy.DeveloperPanel.ColumnNote;
    public string RevokeButtonLabel => AppCopy.DeveloperPanel.RevokeButton;
    public string RestoreButtonLabel => AppCopy.DeveloperPanel.RestoreButton;
    public string IssueButtonLabel => AppCopy.DeveloperPanel.IssueButton;
    public string IssueTitle => AppCopy.DeveloperPanel.IssueTitle;
    public string IssueHint => AppCopy.DeveloperPanel.IssueHint;
    public string NoteLabel => AppCopy.DeveloperPanel.NoteLabel;
    public string SaveNoteButtonLabel => AppCopy.DeveloperPanel.SaveNoteButton;
    public string EmptyUsersText => AppCopy.DeveloperPanel.EmptyUsers;
    public string GenerateTargetMachineIdLabel => AppCopy.LicenseAdmin.TargetMachineId;
    public string GenerateDaysLabel => AppCopy.LicenseAdmin.DaysLabel;
    public string GenerateHoursLabel => AppCopy.LicenseAdmin.HoursLabel;
    public string GenerateMinutesLabel => AppCopy.LicenseAdmin.MinutesLabel;
    public string GenerateLifetimeLabel => AppCopy.LicenseAdmin.LifetimeLabel;
    public string GenerateCodeButtonLabel => AppCopy.LicenseAdmin.GenerateButton;
    public string GeneratedCodeTitle => AppCopy.LicenseAdmin.GeneratedCodeTitle;
    public string CopyGeneratedCodeLabel => AppCopy.LicenseAdmin.CopyCodeButton;
    public string UseMyMachineIdLabel => AppCopy.LicenseAdmin.UseMyIdButton;
    public string CopyMachineIdLabel => AppCopy.Activation.CopyButton;
    public string ActionsNoTargetText => AppCopy.DeveloperPanel.ActionsNoTarget;
    public string SubscriptionSectionTitle => AppCopy.DeveloperPanel.SubscriptionSectionTitle;
    public string ManagementSectionTitle => AppCopy.DeveloperPanel.ManagementSectionTitle;
    public string DurationPresetsTitle => AppCopy.DeveloperPanel.DurationPresetsTitle;
    public string Preset7DaysLabel => AppCopy.DeveloperPanel.Preset7Days;
    public string Preset30DaysLabel => AppCopy.DeveloperPanel.Preset30Days;
    public string Preset90DaysLabel => AppCopy.DeveloperPanel.Preset90Days;
    public string PresetLifetimeLabel => AppCopy.DeveloperPanel.PresetLifetime;
    public string FilterAllLabel => AppCopy.DeveloperPanel.FilterAll;
    public string FilterActiveLabel => AppCopy.DeveloperPanel.FilterActive;
    public string FilterNotActivatedLabel => AppCopy.DeveloperPanel.FilterNotActivated;
    public string FilterRevokedLabel => AppCopy.DeveloperPanel.FilterRevoked;
    public string NewManualIdHint => AppCopy.DeveloperPanel.NewManualIdHint;
    public string ColumnLastSeen => AppCopy.DeveloperPanel.ColumnLastSeen;
    public string ServerStatsTitle => AppCopy.DeveloperPanel.ServerStatsTitle;
    public string Extend7DaysLabel => AppCopy.DeveloperPanel.Extend7Days;
    public string Extend30DaysLabel => AppCopy.DeveloperPanel.Extend30Days;
    public string BulkRevokeButtonLabel => AppCopy.DeveloperPanel.BulkRevokeButton;
    public string BulkRestoreButtonLabel => AppCopy.DeveloperPanel.BulkRestoreButton;
    /// <summary>
    /// Exactly one of these is true for "users", "subscription" or "management"; any other section
    /// ID makes all three false.
    /// </summary>
    public bool IsUsersSection => SelectedSectionId == "users";
    public bool IsSubscriptionSection => SelectedSectionId == "subscription";
    public bool IsManagementSection => SelectedSectionId == "management";
    public string BulkSelectedText => string.Format(AppCopy.DeveloperPanel.BulkSelectedFormat, BulkSelectedCount);
    public int BulkSelectedCount => _bulkSelectedUsers.Count;
    /// <summary>
    /// Bulk buttons need at least two selected rows; a single row goes through the per-user actions
    /// via SelectedUser instead.
    /// </summary>
    public bool HasBulkSelection => BulkSelectedCount >= 2;
    /// <summary>
    /// With no selected row, this getter reads the typed ID without touching StatusMessage, so a
    /// binding that reads it raises no tray notification.
    /// </summary>
    public bool CanExtendSubscription => ResolveExtendTargetUser()?.HasLicense == true;
    /// <summary>
    /// A target exists when a row is selected or the typed text parses as a display machine ID, the
    /// same order TryResolveActionTargetMachineId uses.
    /// </summary>
    public bool HasActionTarget => SelectedUser is not null || MachineFingerprint.TryParseDisplayId(GenerateTargetMachineId, out _);
    public bool HasSelectedUserProfile => SelectedUser is not null;
    public bool ShowManualIdEntry => SelectedUser is null;
    public bool HasGeneratedCode => !string.IsNullOrWhiteSpace(GeneratedLicenseCode);
    public string ActionTargetStatusLabel => SelectedUser?.StatusLabel ?? string.Empty;
    public string ActionTargetExpiresLabel => SelectedUser?.ExpiresLabel ?? string.Empty;
    public string ActionTargetHostnameDisplay => SelectedUser?.HostnameLabel ?? "—";
    public string ActionTargetIpDisplay => SelectedUser?.IpAddressLabel ?? "—";
    /// <summary>
    /// The selected filter's chip gets the selected pill style and the other three the normal
    /// style; RefreshFilterButtonStyles re-raises all four after a filter change.
    /// </summary>
    public Style FilterAllButtonStyle => GetFilterButtonStyle(DeveloperUserFilter.All);
    public Style FilterActiveButtonStyle => GetFilterButtonStyle(DeveloperUserFilter.Active);
    public Style FilterNotActivatedButtonStyle => GetFilterButtonStyle(DeveloperUserFilter.NotActivated);
    public Style FilterRevokedButtonStyle => GetFilterButtonStyle(DeveloperUserFilter.Revoked);

    public string SelectedUserSummary =>
        SelectedUser is null
            ? string.Empty
            : string.Format(AppCopy.DeveloperPanel.SelectedUserSummaryFormat, SelectedUser.StatusLabel, SelectedUser.ExpiresLabel);

    /// <summary>
    /// Reads the admin service live and has no change notification of its own;
    /// OnLicenseAdminAuthorizationChanged raises it.
    /// </summary>
    public bool CanManageUsers => _licenseAdmin.IsAuthorized;
    public bool HasUsers => Users.Count > 0;

    /// <summary>
    /// Re-raises every localized and composed text property. BulkSelectedText and
    /// SelectedUserSummary are rebuilt from the new format strings on read, and the action-target
    /// labels are refreshed as a group at the end.
    /// </summary>
    public void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(UsersTitle));
        OnPropertyChanged(nameof(UsersHint));
        OnPropertyChanged(nameof(ActionsTitle));
        OnPropertyChanged(nameof(TargetIdHint));
        OnPropertyChanged(nameof(SearchPlaceholder));
        OnPropertyChanged(nameof(RefreshButtonLabel));
        OnPropertyChanged(nameof(ColumnMachineId));
        OnPropertyChanged(nameof(ColumnHostname));
        OnPropertyChanged(nameof(ColumnIpAddress));
        OnPropertyChanged(nameof(ColumnStatus));
        OnPropertyChanged(nameof(ColumnExpires));
        OnPropertyChanged(nameof(ColumnNote));
        OnPropertyChanged(nameof(RevokeButtonLabel));
        OnPropertyChanged(nameof(RestoreButtonLabel));
        OnPropertyChanged(nameof(IssueButtonLabel));
        OnPropertyChanged(nameof(IssueTitle));
        OnPropertyChanged(nameof(IssueHint));
        OnPropertyChanged(nameof(NoteLabel));
        OnPropertyChanged(nameof(SaveNoteButtonLabel));
        OnPropertyChanged(nameof(EmptyUsersText));
        OnPropertyChanged(nameof(GenerateTargetMachineIdLabel));
        OnPropertyChanged(nameof(GenerateDaysLabel));
        OnPropertyChanged(nameof(GenerateHoursLabel));
        OnPropertyChanged(nameof(GenerateMinutesLabel));
        OnPropertyChanged(nameof(GenerateLifetimeLabel));
        OnPropertyChanged(nameof(GenerateCodeButtonLabel));
        OnPropertyChanged(nameof(GeneratedCodeTitle));
        OnPropertyChanged(nameof(CopyGeneratedCodeLabel));
        OnPropertyChanged(nameof(UseMyMachineIdLabel));
        OnPropertyChanged(nameof(CopyMachineIdLabel));
        OnPropertyChanged(nameof(SelectedUserSummary));
        OnPropertyChanged(nameof(ActionsNoTargetText));
        OnPropertyChanged(nameof(SubscriptionSectionTitle));
        OnPropertyChanged(nameof(ManagementSectionTitle));
        OnPropertyChanged(nameof(DurationPresetsTitle));
        OnPropertyChanged(nameof(Preset7DaysLabel));
        OnPropertyChanged(nameof(Preset30DaysLabel));
        OnPropertyChanged(nameof(Preset90DaysLabel));
        OnPropertyChanged(nameof(PresetLifetimeLabel));
        OnPropertyChanged(nameof(FilterAllLabel));
        OnPropertyChanged(nameof(FilterActiveLabel));
        OnPropertyChanged(nameof(FilterNotActivatedLabel));
        OnPropertyChanged(nameof(FilterRevokedLabel));
        OnPropertyChanged(nameof(NewManualIdHint));
        OnPropertyChanged(nameof(ColumnLastSeen));
        OnPropertyChanged(nameof(ServerStatsTitle));
        OnPropertyChanged(nameof(Extend7DaysLabel));
        OnPropertyChanged(nameof(Extend30DaysLabel));
        OnPropertyChanged(nameof(BulkRevokeButtonLabel));
        OnPropertyChanged(nameof(BulkRestoreButtonLabel));
        OnPropertyChanged(nameof(UsersStatsText));
        OnPropertyChanged(nameof(ServerStatusText));
        OnPropertyChanged(nameof(BulkSelectedText));
        OnPropertyChanged(nameof(CanExtendSubscription));
        RefreshActionTargetDisplay();
    }

    /// <summary>
    /// Loads the user list from the server. It returns silently without authorization and reports
    /// the server as unavailable when the service is not configured. On success it rebuilds the
    /// filtered view, reselects the previous target, refreshes the server stats, and then writes a
    /// count or empty message.
    /// </summary>
    public async Task RefreshUsersAsync()
    {
        if (!_licenseAdmin.IsAuthorized)
        {
            return;
        }

        if (!_developerLicense.IsConfigured)
        {
            StatusMessage = AppCopy.DeveloperPanel.ServerUnavailable;
            return;
        }

        // Captured before the list is replaced: the selected row's ID, or else the trimmed typed
        // text. ApplyFilter matches it case-insensitively against the new filtered rows.
        var previousMachineId = SelectedUser?.MachineId ?? GenerateTargetMachineId.Trim();

        try
        {
            IsBusy = true;
            // The continuation stays on the captured UI context because the following steps change
            // the bound ObservableCollection and properties.
            var response = await _developerLicense.GetUsersAsync().ConfigureAwait(true);
            if (!response.Ok)
            {
                StatusMessage = string.IsNullOrWhiteSpace(response.Error)
                    ? AppCopy.DeveloperPanel.ServerUnavailable
                    : response.Error;
                // A failed response empties both lists, so stale rows from an earlier load are not
                // shown next to the error; no reselection is tried.
                _allUsers = [];
                ApplyFilter();
                return;
            }

            _allUsers = response.Users.ToList();
            ApplyFilter(previousMachineId);
            await RefreshServerStatsAsync().ConfigureAwait(true);
            // This message is written last, so it replaces any status an earlier action set, and
            // each change raises its own tray notification.
            StatusMessage = _allUsers.Count == 0
                ? AppCopy.DeveloperPanel.EmptyUsers
                : string.Format(AppCopy.DeveloperPanel.LoadedUsers, _allUsers.Count);
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Reloads users and then stats; the stats call after RefreshUsersAsync also covers the case
    /// where the user load returned early or failed before reaching its own stats call.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync()
    {
        await RefreshUsersAsync();
        await RefreshServerStatsAsync();
    }

    /// <summary>
    /// Called by the view with the grid's selected rows. The last row in the given order becomes
    /// SelectedUser (for one row that is the same row), and no rows clears it. The bulk-count
    /// properties are raised by hand because _bulkSelectedUsers is a plain field.
    /// </summary>
    public void UpdateGridSelection(IEnumerable<DeveloperLicenseUser> selectedUsers)
    {
        _bulkSelectedUsers = selectedUsers.ToList();
        SelectedUser = _bulkSelectedUsers.Count switch
        {
            0 => null,
            1 => _bulkSelectedUsers[0],
            _ => _bulkSelectedUsers[^1]
        };
        OnPropertyChanged(nameof(BulkSelectedCount));
        OnPropertyChanged(nameof(HasBulkSelection));
        OnPropertyChanged(nameof(BulkSelectedText));
        OnPropertyChanged(nameof(CanExtendSubscription));
        RefreshActionTargetDisplay();
    }

    /// <summary>
    /// Fills ServerStatusText with one formatted line of server statistics, or with the server's
    /// error, the unavailable text or an exception message. The notification is raised once at the
    /// end for all of these outcomes. It does nothing without authorization or configuration.
    /// </summary>
    public async Task RefreshServerStatsAsync()
    {
        if (!_licenseAdmin.IsAuthorized || !_developerLicense.IsConfigured)
        {
            return;
        }

        try
        {
            var response = await _developerLicense.GetServerStatsAsync().ConfigureAwait(true);
            if (!response.Ok || response.Stats is null)
            {
                ServerStatusText = string.IsNullOrWhiteSpace(response.Error)
                    ? AppCopy.DeveloperPanel.ServerUnavailable
                    : response.Error;
            }
            else
            {
                var stats = response.Stats;
                // The server time is converted to local time and shown as day.month.year
                // hours:minutes, for example 07.03.2025 14:05.
                ServerStatusText = string.Format(
                    AppCopy.DeveloperPanel.ServerStatsFormat,
                    stats.TotalUsers,
                    stats.ActiveSubscriptions,
                    stats.InstallCount,
                    stats.RevokedCount,
                    FormatDatabaseSize(stats.DatabaseBytes),
                    stats.ServerTimeUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm"));
            }
        }
        catch (Exception exception)
        {
            ServerStatusText = exception.Message;
        }

        OnPropertyChanged(nameof(ServerStatusText));
    }

    /// <summary>
    /// Revoke, restore, issue and save-note share one shape: resolve the target ID (which writes a
    /// hint on failure), then run the server call through ExecuteUserActionAsync with a success
    /// message already formatted with that ID.
    /// </summary>
    [RelayCommand]
    private async Task RevokeUserAsync()
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        await ExecuteUserActionAsync(
            () => _developerLicense.RevokeAsync(machineId),
            string.Format(AppCopy.DeveloperPanel.RevokedSuccess, machineId));
    }

    [RelayCommand]
    private async Task RestoreUserAsync()
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        await ExecuteUserActionAsync(
            () => _developerLicense.RestoreAsync(machineId),
            string.Format(AppCopy.DeveloperPanel.RestoredSuccess, machineId));
    }

    [RelayCommand]
    private async Task IssueAccessAsync()
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        // The current duration fields are read when the command runs, so a preset applied just
        // before is the one that gets sent.
        await ExecuteUserActionAsync(
            () => _developerLicense.IssueAsync(machineId, GenerateDays, GenerateHours, GenerateMinutes, GenerateLifetime),
            string.Format(AppCopy.DeveloperPanel.IssuedSuccess, machineId));
    }

    [RelayCommand]
    private async Task SaveNoteAsync()
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        // The note sent is the edited SelectedUserNote text, which OnSelectedUserChanged resets to
        // the row's stored note on each selection change.
        await ExecuteUserActionAsync(
            () => _developerLicense.SaveNoteAsync(machineId, SelectedUserNote),
            AppCopy.DeveloperPanel.NoteSaved);
    }

    /// <summary>
    /// Replaces the typed target with this machine's ID; if a different row was selected, the
    /// change handler then clears that selection so this ID becomes the target.
    /// </summary>
    [RelayCommand]
    private void UseMyMachineIdForGeneration() => GenerateTargetMachineId = _licenseService.MachineId;

    [RelayCommand]
    private void CopyTargetMachineId()
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        // The text copied is the selected row's ID or the normalized form produced by FormatHash,
        // not the raw typed text.
        System.Windows.Clipboard.SetText(machineId);
        StatusMessage = AppCopy.Activation.MachineIdCopied;
    }

    [RelayCommand]
    private void GenerateLicenseCode()
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        try
        {
            // The admin service asks the licence server for the code. A FormatException is
            // reported as an invalid machine ID.
            GeneratedLicenseCode = _licenseAdmin.GenerateCode(
                machineId,
                GenerateDays,
                GenerateHours,
                GenerateMinutes,
                GenerateLifetime);
            // The status names the normalized machine ID the code was generated for, which can
            // differ from the typed text in format.
            StatusMessage = string.Format(
                AppCopy.LicenseAdmin.CodeGeneratedForMachine,
                machineId);
        }
        catch (FormatException)
        {
            StatusMessage = AppCopy.LicenseAdmin.InvalidMachineId;
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Does nothing while no code has been generated, so an empty string is never put on the
    /// clipboard.
    /// </summary>
    [RelayCommand]
    private void CopyGeneratedLicenseCode()
    {
        if (string.IsNullOrWhiteSpace(GeneratedLicenseCode))
        {
            return;
        }

        System.Windows.Clipboard.SetText(GeneratedLicenseCode);
        StatusMessage = AppCopy.LicenseAdmin.CodeCopied;
    }

    /// <summary>
    /// Each filter command only sets UserFilter; refiltering and restyling happen in
    /// OnUserFilterChanged.
    /// </summary>
    [RelayCommand]
    private void SetFilterAll() => UserFilter = DeveloperUserFilter.All;

    [RelayCommand]
    private void SetFilterActive() => UserFilter = DeveloperUserFilter.Active;

    [RelayCommand]
    private void SetFilterNotActivated() => UserFilter = DeveloperUserFilter.NotActivated;

    [RelayCommand]
    private void SetFilterRevoked() => UserFilter = DeveloperUserFilter.Revoked;

    [RelayCommand]
    private void ApplyPreset7Days() => ApplyDurationPreset(7, 0, 0, false);

    [RelayCommand]
    private void ApplyPreset30Days() => ApplyDurationPreset(30, 0, 0, false);

    [RelayCommand]
    private void ApplyPreset90Days() => ApplyDurationPreset(90, 0, 0, false);

    /// <summary>
    /// The lifetime preset sets days, hours and minutes to 0 and the lifetime flag on; the day
    /// presets turn lifetime off.
    /// </summary>
    [RelayCommand]
    private void ApplyPresetLifetime() => ApplyDurationPreset(0, 0, 0, true);

    [RelayCommand]
    private async Task Extend7DaysAsync() => await ExtendDaysAsync(7);

    [RelayCommand]
    private async Task Extend30DaysAsync() => await ExtendDaysAsync(30);

    /// <summary>
    /// The success text uses the selection count before the call, for example 5 rows give a "5
    /// revoked" message even though the list is cleared afterwards.
    /// </summary>
    [RelayCommand]
    private async Task BulkRevokeAsync()
    {
        if (_bulkSelectedUsers.Count < 2)
        {
            return;
        }

        await ExecuteBulkActionAsync(
            () => _developerLicense.RevokeBulkAsync(_bulkSelectedUsers.Select(u => u.MachineId)),
            string.Format(AppCopy.DeveloperPanel.BulkRevokedSuccess, _bulkSelectedUsers.Count));
    }

    [RelayCommand]
    private async Task BulkRestoreAsync()
    {
        if (_bulkSelectedUsers.Count < 2)
        {
            return;
        }

        await ExecuteBulkActionAsync(
            () => _developerLicense.RestoreBulkAsync(_bulkSelectedUsers.Select(u => u.MachineId)),
            string.Format(AppCopy.DeveloperPanel.BulkRestoredSuccess, _bulkSelectedUsers.Count));
    }

    /// <summary>
    /// Extends the target's existing licence by a whole number of days. It needs a resolvable
    /// target, a matching user whose HasLicense is true (found in the unfiltered list when none is
    /// selected), and a configured service, in that order. Each failed check writes its own status
    /// message.
    /// </summary>
    private async Task ExtendDaysAsync(int days)
    {
        if (!TryResolveActionTargetMachineId(out var machineId))
        {
            return;
        }

        var user = ResolveExtendTargetUser();
        if (user is null || !user.HasLicense)
        {
            StatusMessage = AppCopy.DeveloperPanel.ExtendNoSubscription;
            return;
        }

        if (!_developerLicense.IsConfigured)
        {
            StatusMessage = AppCopy.DeveloperPanel.ServerUnavailable;
            return;
        }

        try
        {
            IsBusy = true;
            var response = await _developerLicense.ExtendAsync(machineId, days).ConfigureAwait(true);
            if (response?.Ok == true)
            {
                // A null expiry in a successful response is shown with the lifetime label;
                // otherwise the new local expiry is formatted like the stats time.
                var expiresLabel = response.ExpiresAtUtc?.ToLocalTime().ToString("dd.MM.yyyy HH:mm")
                    ?? AppCopy.DeveloperPanel.ExpiresLifetime;
                StatusMessage = string.Format(AppCopy.DeveloperPanel.ExtendSuccess, expiresLabel);
                await RefreshUsersAsync().ConfigureAwait(true);
            }
            else
            {
                StatusMessage = string.IsNullOrWhiteSpace(response?.Error)
                    ? AppCopy.DeveloperPanel.ServerUnavailable
                    : response.Error;
            }
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Runs a bulk server call. On success it empties the grid selection list and raises its counts
    /// before reloading, so the bulk buttons turn off even if the reload fails. SelectedUser is
    /// left as it was.
    /// </summary>
    private async Task ExecuteBulkActionAsync(
        Func<Task<DeveloperBulkActionResponse>> action,
        string successMessage)
    {
        if (!_developerLicense.IsConfigured)
        {
            StatusMessage = AppCopy.DeveloperPanel.ServerUnavailable;
            return;
        }

        try
        {
            IsBusy = true;
            var response = await action().ConfigureAwait(true);
            if (response?.Ok == true)
            {
                StatusMessage = successMessage;
                _bulkSelectedUsers = [];
                OnPropertyChanged(nameof(BulkSelectedCount));
                OnPropertyChanged(nameof(HasBulkSelection));
                OnPropertyChanged(nameof(BulkSelectedText));
                await RefreshUsersAsync().ConfigureAwait(true);
            }
            else
            {
                StatusMessage = string.IsNullOrWhiteSpace(response?.Error)
                    ? AppCopy.DeveloperPanel.ServerUnavailable
                    : response.Error;
            }
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Resolves the user an extension applies to: the selected row first, otherwise the row in the
    /// full list whose ID matches the normalized typed ID, case-insensitively. It returns null when
    /// the text does not parse or no loaded user matches.
    /// </summary>
    private DeveloperLicenseUser? ResolveExtendTargetUser()
    {
        if (SelectedUser is not null)
        {
            return SelectedUser;
        }

        // Parsed here rather than through TryResolveActionTargetMachineId, which writes
        // StatusMessage: the CanExtendSubscription getter comes this way. ExtendDaysAsync has
        // already reported a bad ID.
        if (!MachineFingerprint.TryParseDisplayId(GenerateTargetMachineId, out var parsedHash))
        {
            return null;
        }

        var machineId = MachineFingerprint.FormatHash(parsedHash);
        return _allUsers.FirstOrDefault(u => string.Equals(u.MachineId, machineId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Picks MB from 1,048,576 bytes upward and KB below, with one decimal place in the current
    /// culture. For example, 1,572,864 bytes gives 1.5 MB and 512 bytes gives 0.5 KB.
    /// </summary>
    private static string FormatDatabaseSize(long bytes)
    {
        if (bytes >= 1024 * 1024)
        {
            return $"{bytes / (1024.0 * 1024.0):F1} MB";
        }

        return $"{bytes / 1024.0:F1} KB";
    }

    /// <summary>
    /// Sets all four duration fields together so no earlier hours, minutes or lifetime value is
    /// left over from a previous choice.
    /// </summary>
    private void ApplyDurationPreset(int days, int hours, int minutes, bool lifetime)
    {
        GenerateLifetime = lifetime;
        GenerateDays = days;
        GenerateHours = hours;
        GenerateMinutes = minutes;
    }

    /// <summary>
    /// Runs a single-user server call and, on success, reloads the list and reselects the target.
    /// The target ID is read before the call because the reload rebuilds Users; when a row was
    /// selected, this text equals its ID via the selection sync.
    /// </summary>
    private async Task ExecuteUserActionAsync(
        Func<Task<DeveloperLicenseActionResponse>> action,
        string successMessage)
    {
        if (!_developerLicense.IsConfigured)
        {
            StatusMessage = AppCopy.DeveloperPanel.ServerUnavailable;
            return;
        }

        var targetMachineId = GenerateTargetMachineId.Trim();

        try
        {
            IsBusy = true;
            var response = await action().ConfigureAwait(true);
            if (response?.Ok == true)
            {
                StatusMessage = successMessage;
                await RefreshUsersAsync().ConfigureAwait(true);
                ReselectUser(targetMachineId);
            }
            else
            {
                StatusMessage = string.IsNullOrWhiteSpace(response?.Error)
                    ? AppCopy.DeveloperPanel.ServerUnavailable
                    : response.Error;
            }
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Resolves the action target: the selected row's ID wins. Otherwise the typed text must parse
    /// as a display ID and is normalized with FormatHash. On failure it writes a pick-a-user hint
    /// for blank text or an invalid-ID message for anything else, and each one also shows as a tray
    /// notification.
    /// </summary>
    private bool TryResolveActionTargetMachineId(out string machineId)
    {
        machineId = string.Empty;
        if (SelectedUser is not null)
        {
            machineId = SelectedUser.MachineId;
            return true;
        }

        if (!MachineFingerprint.TryParseDisplayId(GenerateTargetMachineId, out var parsedHash))
        {
            StatusMessage = string.IsNullOrWhiteSpace(GenerateTargetMachineId)
                ? AppCopy.DeveloperPanel.SelectUserHint
                : AppCopy.LicenseAdmin.InvalidMachineId;
            return false;
        }

        machineId = MachineFingerprint.FormatHash(parsedHash);
        return true;
    }

    /// <summary>
    /// Looks only in the filtered Users, so a target hidden by the current filter or search stays
    /// unselected; when nothing matches, SelectedUser keeps its current value.
    /// </summary>
    private void ReselectUser(string machineId)
    {
        if (string.IsNullOrWhiteSpace(machineId))
        {
            return;
        }

        var match = Users.FirstOrDefault(u => string.Equals(u.MachineId, machineId, StringComparison.OrdinalIgnoreCase));
        if (match is not null)
        {
            SelectedUser = match;
        }
    }

    /// <summary>
    /// Rebuilds Users from the full list: the status filter first, then a case-insensitive
    /// substring search over machine ID, note, hostname, IP and status label. Null text fields
    /// count as no match. A blank or whitespace query skips the search step. The stats line is
    /// updated from the full list each time.
    /// </summary>
    private void ApplyFilter(string? reselectMachineId = null)
    {
        Users.Clear();
        var query = SearchQuery.Trim();
        var filtered = _allUsers.AsEnumerable();

        filtered = UserFilter switch
        {
            DeveloperUserFilter.Active => filtered.Where(u => u.IsActive && !u.IsRevoked),
            DeveloperUserFilter.NotActivated => filtered.Where(u => !u.HasLicense && !u.IsRevoked),
            DeveloperUserFilter.Revoked => filtered.Where(u => u.IsRevoked),
            _ => filtered
        };

        if (!string.IsNullOrWhiteSpace(query))
        {
            filtered = filtered.Where(
                u =>
                    u.MachineId.Contains(query, StringComparison.OrdinalIgnoreCase)
                    || (u.Note?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (u.Hostname?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (u.IpAddress?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)
                    || u.StatusLabel.Contains(query, StringComparison.OrdinalIgnoreCase));
        }

        foreach (var user in filtered)
        {
            Users.Add(user);
        }

        OnPropertyChanged(nameof(HasUsers));
        UpdateUsersStats();

        if (!string.IsNullOrWhiteSpace(reselectMachineId))
        {
            ReselectUser(reselectMachineId);
        }
    }

    /// <summary>
    /// Counts come from the full list, not the filtered view, and the three categories need not add
    /// up to the total. For example, 10 users with 6 active, 2 without a licence and 1 revoked
    /// leaves 1 user in none of them.
    /// </summary>
    private void UpdateUsersStats()
    {
        var total = _allUsers.Count;
        var active = _allUsers.Count(u => u.IsActive && !u.IsRevoked);
        var notActivated = _allUsers.Count(u => !u.HasLicense && !u.IsRevoked);
        var revoked = _allUsers.Count(u => u.IsRevoked);
        UsersStatsText = string.Format(AppCopy.DeveloperPanel.StatsFormat, total, active, notActivated, revoked);
        OnPropertyChanged(nameof(UsersStatsText));
    }

    private void RefreshActionTargetDisplay()
    {
        OnPropertyChanged(nameof(HasActionTarget));
        OnPropertyChanged(nameof(HasSelectedUserProfile));
        OnPropertyChanged(nameof(ShowManualIdEntry));
        OnPropertyChanged(nameof(ActionTargetStatusLabel));
        OnPropertyChanged(nameof(ActionTargetExpiresLabel));
        OnPropertyChanged(nameof(ActionTargetHostnameDisplay));
        OnPropertyChanged(nameof(ActionTargetIpDisplay));
    }

    private void RefreshFilterButtonStyles()
    {
        OnPropertyChanged(nameof(FilterAllButtonStyle));
        OnPropertyChanged(nameof(FilterActiveButtonStyle));
        OnPropertyChanged(nameof(FilterNotActivatedButtonStyle));
        OnPropertyChanged(nameof(FilterRevokedButtonStyle));
    }

    /// <summary>
    /// Looks both style keys up in application resources each time it is read; WPF's FindResource
    /// throws when a key is missing.
    /// </summary>
    private Style GetFilterButtonStyle(DeveloperUserFilter filter)
    {
        return UserFilter == filter
            ? (Style)Application.Current.FindResource("PillChipSelectedButtonStyle")
            : (Style)Application.Current.FindResource("PillChipButtonStyle");
    }

    partial void OnSelectedSectionIdChanged(string value)
    {
        OnPropertyChanged(nameof(IsUsersSection));
        OnPropertyChanged(nameof(IsSubscriptionSection));
        OnPropertyChanged(nameof(IsManagementSection));
    }

    /// <summary>
    /// Fires only when the value actually changes, so writing the same message twice in a row
    /// raises one notification. Clearing the message never notifies.
    /// </summary>
    partial void OnStatusMessageChanged(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        _trayIconService.ShowNotification("Detour", value, AppNotificationKind.Info);
    }

    /// <summary>
    /// Refilters on every search change without a reselect ID, so a selected row that no longer
    /// matches stays in SelectedUser but drops out of the grid.
    /// </summary>
    partial void OnSearchQueryChanged(string value) => ApplyFilter();

    [RelayCommand]
    private void SelectDeveloperSection(string sectionId) => SelectedSectionId = sectionId;

    /// <summary>
    /// Loads the row's note into the editor and copies its ID into the typed target. Clearing the
    /// selection leaves the typed ID in place, so the last selected user's ID stays available as a
    /// manual target.
    /// </summary>
    partial void OnSelectedUserChanged(DeveloperLicenseUser? value)
    {
        SelectedUserNote = value?.Note ?? string.Empty;
        if (value is not null)
        {
            _syncingTarget = true;
            try
            {
                GenerateTargetMachineId = value.MachineId;
            }
            finally
            {
                _syncingTarget = false;
            }
        }

        OnPropertyChanged(nameof(SelectedUserSummary));
        RefreshActionTargetDisplay();
        OnPropertyChanged(nameof(CanExtendSubscription));
    }

    /// <summary>
    /// A hand-edited ID that differs from the selected row's ID (after trimming, ignoring case)
    /// drops the selection, making the typed text the target.
    /// </summary>
    partial void OnGenerateTargetMachineIdChanged(string value)
    {
        if (_syncingTarget)
        {
            return;
        }

        if (SelectedUser is not null &&
            !string.Equals(SelectedUser.MachineId, value?.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            SelectedUser = null;
        }

        RefreshActionTargetDisplay();
        OnPropertyChanged(nameof(CanExtendSubscription));
    }

    /// <summary>
    /// HasGeneratedCode depends on this field only, so its notification follows each new code.
    /// </summary>
    partial void OnGeneratedLicenseCodeChanged(string value) => OnPropertyChanged(nameof(HasGeneratedCode));

    partial void OnUserFilterChanged(DeveloperUserFilter value)
    {
        ApplyFilter();
        RefreshFilterButtonStyles();
    }
}
