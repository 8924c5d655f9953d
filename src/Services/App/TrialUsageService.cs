/*
 * Enforces free-trial limits through the license service; without an active trial, every check
 * passes. Auto-pick runs are counted by the license service against a limit of 3. Bypass time is
 * measured from a session start time and moved into a pending counter. That counter is written to
 * the license store at most once per 60 seconds, except on bypass start and stop, which force the
 * write. One lock guards all session state, and TickBypassSession gives the timed write a chance
 * to run while a bypass is active.
 */
using Detour.Core.Localization;

namespace Detour.Services.App;

/// <summary>Учёт лимитов триала Free (2 ч обхода в день и лимит автоподбора).</summary>
public sealed class TrialUsageService(ILicenseService license) : ITrialUsageService
{
    private const int TrialAutoPickLimit = 3;
    /// <summary>
    /// 7200 seconds are the 2 hours named in TrialBypassDailyHours, which only feeds the limit
    /// message.
    /// </summary>
    private const int TrialBypassDailySeconds = 7200;
    private const int TrialBypassDailyHours = 2;
    private static readonly TimeSpan PersistInterval = TimeSpan.FromSeconds(60);

    private DateTime? _sessionStartedUtc;
    private int _pendingSeconds;
    private readonly object _gate = new();
    /// <summary>
    /// MinValue lets the first unforced write go through without waiting 60 seconds.
    /// </summary>
    private DateTime _lastPersistUtc = DateTime.MinValue;

    public bool IsTrialActive()
    {
        var status = license.GetStatus();
        return status is not null && status.IsActive && status.IsTrial;
    }

    public bool TryBeginAutoPick(out string? errorMessage)
    {
        errorMessage = null;
        if (!IsTrialActive())
        {
            return true;
        }

        if (!license.TryConsumeTrialAutoPick(TrialAutoPickLimit, out _))
        {
            errorMessage = string.Format(FeatureCopy.Trial.AutoPickLimit, TrialAutoPickLimit);
            return false;
        }

        return true;
    }

    public bool TryBeginBypass(out string? errorMessage)
    {
        errorMessage = null;
        // Outside a trial, any session count is dropped so that no time is charged later.
        if (!IsTrialActive())
        {
            lock (_gate)
            {
                _sessionStartedUtc = null;
                _pendingSeconds = 0;
            }

            return true;
        }

        lock (_gate)
        {
            // The forced flush comes first, so the check sees earlier session time already stored.
            PersistPending(force: true);
            if (GetUsedIncludingPending() >= TrialBypassDailySeconds)
            {
                errorMessage = string.Format(
                    FeatureCopy.Trial.BypassDailyLimit,
                    TrialBypassDailyHours);
                return false;
            }

            _sessionStartedUtc = DateTime.UtcNow;
        }

        return true;
    }

    public void OnBypassStopped()
    {
        lock (_gate)
        {
            PersistPending(force: true);
            _sessionStartedUtc = null;
        }
    }

    public void TickBypassSession()
    {
        if (!IsTrialActive())
        {
            return;
        }

        lock (_gate)
        {
            PersistPending(force: false);
        }
    }

    public bool IsBypassQuotaExhausted()
    {
        if (!IsTrialActive())
        {
            return false;
        }

        lock (_gate)
        {
            PersistPending(force: false);
            return GetUsedIncludingPending() >= TrialBypassDailySeconds;
        }
    }

    public string? GetBypassQuotaHint()
    {
        if (!IsTrialActive())
        {
            return null;
        }

        lock (_gate)
        {
            var used = GetUsedIncludingPending();
            var remaining = Math.Max(0, TrialBypassDailySeconds - used);
            // Example: 7000 seconds used leaves 200, shown as 4 minutes. Rounding up and the
            // minimum of 1 mean an exhausted quota still shows 1 minute.
            var minutes = Math.Max(1, (int)Math.Ceiling(remaining / 60.0));
            return string.Format(FeatureCopy.Trial.BypassRemaining, minutes);
        }
    }

    private int GetUsedIncludingPending()
    {
        var persisted = license.GetTrialBypassSecondsUsedToday();
        var currentSession = _sessionStartedUtc.HasValue
            ? (int)Math.Max(0, (DateTime.UtcNow - _sessionStartedUtc.Value).TotalSeconds)
            : 0;
        return persisted + _pendingSeconds + currentSession;
    }

    private void PersistPending(bool force)
    {
        if (_sessionStartedUtc.HasValue)
        {
            // Only whole seconds count: after 1.9 seconds, 1 second is added and the start moves
            // to now, so the 0.9 is not counted.
            var elapsed = (int)Math.Max(0, (DateTime.UtcNow - _sessionStartedUtc.Value).TotalSeconds);
            if (elapsed > 0)
            {
                _pendingSeconds += elapsed;
                _sessionStartedUtc = DateTime.UtcNow;
            }
        }

        if (_pendingSeconds <= 0)
        {
            return;
        }

        if (!force && DateTime.UtcNow - _lastPersistUtc < PersistInterval)
        {
            return;
        }

        // If the trial ended meanwhile, the pending seconds are discarded instead of stored.
        if (!IsTrialActive())
        {
            _pendingSeconds = 0;
            return;
        }

        license.AddTrialBypassSeconds(_pendingSeconds);
        _pendingSeconds = 0;
        _lastPersistUtc = DateTime.UtcNow;
    }
}
