using CommunityToolkit.Mvvm.ComponentModel;
using Detour.Models.Zapret;

namespace Detour.Models.Bypass;

/// <summary>One strategy row in the wizard picker chip list.</summary>
public sealed partial class StrategyPickChip : ObservableObject
{
    /// <summary>
    /// Only IsSelected is observable and raises change notifications.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public required BypassStrategy Strategy { get; init; }

    /// <summary>
    /// Reads through to Strategy and raises no change notification of its own.
    /// </summary>
    public string DisplayName => Strategy.DisplayName;
}

/// <summary>Toggleable filter tag for the strategy picker.</summary>
public sealed partial class StrategyTagOption : ObservableObject
{
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Id and Label are fixed at construction; only the selection toggles.
    /// </summary>
    public StrategyTagOption(string id, string label)
    {
        Id = id;
        Label = label;
    }

    public string Id { get; }
    public string Label { get; }
}
