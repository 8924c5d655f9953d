/*
 * Loads the app settings from settings.json under the app data root, keeps one cached copy for the
 * process and writes it back on save. Get reads the file once, cleans the window geometry, runs
 * the version migrations and saves if any of them changed something. A file that can't be read, or
 * is empty or malformed, is replaced by defaults; the empty and malformed cases are copied aside
 * first. Save, Update and the exports all work on the same cached object, so Get never reads the
 * disk again once it has a value.
 */
using System.IO;
using System.Text.Json;
using Detour.Core.Constants;
using Detour.Models.App;

namespace Detour.Services.App;

public sealed class AppSettingsService : IAppSettingsService
{
    /// <summary>
    /// ApplyMigrations runs every step whose threshold is above a file's SettingsVersion, then
    /// stamps this value, so a file already at 6 skips all versioned steps.
    /// </summary>
    private const int CurrentSettingsVersion = 6;
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _settingsPath;
    /// <summary>
    /// Null until the first Get. After that Get returns this same instance, so callers that mutate
    /// it without Save change memory but not disk.
    /// </summary>
    private AppSettings? _cached;

    public AppSettingsService()
    {
        _settingsPath = Path.Combine(AppDataPaths.Root, "settings.json");
    }

    public AppSettings Get()
    {
        if (_cached is not null)
        {
            return _cached;
        }

        // A missing file yields migrated defaults that are not saved; the file is created on the
        // first Save.
        if (!File.Exists(_settingsPath))
        {
            _cached = new AppSettings();
            ApplyMigrations(_cached, string.Empty);
            return _cached;
        }

        string json;
        try
        {
            json = File.ReadAllText(_settingsPath);
        }
        catch
        {
            // A read failure is not treated as corruption, so no backup is made before defaults
            // are written.
            return RecoverDefaults();
        }

        if (string.IsNullOrWhiteSpace(json))
        {
            return RecoverDefaults(backupCorrupt: true);
        }

        try
        {
            // A file holding the JSON literal null deserializes to null, so defaults are used.
            // Geometry is cleaned before migrating, so a migration save writes only valid sizes.
            _cached = JsonSerializer.Deserialize<AppSettings>(json, JsonOptions) ?? new AppSettings();
            SanitizeGeometry(_cached);
            // The raw text lets migrations spot keys that are absent from the file, which
            // deserialized defaults can't reveal.
            if (ApplyMigrations(_cached, json))
            {
                Save(_cached);
            }

            return _cached;
        }
        catch (JsonException)
        {
            // Only JsonException leads to recovery; other exceptions, including a failing Save,
            // propagate to the caller.
            return RecoverDefaults(backupCorrupt: true);
        }
    }

    /// <summary>
    /// The cache is set before saving, so a failed write still leaves working defaults in memory
    /// for the rest of the process.
    /// </summary>
    private AppSettings RecoverDefaults(bool backupCorrupt = false)
    {
        if (backupCorrupt)
        {
            TryBackupCorruptSettings();
        }

        _cached = new AppSettings();
        ApplyMigrations(_cached, string.Empty);
        try
        {
            Save(_cached);
        }
        catch
        {
            // Keep in-memory defaults if disk save fails.
        }

        return _cached;
    }

    private void TryBackupCorruptSettings()
    {
        try
        {
            if (!File.Exists(_settingsPath))
            {
                return;
            }

            // The suffix follows the pattern yyyyMMdd-HHmmss, so two failures in the same second
            // keep only the later copy.
            var backupPath = _settingsPath + $".bak-{DateTime.Now:yyyyMMdd-HHmmss}";
            File.Copy(_settingsPath, backupPath, overwrite: true);
        }
        catch
        {
            // Best-effort backup only.
        }
    }

    /// <summary>
    /// The argument is sanitized in place and becomes the cache before the write, so the cache
    /// holds it even if WriteAllText throws.
    /// </summary>
    public void Save(AppSettings settings)
    {
        SanitizeGeometry(settings);
        _cached = settings;
        File.WriteAllText(_settingsPath, JsonSerializer.Serialize(settings, JsonOptions));
    }

    /// <summary>
    /// configure mutates the cached instance itself, so if it throws, its partial changes stay in
    /// memory unsaved.
    /// </summary>
    public void Update(Action<AppSettings> configure)
    {
        var settings = Get();
        configure(settings);
        Save(settings);
    }

    public string ExportJson() => JsonSerializer.Serialize(Get(), JsonOptions);

    /// <summary>
    /// A JSON round trip gives a separate copy, so redacting the secret leaves the cached settings
    /// untouched.
    /// </summary>
    public string ExportJsonForSupport()
    {
        var settings = JsonSerializer.Deserialize<AppSettings>(ExportJson(), JsonOptions) ?? new AppSettings();
        if (!string.IsNullOrWhiteSpace(settings.TelegramProxySecret))
        {
            settings.TelegramProxySecret = "***REDACTED***";
        }

        return JsonSerializer.Serialize(settings, JsonOptions);
    }

