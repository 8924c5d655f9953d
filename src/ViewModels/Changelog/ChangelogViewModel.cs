/*
 * Backs a changelog dialog: the constructor reads the current entry once into fixed display
 * properties, and Close marks it seen, then closes the host window with a true dialog result.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Services.App;

namespace Detour.ViewModels.Changelog;

public sealed partial class ChangelogViewModel : ObservableObject
{
    private readonly IChangelogService _changelogService;
    private readonly Window _hostWindow;

    public ChangelogViewModel(IChangelogService changelogService, ILocalizationService localizationService, Window hostWindow)
    {
        _changelogService = changelogService;
        _hostWindow = hostWindow;

        var entry = changelogService.GetCurrentChangelog();
        Header = AppCopy.Changelog.Header;
        CloseLabel = AppCopy.Changelog.Close;
        VersionLine = entry is null ? string.Empty : $"{entry.Version} — {entry.Date}";
        // A null entry leaves VersionLine and Items empty. All texts here are read once in the
        // language current at construction, so a later language change doesn't reach them.
        Items = new ObservableCollection<string>(entry?.GetItems(localizationService.CurrentLanguage) ?? []);
    }

    public string Header { get; }
    public string CloseLabel { get; }
    public string VersionLine { get; }
    public ObservableCollection<string> Items { get; }

    [RelayCommand]
    private void Close()
    {
        _changelogService.MarkSeen();
        // This is the true result the caller's ShowDialog returns.
        _hostWindow.DialogResult = true;
        _hostWindow.Close();
    }
}
