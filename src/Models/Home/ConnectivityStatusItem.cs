/*
 * Holds one connectivity check row as observable state, so bound UI refreshes when a check writes
 * status, latency or time.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Detour.Models.Home;

public sealed partial class ConnectivityStatusItem : ObservableObject
{
    /// <summary>
    /// Set once at creation and raises no change notification.
    /// </summary>
    public required string Key { get; init; }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _statusText = "—";

    [ObservableProperty]
    private string _detailText = string.Empty;

    [ObservableProperty]
    private bool? _isOk;
    [ObservableProperty]
    private long? _latencyMs;
    [ObservableProperty]
    private DateTime? _checkedAtLocal;
}
