/*
 * Switches the WPF colour palette by replacing one merged ResourceDictionary in the application
 * resources, can save the choice, and then makes open windows re-read their brushes. The System
 * choice is resolved from the Windows registry, and a palette that fails to load falls back to
 * Dark. ApplySavedTheme is the startup entry point; ApplyTheme serves user changes.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Detour.Models.App;
namespace Detour.Services.App;

public sealed class ThemeService : IThemeService
{
    private readonly IAppSettingsService _settingsService;

    public ThemeService(IAppSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public AppTheme CurrentTheme { get; private set; }

    /// <summary>
    /// If the settings cannot be read, it applies Dark. It never persists, so startup does not
    /// overwrite saved settings.
    /// </summary>
    public void ApplySavedTheme()
    {
        try
        {
            var saved = _settingsService.Get().Theme;
            ApplyTheme(saved, persist: false);
        }
        catch
        {
            ApplyTheme(AppTheme.Dark, persist: false);
        }
    }

    /// <summary>
    /// Persists the requested theme (for example System) while CurrentTheme holds the resolved one,
    /// so System is re-resolved on each start.
    /// </summary>
    public void ApplyTheme(AppTheme theme, bool persist = true)
    {
        var resolved = theme == AppTheme.System ? ResolveSystemTheme() : theme;

        try
        {
            SwapPalette(resolved);
        }
        catch when (resolved != AppTheme.Dark)
        {
            SwapPalette(AppTheme.Dark);
            resolved = AppTheme.Dark;
        }

        CurrentTheme = resolved;

        if (persist)
        {
            _settingsService.Update(s => s.Theme = theme);
        }

        RefreshOpenWindows();
    }

    private static void SwapPalette(AppTheme theme)
    {
        // Reading every value before touching the merged dictionaries makes a broken palette throw
        // here, which leaves the old palette in place for ApplyTheme's fallback.
        var palette = LoadPalette(theme);
        PreloadPalette(palette);

        var merged = Application.Current.Resources.MergedDictionaries;
        var existingIndex = FindPaletteDictionaryIndex(merged);
        if (existingIndex >= 0)
        {
            // Replacing at the same index keeps lookup precedence, because later merged
            // dictionaries override earlier ones.
            merged.RemoveAt(existingIndex);
            merged.Insert(existingIndex, palette);
            return;
        }

        // When no palette is found, it goes right after a leading dictionary whose source mentions
        // "Layout", otherwise at the very front.
        var insertIndex = merged.Count > 0
            && (merged[0].Source?.OriginalString?.Contains("Layout", StringComparison.OrdinalIgnoreCase) ?? false)
            ? 1
            : 0;
        merged.Insert(insertIndex, palette);
    }

    private static AppTheme ResolveSystemTheme()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            // Light only when the DWORD is exactly 1. A missing key, a missing value, another type
            // or any exception gives Dark.
            if (key?.GetValue("AppsUseLightTheme") is int appsUseLightTheme && appsUseLightTheme == 1)
            {
                return AppTheme.Light;
            }
        }
        catch
        {
        }

        return AppTheme.Dark;
    }

    /// <summary>
    /// Amoled and Light have their own files; every other value, including Dark, uses Colors.xaml.
    /// </summary>
    private static ResourceDictionary LoadPalette(AppTheme theme) =>
        new()
        {
            Source = new Uri(
                theme switch
                {
                    AppTheme.Amoled => "Resources/Colors.Amoled.xaml",
                    AppTheme.Light => "Resources/Colors.Light.xaml",
                    _ => "Resources/Colors.xaml",
                },
                UriKind.Relative),
        };

    private static void PreloadPalette(ResourceDictionary palette)
    {
        foreach (var key in palette.Keys.Cast<object>().ToArray())
        {
            _ = palette[key];
        }
    }

    /// <summary>
    /// First matches by source name containing "Colors"; for a dictionary with no such source, it
    /// falls back to one defining "BackgroundBrush". Returns -1 when neither is found.
    /// </summary>
    private static int FindPaletteDictionaryIndex(IList<ResourceDictionary> merged)
    {
        for (var i = 0; i < merged.Count; i++)
        {
            var source = merged[i].Source?.OriginalString ?? string.Empty;
            if (source.Contains("Colors", StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        for (var i = 0; i < merged.Count; i++)
        {
            if (merged[i].Contains("BackgroundBrush"))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Rebinds brush resources without calling TriggerResourceChanged on the global Themes ResourceDictionary,
    /// which can leave WPF leaking POBJECT_MODEL / DrawingGroupContent (System Committed Bytes).
    /// </summary>
    private static void RefreshOpenWindows()
    {
        // Each open window is walked in full; UpdateLayout runs first so its visual tree is built
        // before the walk.
        foreach (Window window in Application.Current.Windows)
        {
            window.UpdateLayout();
            InvalidateThemedProperties(window);
            window.InvalidateVisual();
        }
    }

    /// <summary>
    /// Recursive over the whole visual tree. Only the listed brush properties are invalidated, and
    /// only on FrameworkElements, but children of every node are still visited.
    /// </summary>
    private static void InvalidateThemedProperties(DependencyObject root)
    {
        if (root is FrameworkElement fe)
        {
            fe.InvalidateProperty(Control.BackgroundProperty);
            fe.InvalidateProperty(Control.ForegroundProperty);
            fe.InvalidateProperty(Control.BorderBrushProperty);
            fe.InvalidateProperty(TextBlock.ForegroundProperty);
            fe.InvalidateProperty(Border.BackgroundProperty);
            fe.InvalidateProperty(Border.BorderBrushProperty);
            fe.InvalidateProperty(Panel.BackgroundProperty);
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            InvalidateThemedProperties(VisualTreeHelper.GetChild(root, i));
        }
    }
}
