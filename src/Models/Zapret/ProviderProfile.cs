using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Detour.Models.Zapret;

/// <summary>
/// Профиль провайдера: ID, отображаемое имя, подсказка и упорядоченный
/// список strategy-id, которые стоит пробовать первыми для этого ISP.
/// </summary>
public sealed record ProviderProfile(
    string Id,
    string Name,
    string Hint,
    string[] StrategyIds);

/// <summary>
/// Результат быстрого авто-выбора стратегии: успех, сводка,
/// выбранная стратегия и журнал шагов.
/// </summary>
public sealed record QuickFixResult(
    bool Success,
    string Summary,
    BypassStrategy? Strategy,
    IReadOnlyList<string> Log);

/// <summary>
/// Результат проверки доступности для QuickConnect по каждому сервису.
/// </summary>
public sealed record QuickConnectivityResult(
    IReadOnlyList<QuickConnectivityItem> Items)
{
    /// <summary>
    /// Lookups match names case-insensitively and take the first match when names repeat; a missing
    /// service reads as not OK.
    /// </summary>
    public bool DiscordOk    => Get("Discord")?.IsOk   ?? false;
    public bool YouTubeOk    => Get("YouTube")?.IsOk   ?? false;
    public bool TelegramOk   => Get("Telegram")?.IsOk  ?? false;
    /// <summary>
    /// A missing service reads as "—" rather than null.
    /// </summary>
    public string DiscordMessage    => Get("Discord")?.Message    ?? "—";
    public string YouTubeMessage    => Get("YouTube")?.Message   ?? "—";
    public string TelegramMessage   => Get("Telegram")?.Message  ?? "—";
    /// <summary>
    /// Null means either the service is missing or it has no latency recorded.
    /// </summary>
    public long? DiscordLatencyMs    => Get("Discord")?.LatencyMs;
    public long? YouTubeLatencyMs    => Get("YouTube")?.LatencyMs;
    public long? TelegramLatencyMs   => Get("Telegram")?.LatencyMs;
    /// <summary>
    /// Items.Count is checked because All() returns true on an empty list, so an empty check result
    /// reports false here.
    /// </summary>
    public bool AllOk => Items.Count > 0 && Items.All(i => i.IsOk);
    /// <summary>
    /// Every property rescans Items, so each access is linear in the item count.
    /// </summary>
    private QuickConnectivityItem? Get(string name) =>
        Items.FirstOrDefault(i => i.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
}

public sealed record QuickConnectivityItem(
    string Name,
    bool IsOk,
    string Message,
    long? LatencyMs = null);

/// <summary>
/// Готовый пресет «сценарий пользователя» — список стратегий и, при
/// необходимости, режимы game-filter и ipset.
/// </summary>
public sealed record ScenarioProfile(
    string Id,
    string Name,
    string Hint,
    string[] StrategyIds,
    GameFilterMode? GameFilterMode = null,
    IpsetFilterMode? IpsetMode = null);

/// <summary>
/// Каталог стратегий: версия каталога и список записей.
/// </summary>
public sealed class StrategyCatalog
{
    public int CatalogVersion { get; set; }
    /// <summary>
    /// Starts empty, so it stays non-null when the JSON omits this property.
    /// </summary>
    public List<StrategyCatalogEntry> Strategies { get; set; } = new();
}

public sealed class StrategyCatalogEntry
{
    /// <summary>Идентификатор стратегии</summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>Человекочитаемая подпись</summary>
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>Аргументы стратегии</summary>
    public string Arguments { get; set; } = string.Empty;
}

/// <summary>
/// Результат одной curl-пробы по одному домену. См. <see cref="CurlProbeStatus"/>.
/// </summary>
public sealed record CurlProbeResult(string Label, CurlProbeStatus Status);
