/*
 * Code-behind for the main window. It restores and saves window geometry through the settings
 * service and switches between a resizable normal layout and a fixed mini layout whenever the view
 * model raises MiniModeChanged. Two sizes are tracked: the window's current size and a remembered
 * normal size that mini mode keeps aside so leaving it restores the earlier dimensions. A
 * decorative layer is collapsed while the window is hidden or minimized.
 */
using System.Windows;
using System.Windows.Input;
using Detour.Infrastructure.Wpf;
using Detour.Models.App;
using Detour.Services.App;
using Detour.ViewModels;
using Detour.ViewModels.Shell;
using Detour.Views.Shell;

namespace Detour.Views;

/// <summary>
/// Главное окно приложения с кастомным заголовком и поддержкой мини-режима.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Mini mode is always exactly 340×240 with resizing disabled.
    /// </summary>
    private const double MiniWidth = 340.0;
    private const double MiniHeight = 240.0;

    private readonly IAppSettingsService _settingsService;
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Remembered normal size: seeded in OnLoaded, captured on entering mini mode, and persisted by
    /// ApplyMiniMode and OnClosing.
    /// </summary>
    private double _normalWidth;
    private double _normalHeight;

    /// <summary>
    /// Инициализирует экземпляр <see cref="MainWindow"/> с привязанными сервисами.
    /// </summary>
    /// <param name="viewModel">Главный view-model.</param>
    /// <param name="settingsService">Сервис чтения/сохранения настроек (размер окна и т.п.).</param>
    /// <param name="toastHost">Хост ненавязчивых toast-сообщений оболочки.</param>
    public MainWindow(MainViewModel viewModel, IAppSettingsService settingsService, ToastHostViewModel toastHost)
    {
        _settingsService = settingsService;
        _viewModel = viewModel;

        InitializeComponent();
        DataContext = viewModel;
        ToastHost.DataContext = toastHost;

        MinWidth = 780;
        MinHeight = 460;

        // The 6-pixel edge resize is active only while not in mini mode.
        WindowResizeHelper.Attach(this, 6, () => !_viewModel.IsMiniMode);

        Loaded += OnLoaded;
        Closing += OnClosing;
        IsVisibleChanged += OnIsVisibleChanged;
        StateChanged += OnStateChanged;
        viewModel.MiniModeChanged += OnMiniModeChanged;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) =>
        UpdateAuroraRenderState();

    private void OnStateChanged(object? sender, EventArgs e) =>
        UpdateAuroraRenderState();

    /// <summary>
    /// Скрывает Aurora-слой при свёрнутом или скрытом окне, чтобы он не отрисовывался впустую.
    /// </summary>
    private void UpdateAuroraRenderState()
    {
        bool shouldRender = IsVisible && WindowState != WindowState.Minimized;
        AuroraLayer.Visibility = shouldRender ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RestoreWindowGeometry(AppSettings settings)
    {
        // Minimums depend on the saved mode. For example, a saved width of 340 in normal mode
        // fails the 780 check, so the window falls back to 920×580. Position is restored only when
        // the size is valid and both coordinates are present.
        var minW = settings.IsMiniMode ? 300.0 : 780.0;
        var minH = settings.IsMiniMode ? 220.0 : 460.0;

        if (settings.WindowWidth is double width and > 0
            && width >= minW
            && settings.WindowHeight is double height and > 0
            && height >= minH)
        {
            Width = width;
            Height = height;

            if (settings.WindowLeft.HasValue && settings.WindowTop.HasValue)
            {
                Left = settings.WindowLeft.Value;
                Top = settings.WindowTop.Value;
            }
            return;
        }

        // Первый запуск или сохранённый размер некорректен (например, из мини-режима).
        Width = settings.IsMiniMode ? MiniWidth : 920;
        Height = settings.IsMiniMode ? MiniHeight : 580;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var settings = _settingsService.Get();
        RestoreWindowGeometry(settings);

        // A missing, non-positive or too-small remembered size, for example 600 wide, becomes the
        // 920×580 default.
        _normalWidth = settings.NormalWindowWidth is > 0 and >= 780 ? settings.NormalWindowWidth.Value : 920;
        _normalHeight = settings.NormalWindowHeight is > 0 and >= 460 ? settings.NormalWindowHeight.Value : 580;

        if (_viewModel.IsMiniMode)
        {
            // ApplyMiniMode keeps the current size as the normal one, so it starts from the
            // remembered normal size rather than the restored mini size.
            Width = _normalWidth;
            Height = _normalHeight;
            ApplyMiniMode(true);
        }

        UpdateAuroraRenderState();
    }

    private void OnMiniModeChanged(object? sender, bool isMiniMode)
    {
        ApplyMiniMode(isMiniMode);
    }

    private void ApplyMiniMode(bool isMiniMode)
    {
        if (isMiniMode)
        {
            _normalWidth = Width;
            _normalHeight = Height;

            MinWidth = 300;
            MinHeight = 220;
            Width = MiniWidth;
            Height = MiniHeight;
            ResizeMode = ResizeMode.NoResize;
        }
        else
        {
            MinWidth = 780;
            MinHeight = 460;
            // Leaving mini mode uses the remembered size unless it is 300 or less in width or 220
            // or less in height, in which case the defaults apply.
            Width = _normalWidth > 300 ? _normalWidth : 920;
            Height = _normalHeight > 220 ? _normalHeight : 580;
            ResizeMode = ResizeMode.CanResize;
        }

        // The remembered normal size is persisted on every switch, so it survives a crash before
        // the window closes.
        _settingsService.Update(s =>
        {
            s.NormalWindowWidth = _normalWidth;
            s.NormalWindowHeight = _normalHeight;
        });
    }


    private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // Current geometry is always saved. The normal size is overwritten only outside mini mode
        // so the 340×240 mini size never replaces it.
        _settingsService.Update(s =>
        {
            s.WindowLeft = Left;
            s.WindowTop = Top;
            s.WindowWidth = Width;
            s.WindowHeight = Height;
            if (!_viewModel.IsMiniMode)
            {
                s.NormalWindowWidth = Width;
                s.NormalWindowHeight = Height;
            }
        });
    }

    private void TitleBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A double-click toggles maximize only in normal mode; any other press starts a drag,
        // which works because this handler runs on a left-button press.
        if (e.ClickCount == 2 && !_viewModel.IsMiniMode)
        {
            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
            return;
        }

        DragMove();
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e) =>
        WindowState = WindowState.Minimized;

    private void CloseButton_Click(object sender, RoutedEventArgs e) =>
        Close();
}
