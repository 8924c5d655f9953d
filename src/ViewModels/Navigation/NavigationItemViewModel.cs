/*
 * Bindable navigation entry with identity, title and icon fixed at creation, plus selection,
 * badge, dot and tour-highlight state that can change at runtime.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Detour.Core.Localization;

namespace Detour.ViewModels.Navigation;

public sealed partial class NavigationItemViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private string? _badge;

    [ObservableProperty]
    private bool _showActiveDot;

    [ObservableProperty]
    private bool _isTourHighlighted;

    public required string Id { get; init; }

    public required string Title { get; init; }

    public required string Icon { get; init; }

    public bool IsSectionHeader { get; init; }

    public bool IsEnabled { get; init; } = true;

    /// <summary>
    /// Only disabled items that are not section headers get the coming-soon tooltip.
    /// </summary>
    public string? ToolTip =>
        !IsSectionHeader && !IsEnabled
            ? AppCopy.Nav.ComingSoon
            : null;
}
