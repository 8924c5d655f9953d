/*
 * Turns stored stability-check samples into summary text and day-grouped items for a detail page
 * with a bar chart and a history list. Refresh pulls all samples from the history service and
 * sorts them oldest first. It maps each one to a StabilityHistoryItem carrying local times, an
 * averaged ping, a status label, a quality score and a bar height, then fills the summary strings
 * and rebuilds both grouped collections. Chart groups keep oldest-first order, while history
 * groups come from the same items re-sorted newest first. Refresh runs when the view loads and
 * again on each language change, because most stored text comes from localized copy.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Infrastructure.Navigation;
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.ViewModels.Home;

public sealed partial class StabilityDetailViewModel : ObservableObject
{
    /// <summary>
    /// Bar heights fall between these bounds; the minimum keeps even the worst sample visible as a
    /// sliver.
    /// </summary>
    private const double ChartMaxHeight = 110;
    private const double ChartMinHeight = 6;

    private readonly IStabilityHistoryService _stabilityHistoryService;
    private readonly INavigationCoordinator _navigationCoordinator;
    private readonly ILocalizationService _localizationService;

    [ObservableProperty]
    private bool _hasSamples;

    public ObservableCollection<StabilityDayGroup> ChartDayGroups { get; } = new();

    public ObservableCollection<StabilityDayGroup> HistoryDayGroups { get; } = new();

    [ObservableProperty]
    private string _averageScoreText = "—";

    [ObservableProperty]
    private string _totalChecksText = "0";

    [ObservableProperty]
    private string _lastCheckText = "—";

    public StabilityDetailViewModel(
        IStabilityHistoryService stabilityHistoryService,
        INavigationCoordinator navigationCoordinator,
        ILocalizationService localizationService)
    {
        _stabilityHistoryService = stabilityHistoryService;
        _navigationCoordinator = navigationCoordinator;
        _localizationService = localizationService;
        // On a language change, OnLanguageChanged re-raises the label properties and re-runs
        // Refresh so strings baked into items pick up the new language.
        _localizationService.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// These labels read localized copy on every get, so a PropertyChanged notification is all they
    /// need to update.
    /// </summary>
    public string BackLabel => AppCopy.Home.StabilityBack;
    public string ChartTitle => AppCopy.Home.StabilityChartTitle;
    public string HistoryTitle => AppCopy.Home.StabilityHistoryTitle;
    public string EmptyText => AppCopy.Home.StabilityEmpty;
    public string AverageLabel => AppCopy.Home.StabilityAveragePingLabel;
    public string TotalChecksLabel => AppCopy.Home.StabilityTotalChecksLabel;
    public string LastCheckLabel => AppCopy.Home.StabilityLastCheckLabel;
    public string PingColumnLabel => AppCopy.Home.StabilityPingColumn;

    public void OnViewLoaded()
    {
        Refresh();
    }

    [RelayCommand]
    private void GoBack()
    {
        _navigationCoordinator.NavigateTo("home");
    }

    private void Refresh()
    {
        // Sorting by UTC timestamp before mapping makes items[^1] the latest sample and lets the
        // chart groups run from oldest to newest.
        var items = _stabilityHistoryService.GetSamples()
            .OrderBy(s => s.TimestampUtc)
            .Select(ToHistoryItem)
            .ToList();

        HasSamples = items.Count > 0;

        // With no samples, the summary fields return to placeholders and both groups are emptied,
        // so data from an earlier refresh does not linger.
        if (items.Count == 0)
        {
            AverageScoreText = "—";
            TotalChecksText = "0";
            LastCheckText = "—";
            ChartDayGroups.Clear();
            HistoryDayGroups.Clear();
            return;
        }

        var latencyValues = items
            .Where(i => i.AverageLatencyMs is not null)
            .Select(i => i.AverageLatencyMs!.Value)
            .ToList();

        // The mean ping of items that have one wins; only when no item has a latency does the text
        // fall back to an average score percentage. For example, pings of 40 and 61 average 50.5,
        // which Math.Round's default to-even rounding turns into 50.
        AverageScoreText = latencyValues.Count > 0
            ? FormatPing((int)Math.Round(latencyValues.Average()))
            : ComputeAverageScoreText(items);

        TotalChecksText = items.Count.ToString(CultureInfo.CurrentCulture);

        var last = items[^1];
        // With a ping, the short time is followed by the ping text; without one, the time with
        // seconds is shown instead.
        LastCheckText = last.AverageLatencyMs is not null
            ? $"{last.DisplayDate}, {last.DisplayTimeShort} · {last.PingText}"
            : $"{last.DisplayDate}, {last.DisplayTime}";

        RebuildGroups(items);
    }

    private void RebuildGroups(IReadOnlyList<StabilityHistoryItem> items)
    {
        ChartDayGroups.Clear();
        HistoryDayGroups.Clear();

        foreach (var group in BuildDayGroups(items))
            ChartDayGroups.Add(group);

        // BuildDayGroups only merges adjacent items, so the descending re-sort is what puts the
        // newest day, and the newest sample within it, first.
        foreach (var group in BuildDayGroups(items.OrderByDescending(i => i.TimestampLocal).ToList()))
            HistoryDayGroups.Add(group);
    }

    /// <summary>
    /// Lazily groups runs of consecutive items that share the same DisplayDate string. A group is
    /// yielded when the date changes, and the last one after the loop. Because dates are compared
    /// as culture-formatted strings, the grouping follows the current short-date format.
    /// </summary>
    private static IEnumerable<StabilityDayGroup> BuildDayGroups(IReadOnlyList<StabilityHistoryItem> items)
    {
        string? currentDay = null;
        StabilityDayGroup? current = null;

        foreach (var item in items)
        {
            if (!string.Equals(currentDay, item.DisplayDate, StringComparison.Ordinal))
            {
                if (current is not null)
                    yield return current;

                currentDay = item.DisplayDate;
                current = new StabilityDayGroup { DayLabel = currentDay };
            }

            // current is set at this point because currentDay starts as null, so the first item
            // always opens a group.
            current!.Samples.Add(item);
        }

        if (current is not null)
            yield return current;
    }

    private StabilityHistoryItem ToHistoryItem(StabilitySample sample)
    {
        var local = sample.TimestampUtc.ToLocalTime();
        var averageLatencyMs = ResolveAverageLatency(sample);
        // Times use a fixed 24-hour invariant format so they read the same in every language,
        // while the date follows the current culture.
        var shortTime = local.ToString("HH:mm", CultureInfo.InvariantCulture);
        var longTime = local.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        var pingText = averageLatencyMs is { } avgMs
            ? FormatPing(avgMs)
            : AppCopy.Home.StabilityPingUnavailable;
        var chartBarHeight = ComputeChartBarHeight(sample.Score, averageLatencyMs);

        return new StabilityHistoryItem
        {
            TimestampLocal = local,
            DisplayDate = local.ToString("d", CultureInfo.CurrentCulture),
            DisplayTime = longTime,
            DisplayTimeShort = shortTime,
            StatusLabel = DescribeStatus(sample, averageLatencyMs),
            Score = sample.Score,
            QualityScore = ComputeQualityScore(sample, averageLatencyMs),
            DiscordLatencyMs = sample.DiscordLatencyMs,
            YouTubeLatencyMs = sample.YouTubeLatencyMs,
            AverageLatencyMs = averageLatencyMs,
            PingText = pingText,
            DetailToolTip = BuildDetailToolTip(local, sample, averageLatencyMs, pingText),
            ChartBarHeight = chartBarHeight
        };
    }

    /// <summary>
    /// Averages only the positive latencies of the two services and ignores null, zero or negative
    /// values. Discord 80 with YouTube null gives 80; 80 and 121 give 100.5, which rounds to 100.
    /// With nothing positive, the result is null.
    /// </summary>
    private static int? ResolveAverageLatency(StabilitySample sample)
    {
        var latencies = new[] { sample.DiscordLatencyMs, sample.YouTubeLatencyMs }
            .Where(v => v is > 0)
            .Select(v => v!.Value)
            .ToList();

        return latencies.Count == 0
            ? null
            : (int)Math.Round(latencies.Average());
    }

    /// <summary>
    /// Latency takes precedence over score. It is clamped to 50–2000 ms and mapped linearly so that
    /// 50 ms gives the full 110 and 2000 ms gives 0, raised to 6; for example, 1025 ms gives a
    /// ratio of 0.5 and a height of 55. Without a latency, score 40 gives 44.
    /// </summary>
    private static double ComputeChartBarHeight(int score, int? averageLatencyMs)
    {
        if (averageLatencyMs is { } ms)
        {
            var clamped = Math.Clamp(ms, 50, 2000);
            var ratio = 1.0 - ((clamped - 50) / 1950.0);
            return Math.Max(ChartMinHeight, ChartMaxHeight * ratio);
        }

        return Math.Max(ChartMinHeight, ChartMaxHeight * Math.Clamp(score, 0, 100) / 100.0);
    }

    private static string BuildDetailToolTip(
        DateTime local, StabilitySample sample, int? averageLatency, string pingText)
    {
        var lines = new List<string>
        {
            $"{local.ToString("d", CultureInfo.CurrentCulture)} {local.ToString("HH:mm:ss", CultureInfo.InvariantCulture)}",
            DescribeStatus(sample, averageLatency)
        };

        if (sample.DiscordLatencyMs is { } d)
            lines.Add(string.Format(AppCopy.Home.StabilityDiscordPing, d));
        if (sample.YouTubeLatencyMs is { } y)
            lines.Add(string.Format(AppCopy.Home.StabilityYoutubePing, y));
        if (sample.DiscordLatencyMs is null && sample.YouTubeLatencyMs is null && averageLatency is not null)
            lines.Add(pingText);

        return string.Join('\n', lines);
    }

    private static string FormatPing(int latencyMs) =>
        string.Format(AppCopy.Home.StabilityPingValue, latencyMs);

    /// <summary>
    /// Zero scores are left out so that off checks do not pull the average down; the mean is
    /// printed with no decimals and a percent sign.
    /// </summary>
    private static string ComputeAverageScoreText(IReadOnlyList<StabilityHistoryItem> items)
    {
        var scores = items.Where(i => i.Score > 0).Select(i => i.Score).ToList();
        return scores.Count == 0 ? "—" : $"{scores.Average():0}%";
    }

    /// <summary>
    /// A score of 0 always means off, and scores of 1–99 are described by score even if a ping
    /// exists. Only a full score with a ping is judged by latency.
    /// </summary>
    private static string DescribeStatus(StabilitySample sample, int? averageLatencyMs)
    {
        if (sample.Score == 0)
            return AppCopy.Home.StabilityStatusOff;

        if (sample.Score is > 0 and < 100)
            return DescribeScore(sample.Score);

        if (averageLatencyMs is { } ms)
            return DescribeLatency(ms);

        return DescribeScore(sample.Score);
    }

    /// <summary>
    /// Thresholds are inclusive: 150 ms is still excellent and 151 ms is partial.
    /// </summary>
    private static string DescribeLatency(int latencyMs) =>
        latencyMs switch
        {
            <= 150 => AppCopy.Home.StabilityStatusExcellent,
            <= 500 => AppCopy.Home.StabilityStatusPartial,
            <= 1000 => AppCopy.Home.StabilityStatusSlow,
            _ => AppCopy.Home.StabilityStatusVerySlow
        };

    /// <summary>
    /// Follows the same order of cases as DescribeStatus, so the number and the label shown for a
    /// sample come from the same source.
    /// </summary>
    private static int ComputeQualityScore(StabilitySample sample, int? averageLatencyMs)
    {
        if (sample.Score == 0)
            return 0;

        if (sample.Score is > 0 and < 100)
            return sample.Score;

        if (averageLatencyMs is { } ms)
            return ComputeLatencyQualityScore(ms);

        return sample.Score;
    }

    private static int ComputeLatencyQualityScore(int latencyMs)
    {
        // For example, 245 ms gives (245−50)/1950 = 0.1, a ratio of 0.9, and a score of 90.
        var clamped = Math.Clamp(latencyMs, 50, 2000);
        var ratio = Math.Clamp(1.0 - ((clamped - 50) / 1950.0), 0, 1);

        return (int)Math.Round(ratio * 100);
    }

    /// <summary>
    /// Only exactly 100 counts as excellent; anything from 50 up, including values above 100, is
    /// partial.
    /// </summary>
    private static string DescribeScore(int score) =>
        score switch
        {
            100 => AppCopy.Home.StabilityStatusExcellent,
            >= 50 => AppCopy.Home.StabilityStatusPartial,
            > 0 => AppCopy.Home.StabilityStatusPoor,
            _ => AppCopy.Home.StabilityStatusOff
        };

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(BackLabel));
        OnPropertyChanged(nameof(ChartTitle));
        OnPropertyChanged(nameof(HistoryTitle));
        OnPropertyChanged(nameof(EmptyText));
        OnPropertyChanged(nameof(AverageLabel));
        OnPropertyChanged(nameof(TotalChecksLabel));
        OnPropertyChanged(nameof(LastCheckLabel));
        OnPropertyChanged(nameof(PingColumnLabel));
        // Refresh is needed on top of the notifications because status, ping text and dates were
        // formatted into each item in the previous language.
        Refresh();
    }
}
