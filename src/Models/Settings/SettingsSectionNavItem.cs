/*
 * One settings navigation entry with fixed Id and Title and a notifying IsSelected flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Detour.Core.Ui;

namespace Detour.Models.Settings;

public sealed partial class SettingsSectionNavItem : ObservableObject
{
    public required string Id { get; init; }

    public required string Title { get; init; }

    /// <summary>
    /// Falls back to the info icon when none is given.
    /// </summary>
    public string Icon { get; init; } = AppIcons.Info;

    [ObservableProperty]
    private bool _isSelected;
}
