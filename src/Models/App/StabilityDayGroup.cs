/*
 * Groups stability history items under one day label, and Samples is observable so bound views see
 * items being added or removed.
 */
using System.Collections.ObjectModel;

namespace Detour.Models.App;

/// <summary>Группа истории стабильности по дню.</summary>
public sealed class StabilityDayGroup
{
    public required string DayLabel { get; init; }

    public ObservableCollection<StabilityHistoryItem> Samples { get; init; } = new();
}