    /// <summary>
    /// Positions must be finite and above 0, otherwise they become null. Sizes must also reach a
    /// minimum: 300x220 in mini mode, 780x460 otherwise, and always 780x460 for the normal-size
    /// fields. Outside mini mode, sizes are also capped at 920x580. Example: a non-mini width of
    /// 1200 becomes 920, and a width of 500 becomes null.
    /// </summary>
    private static void SanitizeGeometry(AppSettings settings)
    {
        settings.WindowLeft = Sanitize(settings.WindowLeft);
        settings.WindowTop = Sanitize(settings.WindowTop);
        var minimumWidth = settings.IsMiniMode ? 300d : 780d;
        var minimumHeight = settings.IsMiniMode ? 220d : 460d;
        settings.WindowWidth = SanitizeWindowSize(settings.WindowWidth, minimumWidth);
        settings.WindowHeight = SanitizeWindowSize(settings.WindowHeight, minimumHeight);
        settings.NormalWindowWidth = SanitizeWindowSize(settings.NormalWindowWidth, 780d);
        settings.NormalWindowHeight = SanitizeWindowSize(settings.NormalWindowHeight, 460d);

        if (!settings.IsMiniMode)
        {
            settings.WindowWidth = ClampToDefault(settings.WindowWidth, 920);
            settings.WindowHeight = ClampToDefault(settings.WindowHeight, 580);
            settings.NormalWindowWidth = ClampToDefault(settings.NormalWindowWidth, 920);
            settings.NormalWindowHeight = ClampToDefault(settings.NormalWindowHeight, 580);
        }
    }

    private static double? Sanitize(double? value)
    {
        return value is null || double.IsNaN(value.Value) || double.IsInfinity(value.Value) || value.Value <= 0
            ? null
            : value;
    }

    private static double? SanitizeWindowSize(double? value, double minimum)
    {
        var sanitized = Sanitize(value);
        return sanitized is null || sanitized.Value < minimum ? null : sanitized;
    }

    private static double? ClampToDefault(double? value, double maximum)
    {
        return value is null ? null : Math.Min(value.Value, maximum);
    }

    /// <summary>
    /// Returns whether anything changed, so Get knows to save. Steps are cumulative: a version-1
    /// file passes through every step.
    /// </summary>
    private static bool ApplyMigrations(AppSettings settings, string rawJson)
    {
        var changed = false;

        if (!string.IsNullOrWhiteSpace(rawJson))
        {
            try
            {
                using var document = JsonDocument.Parse(rawJson);
                // Only files with text reach this check. A missing CheckUpdatesOnStartup key
                // forces the flag on.
                if (!document.RootElement.TryGetProperty(nameof(AppSettings.CheckUpdatesOnStartup), out _))
                {
                    settings.CheckUpdatesOnStartup = true;
                    changed = true;
                }
            }
            catch (JsonException)
            {
                settings.CheckUpdatesOnStartup = true;
                changed = true;
            }
        }

        if (settings.SettingsVersion < 2)
        {
            settings.CheckUpdatesOnStartup = true;
            changed = true;
        }

        if (settings.SettingsVersion < 3)
        {
            // Overwrites any hotkeys already in the file, not only missing ones.
            settings.HotkeysEnabled = true;
            settings.HotkeyStartBypass = "Ctrl+Alt+B";
            settings.HotkeyStopBypass = "Ctrl+Alt+Shift+B";
            settings.HotkeyShowWindow = "Ctrl+Alt+D";
            changed = true;
        }

        if (settings.SettingsVersion < 4)
        {
            // Only ever sets HasCompletedAppTour. changed is set anyway, so the new version gets
            // saved.
            if (settings.HasCompletedOnboarding)
            {
                settings.HasCompletedAppTour = true;
            }

            changed = true;
        }

        if (settings.SettingsVersion < 5)
        {
            // Rewrites the marker in the last and favorite ids, and in the ids and display names
            // of history and comparison entries. Comparisons may be null; history is enumerated
            // directly.
            if (TryMigrateStrategyId(settings.LastStrategyId, out var migratedLast))
            {
                settings.LastStrategyId = migratedLast;
                changed = true;
            }

            if (TryMigrateStrategyId(settings.FavoriteStrategyId, out var migratedFavorite))
            {
                settings.FavoriteStrategyId = migratedFavorite;
                changed = true;
            }

            foreach (var entry in settings.StrategyHistory)
            {
                if (TryMigrateStrategyId(entry.StrategyId, out var migratedHistoryId))
                {
                    entry.StrategyId = migratedHistoryId;
                    changed = true;
                }

                if (TryMigrateStrategyId(entry.DisplayName, out var migratedHistoryName))
                {
                    entry.DisplayName = migratedHistoryName;
                    changed = true;
                }
            }

            foreach (var entry in settings.StrategyComparisons ?? [])
            {
                if (TryMigrateStrategyId(entry.StrategyId, out var migratedCompareId))
                {
                    entry.StrategyId = migratedCompareId;
                    changed = true;
                }

                if (TryMigrateStrategyId(entry.DisplayName, out var migratedCompareName))
                {
                    entry.DisplayName = migratedCompareName;
                    changed = true;
                }
            }
        }

        if (settings.SettingsVersion < 6)
        {
            // Only a null list is filled; an existing one is kept.
            settings.BypassExcludeDomains ??= [];
            changed = true;
        }

        if (settings.SettingsVersion < CurrentSettingsVersion)
        {
            settings.SettingsVersion = CurrentSettingsVersion;
            changed = true;
        }

        return changed;
    }

    private static bool TryMigrateStrategyId(string? value, out string migrated)
    {
        // Null or empty gives an empty string and false. Otherwise every ordinal, case-sensitive
        // occurrence of the marker is replaced.
        if (string.IsNullOrEmpty(value) || !value.Contains("DiscordFix", StringComparison.Ordinal))
        {
            migrated = value ?? string.Empty;
            return false;
        }

        migrated = value.Replace("DiscordFix", "Detour", StringComparison.Ordinal);
        return true;
    }
}
