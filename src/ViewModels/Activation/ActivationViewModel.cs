using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Services.App;

namespace Detour.ViewModels.Activation;

/// <summary>
/// The activation window: this machine's ID, the access code with an optional friend's ID, and the
/// licence status. While the window is open the status is re-checked, so a licence bound through the
/// Telegram bot closes it. ActivationSucceeded is raised on the thread that called the command or
/// StartRemoteCheck, the UI thread.
/// </summary>
public sealed partial class ActivationViewModel : ObservableObject
{
    private static readonly TimeSpan RemoteCheckInterval = TimeSpan.FromSeconds(15);

    private readonly ILicenseService _licenseService;
    private CancellationTokenSource? _remoteCheck;

    [ObservableProperty]
    private string _code = string.Empty;

    [ObservableProperty]
    private string _referralCode = string.Empty;

    [ObservableProperty]
    private string _statusMessage;

    public ActivationViewModel(ILicenseService licenseService)
    {
        _licenseService = licenseService;
        _statusMessage = licenseService.GetStatus().DisplayText;
    }

    public event EventHandler? ActivationSucceeded;

    public string MachineId => _licenseService.MachineId;
    public string Header => AppCopy.Activation.Header;
    public string MachineIdTitle => AppCopy.Activation.MachineIdTitle;
    public string MachineIdHint => AppCopy.Activation.MachineIdHint;
    public string CodeTitle => AppCopy.Activation.CodeTitle;
    public string ReferralCodeTitle => AppCopy.Activation.ReferralCodeTitle;
    public string ReferralCodeHint => AppCopy.Activation.ReferralCodeHint;
    public string CopyButtonLabel => AppCopy.Activation.CopyButton;
    public string ActivateButtonLabel => AppCopy.Activation.ActivateButton;
    public string RefreshLicenseButtonLabel => AppCopy.Activation.RefreshLicenseButton;
    public string OpenTelegramBotButtonLabel => AppCopy.Activation.OpenTelegramBotButton;

    /// <summary>The bot's address comes from the licence server's; without one the button is off.</summary>
    public bool CanOpenTelegramBot => !string.IsNullOrEmpty(ServerConstants.TelegramBotUrl);

    public void StartRemoteCheck()
    {
        StopRemoteCheck();
        _remoteCheck = new CancellationTokenSource();
        _ = RemoteCheckAsync(_remoteCheck.Token);
    }

    public void StopRemoteCheck()
    {
        _remoteCheck?.Cancel();
        _remoteCheck = null;
    }

    [RelayCommand]
    private async Task ActivateAsync()
    {
        var referral = string.IsNullOrWhiteSpace(ReferralCode) ? null : ReferralCode.Trim();
        var result = await _licenseService.ActivateAsync(Code, referral);
        StatusMessage = result.Message;
        if (result.Success && result.Status.IsActive)
            OnActivated();
    }

    [RelayCommand]
    private async Task RefreshStatusAsync()
    {
        try
        {
            var status = await _licenseService.RefreshStatusAsync();
            StatusMessage = status.DisplayText;
            if (status.IsActive)
                OnActivated();
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
        }
    }

    [RelayCommand]
    private void CopyMachineId()
    {
        System.Windows.Clipboard.SetText(MachineId);
        StatusMessage = AppCopy.Activation.MachineIdCopied;
    }

    /// <summary>The bot binds the machine whose ID it is started with.</summary>
    [RelayCommand(CanExecute = nameof(CanOpenTelegramBot))]
    private void OpenTelegramBot()
    {
        var url = $"{ServerConstants.TelegramBotUrl}?start={Uri.EscapeDataString(MachineId)}";
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        StatusMessage = AppCopy.Activation.TelegramBotOpened;
    }

    /// <summary>
    /// Continues on the caller's context, so the event reaches the window on its own thread. A
    /// failed check waits for the next tick.
    /// </summary>
    private async Task RemoteCheckAsync(CancellationToken token)
    {
        using var timer = new PeriodicTimer(RemoteCheckInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(token))
            {
                try
                {
                    if ((await _licenseService.RefreshStatusAsync(token)).IsActive)
                    {
                        OnActivated();
                        return;
                    }
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void OnActivated()
    {
        StopRemoteCheck();
        ActivationSucceeded?.Invoke(this, EventArgs.Empty);
    }
}
