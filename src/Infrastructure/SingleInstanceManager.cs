/*
 * Keeps one copy of the app per session and lets a second launch bring the first copy to the
 * front. The first process to create the named mutex owns it, then listens on two channels: a
 * named auto-reset event and a named pipe. A later launch fails to get the mutex and signals both
 * channels through TryActivateRunningInstance. Either channel marshals the activate callback onto
 * the WPF dispatcher. StartActivationListener must follow a successful TryAcquireOwnership,
 * because the event loop exits when no event was created. Dispose stops both listeners before it
 * releases the mutex.
 */
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Infrastructure.Wpf;
using Detour.Models.App;
using Detour.Services.App;
using Detour.Views.Shell;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Windows;

namespace Detour.Infrastructure;

public sealed class SingleInstanceManager : IDisposable
{
    private const string MutexName = "Local\\Detour.SingleInstance";
    private const string ActivateEventName = "Local\\Detour.SingleInstance.Wake";
    private const string ActivatePipeName = "Detour.SingleInstance.Activate";

    private Mutex? _mutex;
    private EventWaitHandle? _activateEvent;
    private CancellationTokenSource? _listenerCts;
    private bool _ownsMutex;

    public bool TryAcquireOwnership()
    {
        Mutex? mutex = null;
        try
        {
            // initiallyOwned only takes effect when the mutex is new; when the mutex already
            // exists, this handle owns nothing and is dropped.
            mutex = new Mutex(true, MutexName, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }

            TakeOwnership(mutex);
            return true;
        }
        catch (AbandonedMutexException abandoned)
        {
            // A previous owner ended without releasing the mutex, so this instance takes it over
            // as if it were new.
            Mutex claimed = abandoned.Mutex ?? new Mutex(true, MutexName, out _);
            TakeOwnership(claimed);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    public void StartActivationListener(Action activate)
    {
        _listenerCts = new CancellationTokenSource();
        CancellationToken token = _listenerCts.Token;
        // The event loop blocks in WaitOne, so it runs on the thread pool; the pipe loop is
        // asynchronous and returns to the caller at its first await.
        _ = Task.Run(() => WaitForActivationEvent(activate, token), token);
        _ = ListenForActivationPipe(activate, token);
    }

    public static bool TryActivateRunningInstance()
    {
        WindowActivation.AllowForegroundForOtherInstances();

        bool signaled = TrySignalRunningInstance();
        bool activated = WindowActivation.TryActivateOtherInstance();
        if (signaled)
        {
            Thread.Sleep(200);
        }

        // True when either channel took the signal or another instance's window was activated
        // directly.
        return signaled || activated;
    }

    public static void ShowAlreadyRunningMessage()
    {
        try
        {
            new ThemeService(new AppSettingsService()).ApplySavedTheme();
        }
        catch
        {
        }

        AlreadyRunningWindow window = new(
            LocalizationCatalog.ForLanguage(ReadSavedLanguage()).Shell);
        // WPF makes the first window created the MainWindow, so with no other window open this
        // notice can be that MainWindow itself; in that case it is centred on the screen instead.
        Window? owner = Application.Current.MainWindow;
        if (owner is not null && owner != window)
        {
            window.Owner = owner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        window.ShowDialog();
    }

    public static AppLanguage ReadSavedLanguage()
    {
        try
        {
            string settingsPath = Path.Combine(AppDataPaths.Root, "settings.json");
            if (!File.Exists(settingsPath))
            {
                return AppLanguage.Russian;
            }

            // A missing Language, a value that is not a defined enum member, unreadable JSON or
            // any read error all fall back to Russian; a string value makes TryGetInt32 throw, and
            // the outer catch turns that into Russian too.
            JsonDocument doc = JsonDocument.Parse(File.ReadAllText(settingsPath));
            try
            {
                if (doc.RootElement.TryGetProperty("Language", out JsonElement language) &&
                    language.TryGetInt32(out int value) &&
                    Enum.IsDefined(typeof(AppLanguage), value))
                {
                    return (AppLanguage)value;
                }
            }
            finally
            {
                doc.Dispose();
            }
        }
        catch
        {
        }

        return AppLanguage.Russian;
    }

    public void Dispose()
    {
        // Cancelling before the handles are disposed lets both loops stop; a loop still inside
        // WaitOne when the event is disposed ends through ObjectDisposedException.
        _listenerCts?.Cancel();
        try
        {
            _activateEvent?.Set();
        }
        catch
        {
        }

        _listenerCts?.Dispose();
        _listenerCts = null;

        _activateEvent?.Dispose();
        _activateEvent = null;

        if (_mutex is null || !_ownsMutex)
        {
            return;
        }

        try
        {
            // ReleaseMutex throws unless it is called on the thread that acquired the mutex; that
            // failure is ignored, and the handle is still closed.
            _mutex.ReleaseMutex();
        }
        catch
        {
        }

        _mutex.Dispose();
        _mutex = null;
        _ownsMutex = false;
    }

    private void TakeOwnership(Mutex mutex)
    {
        _mutex = mutex;
        _ownsMutex = true;
        _activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ActivateEventName);
        // The event name may already exist with a pending signal, and clearing it keeps that stale
        // signal from activating the window at start-up.
        _activateEvent.Reset();
    }

    private void WaitForActivationEvent(Action activate, CancellationToken token)
    {
        EventWaitHandle? handle = _activateEvent;
        if (handle is null)
        {
            return;
        }

        while (!token.IsCancellationRequested)
        {
            try
            {
                // The timeout lets the loop notice cancellation every 500 ms. The signal Dispose
                // sets to wake it after Cancel is no activation.
                if (handle.WaitOne(500) && !token.IsCancellationRequested)
                {
                    Dispatch(activate);
                }
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
            }
        }
    }

    private static async Task ListenForActivationPipe(Action activate, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // Only one server instance exists at a time, and it is recreated after each
                // client; the bytes read are ignored, so any connection counts as one activation.
                await using NamedPipeServerStream server = new(
                    ActivatePipeName,
                    PipeDirection.In,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                await server.WaitForConnectionAsync(token).ConfigureAwait(false);
                byte[] buffer = new byte[16];
                await server.ReadAsync(buffer, token).ConfigureAwait(false);
                Dispatch(activate);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (IOException)
            {
                // IOExceptions retry after 200 ms and other errors after 500 ms, so a failing pipe
                // does not spin.
                await Task.Delay(200, token).ConfigureAwait(false);
            }
            catch
            {
                await Task.Delay(500, token).ConfigureAwait(false);
            }
        }
    }

    private static bool TrySignalRunningInstance()
    {
        bool signaled = false;
        try
        {
            if (EventWaitHandle.TryOpenExisting(
                    ActivateEventName,
                    out EventWaitHandle? handle))
            {
                using (handle)
                {
                    signaled = handle.Set();
                }
            }
        }
        catch
        {
        }

        // The pipe is tried first, whatever the event result, so a running instance can receive
        // two activations from one launch.
        return TryNotifyViaPipe() || signaled;
    }

    private static bool TryNotifyViaPipe()
    {
        try
        {
            using NamedPipeClientStream client = new(".", ActivatePipeName, PipeDirection.Out);
            // Waits up to 1500 ms for a listener; if there is none, the timeout is caught and the
            // pipe counts as not notified.
            client.Connect(1500);
            client.WriteByte(1);
            client.Flush();
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void Dispatch(Action activate)
    {
        Application? app = Application.Current;
        app?.Dispatcher.InvokeAsync(activate);
    }
}
