/*
 * Runs the startup update window. It checks for an update and closes the window when none is
 * available; otherwise it downloads and applies the package, showing percent progress, and shuts
 * the app down once that succeeds. RunStartupUpdateAsync creates a cancellation source that the
 * Skip command cancels before closing the window, so a pending check or download can be abandoned.
 * A failure, or a missing package location, leaves the window open with a message and skipping
 * enabled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.ViewModels.Update
{
    public sealed partial class UpdateWindowViewModel : ObservableObject
    {
        private readonly IAppUpdateService _updateService;
        private readonly Action _requestClose;
        /// <summary>
        /// Created by each RunStartupUpdateAsync call and null before the first one, so Skip has to
        /// tolerate it being unset.
        /// </summary>
        private CancellationTokenSource? _cts;

        [ObservableProperty]
        private string _statusText = AppCopy.Update.StartupChecking;

        [ObservableProperty]
        private int _progress;

        [ObservableProperty]
        private bool _isIndeterminate = true;

        [ObservableProperty]
        private bool _canSkip;

        [ObservableProperty]
        private bool _isRunning = true;

        public UpdateWindowViewModel(IAppUpdateService updateService, Action requestClose)
        {
            _updateService = updateService;
            _requestClose = requestClose;
        }

        public string Title => AppCopy.Update.WindowTitle;

        public string SkipButtonLabel => AppCopy.Update.SkipButton;

        public async Task RunStartupUpdateAsync()
        {
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            try
            {
                CanSkip = false;
                IsIndeterminate = true;
                StatusText = AppCopy.Update.StartupChecking;

                // ConfigureAwait(true) resumes on the captured context, so the bound property
                // setters that follow run there.
                var check = await _updateService.CheckForUpdatesAsync(ct).ConfigureAwait(true);
                // When Skip has cancelled, the window is already closed and nothing further is
                // shown.
                if (ct.IsCancellationRequested) return;

                if (!check.UpdateAvailable)
                {
                    _requestClose();
                    return;
                }

                // The update is abandoned only when both locations are blank; the check's own
                // message is then shown.
                if (string.IsNullOrWhiteSpace(check.PackageUrl) && string.IsNullOrWhiteSpace(check.DownloadUrl))
                {
                    StatusText = check.Message;
                    IsIndeterminate = false;
                    CanSkip = true;
                    IsRunning = false;
                    return;
                }

                CanSkip = true;
                IsIndeterminate = false;
                Progress = 0;
                StatusText = string.Format(AppCopy.Update.Downloading, 0);

                // Progress<int> posts each report to the context captured here; a report of 42
                // sets Progress to 42 and formats the Downloading text with 42.
                var progress = new Progress<int>(percent =>
                {
                    Progress = percent;
                    StatusText = string.Format(AppCopy.Update.Downloading, percent);
                });

                var result = await _updateService
                    .DownloadAndApplyUpdateAsync(
                        check.PackageUrl,
                        check.DownloadUrl,
                        progress,
                        ct,
                        check.LatestVersion,
                        check.PackageSha256,
                        check.Signature)
                    .ConfigureAwait(true);

                if (ct.IsCancellationRequested) return;

                StatusText = result.Message;
                if (result.Success)
                {
                    App.ShutdownForUpdate();
                    return;
                }

                // A failed apply keeps the window open with the result message so the user can
                // skip.
                CanSkip = true;
                IsRunning = false;
            }
            catch (OperationCanceledException)
            {
                // user skipped
            }
            catch (Exception ex)
            {
                // Any other failure, from either the check or the download, uses the CheckFailed
                // template.
                StatusText = string.Format(AppCopy.Update.CheckFailed, ex.Message);
                CanSkip = true;
                IsRunning = false;
            }
        }

        [RelayCommand]
        private void Skip()
        {
            // Cancelling before closing lets the awaited call in RunStartupUpdateAsync observe the
            // token.
            _cts?.Cancel();
            _requestClose();
        }
    }
}
