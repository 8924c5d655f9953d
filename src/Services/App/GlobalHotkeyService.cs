/*
 * Registers system-wide keyboard shortcuts against the main window's native handle and turns the
 * resulting hotkey messages into starting, stopping or toggling the bypass, or bringing the window
 * forward, on the UI dispatcher. Initialize attaches a message hook at once if the window already
 * has an HwndSource, or else after SourceInitialized fires; attaching then registers every gesture
 * read from app settings. Reload unregisters all action ids and registers again from the current
 * settings, and does nothing until a handle is attached. Hotkey ids are the integer values of
 * HotkeyActionId, so one enum drives registration, unregistration and dispatch.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Detour.Core.Input;
using Detour.Infrastructure.Wpf;
using Detour.Models.App;
using Detour.ViewModels;
using Detour.ViewModels.Bypass;

namespace Detour.Services.App;

public sealed class GlobalHotkeyService : IGlobalHotkeyService, IDisposable
{
    /// <summary>
    /// Window message id that WndProc filters for; every other message passes through untouched.
    /// </summary>
    private const int WmHotkey = 0x0312;

    /// <summary>
    /// Modifier flags in the form RegisterHotKey expects; ToNativeModifiers maps WPF ModifierKeys
    /// onto these.
    /// </summary>
    private const uint ModAlt = 0x0001;
    private const uint ModControl = 0x0002;
    private const uint ModShift = 0x0004;
    private const uint ModWin = 0x0008;
    /// <summary>
    /// Always added, so holding the combination down does not deliver repeated hotkey messages.
    /// </summary>
    private const uint ModNorepeat = 0x4000;

    private readonly IAppSettingsService _appSettingsService;
    private readonly BypassViewModel _bypassViewModel;
    private readonly MainViewModel _mainViewModel;

    /// <summary>
    /// Kept for ActivateMainWindow and so Dispose can unsubscribe from SourceInitialized.
    /// </summary>
    private Window _window;
    private HwndSource _hwndSource;
    /// <summary>
    /// Stays zero until Attach runs; UnregisterAll uses zero to mean nothing can be registered yet.
    /// </summary>
    private IntPtr _hwnd;
    /// <summary>
    /// Stops Attach from hooking twice and keeps Reload from registering before a handle exists.
    /// </summary>
    private bool _isInitialized;

    public GlobalHotkeyService(
        IAppSettingsService appSettingsService,
        BypassViewModel bypassViewModel,
        MainViewModel mainViewModel)
    {
        _appSettingsService = appSettingsService;
        _bypassViewModel = bypassViewModel;
        _mainViewModel = mainViewModel;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    public void Initialize(Window window)
    {
        _window = window;

        // A window that is already shown has a source now and will not raise SourceInitialized
        // again, so it is attached immediately.
        if (PresentationSource.FromVisual(window) is HwndSource source)
        {
            Attach(source);
            return;
        }

        // Otherwise registration waits for the native handle; OnSourceInitialized removes itself
        // after the first call.
        window.SourceInitialized += OnSourceInitialized;
    }

    public void Reload()
    {
        if (!_isInitialized)
        {
            return;
        }

        // RegisterHotKey keeps an older hotkey that has the same window and id, so the old
        // combinations are dropped first, before the new gestures go in.
        UnregisterAll();
        RegisterAll();
    }

    public void Dispose()
    {
        if (_window is not null)
        {
            // Covers a window whose handle was never created, which would leave the handler
            // subscribed.
            _window.SourceInitialized -= OnSourceInitialized;
        }

        // Runs while the handle is still known; after this the hook is removed so no stray
        // WM_HOTKEY reaches Execute.
        UnregisterAll();

        if (_hwndSource is not null)
        {
            _hwndSource.RemoveHook(WndProc);
            _hwndSource = null;
        }

        _isInitialized = false;
    }

    private void OnSourceInitialized(object sender, EventArgs e)
    {
        if (sender is not Window window)
        {
            return;
        }

        window.SourceInitialized -= OnSourceInitialized;

        if (PresentationSource.FromVisual(window) is HwndSource source)
        {
            Attach(source);
        }
    }

    private void Attach(HwndSource source)
    {
        if (_isInitialized)
        {
            return;
        }

        _hwndSource = source;
        _hwnd = source.Handle;
        _hwndSource.AddHook(WndProc);
        _isInitialized = true;
        // Must come after _hwnd is set, because every registration is made against that handle.
        RegisterAll();
    }

    private void RegisterAll()
    {
        AppSettings settings = _appSettingsService.Get();
        // With hotkeys switched off nothing is registered, so a Reload after switching them off
        // leaves no shortcuts active.
        if (!settings.HotkeysEnabled)
        {
            return;
        }

        TryRegister(HotkeyActionId.StartBypass, settings.HotkeyStartBypass);
        TryRegister(HotkeyActionId.StopBypass, settings.HotkeyStopBypass);
        TryRegister(HotkeyActionId.ToggleBypass, settings.HotkeyToggleBypass);
        TryRegister(HotkeyActionId.ShowWindow, settings.HotkeyShowWindow);
    }

    private void TryRegister(HotkeyActionId actionId, string gesture)
    {
        // An empty or unparseable gesture leaves that action without a hotkey while the others
        // still register.
        if (!HotkeyGesture.TryParse(gesture, out ModifierKeys modifiers, out Key key))
        {
            return;
        }

        // Zero means the WPF key has no virtual-key code, so there is nothing to register.
        uint vk = (uint)KeyInterop.VirtualKeyFromKey(key);
        if (vk == 0)
        {
            return;
        }

        uint nativeModifiers = ToNativeModifiers(modifiers);
        // The result is ignored; if another program already owns the combination, this action
        // simply gets no hotkey.
        RegisterHotKey(_hwnd, (int)actionId, nativeModifiers, vk);
    }

    private void UnregisterAll()
    {
        if (_hwnd == IntPtr.Zero)
        {
            return;
        }

        // Every enum id is released whether or not it was registered; failures for unregistered
        // ids are ignored.
        foreach (HotkeyActionId actionId in Enum.GetValues<HotkeyActionId>())
        {
            UnregisterHotKey(_hwnd, (int)actionId);
        }
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg != WmHotkey)
        {
            return IntPtr.Zero;
        }

        // wParam carries the id given to RegisterHotKey; ids outside the enum are left unhandled.
        if (!Enum.IsDefined(typeof(HotkeyActionId), wParam.ToInt32()))
        {
            return IntPtr.Zero;
        }

        HotkeyActionId action = (HotkeyActionId)wParam.ToInt32();
        // Posting through the dispatcher lets the hook return at once and runs the command later
        // on the UI thread.
        Application.Current.Dispatcher.BeginInvoke(() => Execute(action));
        handled = true;
        return IntPtr.Zero;
    }

    /// <summary>
    /// Each command is checked with CanExecute first, so a hotkey pressed in the wrong state does
    /// nothing.
    /// </summary>
    private void Execute(HotkeyActionId action)
    {
        switch (action)
        {
            case HotkeyActionId.StartBypass:
                if (_bypassViewModel.StartCommand.CanExecute(null))
                {
                    _bypassViewModel.StartCommand.Execute(null);
                }

                break;

            case HotkeyActionId.StopBypass:
                if (_bypassViewModel.StopCommand.CanExecute(null))
                {
                    _bypassViewModel.StopCommand.Execute(null);
                }

                break;

            case HotkeyActionId.ToggleBypass:
                // Toggle picks stop or start from IsRunning at the moment the posted action runs.
                if (_bypassViewModel.IsRunning)
                {
                    if (_bypassViewModel.StopCommand.CanExecute(null))
                    {
                        _bypassViewModel.StopCommand.Execute(null);
                    }
                }
                else if (_bypassViewModel.StartCommand.CanExecute(null))
                {
                    _bypassViewModel.StartCommand.Execute(null);
                }

                break;

            case HotkeyActionId.ShowWindow:
                ActivateMainWindow();
                break;
        }
    }

    private void ActivateMainWindow()
    {
        if (_window is null)
        {
            return;
        }

        // Mini mode is switched off first, so the window comes forward in its full layout.
        if (_mainViewModel.IsMiniMode)
        {
            _mainViewModel.IsMiniMode = false;
        }

        WindowActivation.BringToFront(_window);
    }

    private static uint ToNativeModifiers(ModifierKeys modifiers)
    {
        // Example: Ctrl+Shift gives 0x4000 | 0x0002 | 0x0004 = 0x4006.
        uint result = ModNorepeat;
        if (modifiers.HasFlag(ModifierKeys.Alt))
        {
            result |= ModAlt;
        }

        if (modifiers.HasFlag(ModifierKeys.Control))
        {
            result |= ModControl;
        }

        if (modifiers.HasFlag(ModifierKeys.Shift))
        {
            result |= ModShift;
        }

        if (modifiers.HasFlag(ModifierKeys.Windows))
        {
            result |= ModWin;
        }

        return result;
    }
}
