/*
 * Polls the license service on a one-shot timer that re-arms itself after each refresh. The delay
 * depends on whether the license was last seen active, so the cadence changes as soon as a refresh
 * sees a different state. A failed refresh keeps the previous state. Expiry warnings for active,
 * non-trial licenses with an expiry date are raised through the smart notification service when 0
 * to 3 days remain.
 */
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Models.App;

namespace Detour.Services.App;

public sealed class LicenseRefreshService : ILicenseRefreshService, IDisposable
{
    /// <summary>
    /// Inclusive upper bound: 3 days remaining still warns, while 4 does not.
    /// </summary>
    private const int ExpiryWarningDays = 3;

    private readonly ILicenseService _licenseService;
    private readonly ISmartNotificationService _smartNotifications;
    private Timer _timer;
    private bool _isRefreshing;
    private bool _lastKnownActive;

    public LicenseRefreshService(
        ILicenseService licenseService,
        ISmartNotificationService smartNotifications)
    {
        _licenseService = licenseService;
        _smartNotifications = smartNotifications;
        // Read once at construction so that Start can choose the first delay before any refresh
        // has run.
        _lastKnownActive = licenseService.IsActive();
    }

    public void Start()
    {
        ScheduleNext(GetInterval(_lastKnownActive));
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }

    public void Dispose()
    {
        Stop();
    }

    private void ScheduleNext(TimeSpan delay)
    {
        _timer?.Dispose();
        // Single-shot timer with an infinite period; the instance goes in as the state so the
        // callback can stay static, and the returned task is discarded because RefreshAsync
        // catches its own errors.
        _timer = new Timer(
            static value => _ = ((LicenseRefreshService)value!).RefreshAsync(),
            this,
            delay,
            Timeout.InfiniteTimeSpan);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Timer callback must not crash the host.")]
    private async Task RefreshAsync()
    {
        // If a refresh is still in progress when the timer fires, it only re-arms instead of
        // starting a second request.
        if (_isRefreshing)
        {
            ScheduleNext(GetInterval(_lastKnownActive));
            return;
        }

        _isRefreshing = true;
        try
        {
            LicenseStatus status = await _licenseService
                .RefreshStatusAsync()
                .ConfigureAwait(false);

            // The new active flag decides the next delay, for example switching to the inactive
            // interval once a license lapses.
            _lastKnownActive = status.IsActive;
            MaybeNotifyExpiry(status);
        }
        catch
        {
            // Keep last cached state when server is temporarily unavailable.
        }
        finally
        {
            _isRefreshing = false;
            // Rescheduling in finally keeps polling going after both success and failure.
            ScheduleNext(GetInterval(_lastKnownActive));
        }
    }

    private void MaybeNotifyExpiry(LicenseStatus status)
    {
        if (!status.IsActive || status.IsTrial || !status.ExpiresAtUtc.HasValue)
        {
            return;
        }

        if (status.DaysRemaining < 0 || status.DaysRemaining > ExpiryWarningDays)
        {
            return;
        }

        if (status.DaysRemaining == int.MaxValue)
        {
            return;
        }

        // The remaining day count as text, for example "2", goes with the fixed key
        // "license-expiry", and the same number fills the warning message.
        string payload = status.DaysRemaining.ToString();
        _smartNotifications.NotifyOnChange(
            "license-expiry",
            payload,
            "Detour",
            string.Format(AppCopy.License.ExpiringSoon, status.DaysRemaining),
            AppNotificationKind.Warning);
    }

    /// <summary>
    /// Active licenses use LicenseRefreshInterval and inactive ones use
    /// LicenseInactiveRefreshInterval, both taken from server constants.
    /// </summary>
    private static TimeSpan GetInterval(bool isActive)
    {
        return isActive
            ? ServerConstants.LicenseRefreshInterval
            : ServerConstants.LicenseInactiveRefreshInterval;
    }
}
