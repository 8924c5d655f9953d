/*
 * Reads the release notes from a JSON asset once, on first use, and serves them per language. The
 * service compares the stored last-seen version with the running version to decide whether to show
 * the notes. MarkSeen stores the running version, so the notes stay hidden until the version
 * changes. The nested DTO maps the JSON, and its shared Items list fills any language list that is
 * empty.
 */
using System.IO;
using System.Text.Json;
using Detour.Models.App;

namespace Detour.Services.App;

/// <summary>Запись changelog на одной версии (выбирается по языку).</summary>
public sealed record ChangelogEntry(
    string Version,
    string Date,
    IReadOnlyList<string> ItemsRu,
    IReadOnlyList<string> ItemsEn)
{
    /// <summary>
    /// English prefers ItemsEn and every other language prefers ItemsRu. An empty preferred list
    /// falls back to the other one, which may also be empty.
    /// </summary>
    public IReadOnlyList<string> GetItems(AppLanguage language) =>
        language == AppLanguage.English
            ? (ItemsEn.Count > 0 ? ItemsEn : ItemsRu)
            : (ItemsRu.Count > 0 ? ItemsRu : ItemsEn);
}

public sealed record ChangelogReleaseDisplay(string VersionLine, IReadOnlyList<string> Items);

public sealed class ChangelogService : IChangelogService
{
    private readonly IAppSettingsService _settingsService;
    private readonly ILocalizationService _localizationService;
    private readonly Lazy<IReadOnlyList<ChangelogEntry>> _entries;

    public ChangelogService(IAppSettingsService settingsService, ILocalizationService localizationService)
    {
        _settingsService = settingsService;
        _localizationService = localizationService;
        // Lazy defers reading the file until an entry is first needed, then keeps the result for
        // the life of the service.
        _entries = new Lazy<IReadOnlyList<ChangelogEntry>>(LoadEntries);
    }

    public bool ShouldShowChangelog()
    {
        var currentVersion = Core.AppVersion.DisplayVersion;
        var lastSeen = _settingsService.Get().LastSeenVersion;

        // A blank last-seen version means the notes were never marked seen, so they show whenever
        // any entry exists.
        if (string.IsNullOrWhiteSpace(lastSeen))
        {
            return GetCurrentChangelog() is not null;
        }

        return !string.Equals(lastSeen, currentVersion, StringComparison.OrdinalIgnoreCase)
               && GetCurrentChangelog() is not null;
    }

    public ChangelogEntry? GetCurrentChangelog()
    {
        // Strips leading 'v' or 'V' so the version matches entry numbers, for example "v1.5.0"
        // becomes "1.5.0".
        var current = Core.AppVersion.DisplayVersion.TrimStart('v', 'V');
        // With no entry for the running version, the first entry is returned, so the result is
        // null only when the list is empty.
        return _entries.Value.FirstOrDefault(e => e.Version.Equals(current, StringComparison.OrdinalIgnoreCase))
               ?? _entries.Value.FirstOrDefault();
    }

    public IReadOnlyList<ChangelogReleaseDisplay> GetReleaseHistory()
    {
        var language = _localizationService.CurrentLanguage;
        // Each VersionLine joins the version and the date with a dash, and its items follow the
        // current language.
        return _entries.Value
            .Select(e => new ChangelogReleaseDisplay(
                $"{e.Version} — {e.Date}",
                e.GetItems(language)))
            .ToList();
    }

    public void MarkSeen()
    {
        // Stores the untrimmed display version, which is the same form ShouldShowChangelog
        // compares against.
        _settingsService.Update(s => s.LastSeenVersion = Core.AppVersion.DisplayVersion);
    }

    private static IReadOnlyList<ChangelogEntry> LoadEntries()
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", "changelog.json");
            if (!File.Exists(path))
            {
                // A missing file, or any read or parse error below, falls back to the single
                // built-in entry.
                return GetDefaultEntries();
            }

            var json = File.ReadAllText(path);
            // Case-insensitive names let keys such as "version" or "itemsRu" bind to these
            // properties.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // A JSON null gives an empty list, so no changelog is ever shown.
            var dtos = JsonSerializer.Deserialize<List<ChangelogEntryDto>>(json, options) ?? [];
            return dtos.Select(d => d.ToEntry()).ToList();
        }
        catch
        {
            return GetDefaultEntries();
        }
    }

    private static IReadOnlyList<ChangelogEntry> GetDefaultEntries()
    {
        return
        [
            new ChangelogEntry("1.5.0", "2026-06-23",
                ["Приложение переименовано в Detour"],
                ["App renamed to Detour"])
        ];
    }

    private sealed class ChangelogEntryDto
    {
        public string Version { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
        public List<string> Items { get; set; } = [];
        public List<string> ItemsRu { get; set; } = [];
        public List<string> ItemsEn { get; set; } = [];

        public ChangelogEntry ToEntry()
        {
            // A per-language list wins when it has items. Otherwise the shared Items list is used,
            // so a file with only Items shows the same list in both languages.
            var ru = ItemsRu.Count > 0 ? ItemsRu : Items;
            var en = ItemsEn.Count > 0 ? ItemsEn : Items;
            return new ChangelogEntry(Version, Date, ru, en);
        }
    }
}
