/*
 * Decides whether this machine has an active license by combining a locally stored license state
 * file with a revocation service and, when one is configured, a remote license server. Load reads
 * and caches the state, checking an HMAC integrity tag; Save re-signs it, writes it back and
 * updates the cache, so callers change the cached object and then call Save. GetStatus refreshes
 * the remote sources, clears the local license on revocation and adopts or merges an active remote
 * snapshot. Activation codes go to the server when it is configured and are otherwise checked
 * offline against the machine hash. A separate marker file records trial use.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Detour.Core.Constants;
using Detour.Core.Licensing;
using Detour.Core.Localization;
using Detour.Core.Security;
using Detour.Models.App;

namespace Detour.Services.App;

public sealed class LicenseService : ILicenseService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly ILicenseRevocationService _revocation;
    private readonly IRemoteLicenseService _remote;
    private readonly ILicenseSyncService _sync;
    private readonly string _licensePath;
    private readonly string _trialMarkerPath;
    /// <summary>
    /// Single in-memory copy of the state shared by every method; Load hands out this same
    /// instance, so changes are only in memory until Save runs.
    /// </summary>
    private LicenseState? _cached;
    /// <summary>
    /// Last status seen by PublishStatusIfChanged, used to suppress duplicate StatusChanged events.
    /// </summary>
    private LicenseStatus? _publishedStatus;

    public event EventHandler<LicenseStatus>? StatusChanged;

    public LicenseService(
        ILicenseRevocationService revocation,
        IRemoteLicenseService remote,
        ILicenseSyncService sync)
    {
        _revocation = revocation;
        _remote = remote;
        _sync = sync;
        var root = AppDataPaths.Root;
        _licensePath = Path.Combine(root, "license.json");
        _trialMarkerPath = Path.Combine(root, "trial.consumed.bin");
    }

    public string MachineId => MachineFingerprint.DisplayId;

    /// <summary>
    /// The local status decides how hard to refresh. An active local license forces a revocation
    /// refresh, while an inactive one refreshes only when stale. Revocation is then checked before
    /// any remote data is trusted, and it wipes the local file. This method does file I/O and calls
    /// the refresh services on every call.
    /// </summary>
    public LicenseStatus GetStatus()
    {
        if (LicenseDeveloperExemption.IsCurrentMachine())
            return new LicenseStatus(true, null, int.MaxValue, AppCopy.License.NotRequired);

        var local = BuildStatus(Load());
        if (local.IsActive)
        {
            _revocation.ForceRefresh();
            if (_remote.IsConfigured)
            {
                _remote.ForceRefresh();
                _sync.SyncIfStale();
            }
        }
        else if (_remote.IsConfigured)
        {
            _revocation.RefreshIfStale();
            _remote.RefreshIfStale();
            _sync.SyncIfStale();
        }
        else
        {
            _revocation.RefreshIfStale();
        }

        if (_revocation.IsRevoked(MachineId))
        {
            ClearLocalLicense();
            return BuildRevokedStatus();
        }

        if (_remote.IsConfigured)
        {
            var remote = _remote.GetCached();
            // A revoked flag in the cached remote snapshot overrides a valid local file in the
            // same way the revocation list does.
            if (remote?.Revoked == true)
            {
                ClearLocalLicense();
                return BuildRevokedStatus();
            }

            if (remote?.Active == true)
            {
                // With no usable local license the snapshot is copied into the local file so it
                // still counts offline; otherwise the file only gets the redeemed flag.
                if (!local.IsActive)
                    ApplyRemoteSnapshot(remote);
                else
                    MarkRedeemedLicense();
                var remoteStatus = BuildRemoteStatus(remote);
                if (!local.IsActive)
                    return remoteStatus;

                // When both are active the later expiry wins, and a trial flag from the local side
                // is dropped because the server confirms a paid license.
                var merged = MergeActiveStatuses(local, remoteStatus);
                return merged.IsTrial
                    ? new LicenseStatus(merged.IsActive, merged.ExpiresAtUtc, merged.DaysRemaining, merged.DisplayText, false)
                    : merged;
            }
        }

        return local;
    }

    public bool IsActive() => GetStatus().IsActive;

    /// <summary>
    /// Grants a one-day trial only to a machine that has never had one, has no lifetime or dated
    /// license and has redeemed no code. The marker file is checked as well as the state, so
    /// deleting license.json does not reopen the trial. The marker is written before Save.
    /// </summary>
    public bool TryActivateTrialIfEligible()
    {
        if (LicenseDeveloperExemption.IsCurrentMachine())
            return false;

        if (_revocation.IsRevoked(MachineId))
            return false;

        var state = Load();
        if (state.TrialConsumed || ProtectedLocalStore.ReadFlag(_trialMarkerPath, false))
            return false;

        if (state.IsLifetime)
            return false;

        if (state.ExpiresAtUtc != null)
            return false;

        if (state.UsedCodeHashes.Count > 0)
            return false;

        state.TrialConsumed = true;
        state.MachineHashHex = FormatMachineHash(MachineFingerprint.CurrentHash);
        state.IsLifetime = false;
        state.ExpiresAtUtc = DateTime.UtcNow.AddDays(1);
        ProtectedLocalStore.WriteFlag(_trialMarkerPath, true);
        Save(state);
        return true;
    }

    /// <summary>
    /// Awaits the revocation refresh, the remote refresh (run on a worker thread) and a forced
    /// queue sync, then rebuilds the status and raises StatusChanged if it differs.
    /// </summary>
    public async Task<LicenseStatus> RefreshStatusAsync(CancellationToken cancellationToken = default)
    {
        await _revocation.RefreshAsync(cancellationToken).ConfigureAwait(false);
        if (_remote.IsConfigured)
        {
            await Task.Run(() => _remote.ForceRefresh(), cancellationToken).ConfigureAwait(false);
            await _sync.ForceSyncAsync(cancellationToken).ConfigureAwait(false);
        }

        var status = GetStatus();
        PublishStatusIfChanged(status);
        return status;
    }

    /// <summary>
    /// Removes zero-width spaces and byte-order marks by first mapping them to NUL and then
    /// deleting every NUL.
    /// </summary>
    private static string SanitizeActivationCode(string code) =>
        code.Trim()
            .Replace('\u200B', '\0')
            .Replace('\uFEFF', '\0')
            .Replace("\0", string.Empty, StringComparison.Ordinal);

    private static bool ShouldBlockLocalFallback(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;

        return message.Contains("отозван", StringComparison.OrdinalIgnoreCase)
               || message.Contains("revoked", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Blocking wrapper around ActivateAsync.
    /// </summary>
    public LicenseActivationResult Activate(string code, string? referralCode = null) =>
        ActivateAsync(code, referralCode).ConfigureAwait(false).GetAwaiter().GetResult();

    public async Task<LicenseActivationResult> ActivateAsync(
        string code,
        string? referralCode = null,
        CancellationToken cancellationToken = default)
    {
        code = SanitizeActivationCode(code);
        if (LicenseDeveloperExemption.IsCurrentMachine())
            return new LicenseActivationResult(true, AppCopy.License.NotRequiredOnMachine, GetStatus());

        if (_revocation.IsRevoked(MachineId))
            return new LicenseActivationResult(false, AppCopy.License.Revoked, BuildRevokedStatus());

        // The offline check runs first, but when a server is configured its result is ignored and
        // only the server decides.
        var localOk = ActivationCodeCodec.TryValidate(
            code,
            MachineFingerprint.CurrentHash,
            out LicenseGrant? grant,
            out var normalizedCode,
            out var localReason);

        if (_remote.IsConfigured)
        {
            var remote = await _remote.TryActivateAsync(code, referralCode, cancellationToken).ConfigureAwait(false);
            if (remote?.Success == true)
            {
                ApplyRemoteLicense(remote);
                // With no server message, the period text is built from the minutes left until the
                // server's expiry, rounded up; a null expiry gives zero minutes.
                var remoteMessage = remote.IsLifetime
                    ? (string.IsNullOrWhiteSpace(remote.Message) ? AppCopy.License.LifetimeActivated : remote.Message)
                    : (string.IsNullOrWhiteSpace(remote.Message)
                        ? string.Format(
                            AppCopy.License.ActivatedForPeriod,
                            LicenseDurationFormatter.FormatGrant(LicenseGrant.FromComponents(0, 0,
                                (int)Math.Ceiling(((remote.ExpiresAtUtc ?? DateTime.UtcNow) - DateTime.UtcNow).TotalMinutes))),
                            FormatLocalDate(remote.ExpiresAtUtc))
                        : remote.Message);
                return new LicenseActivationResult(true, remoteMessage, PublishAndGetStatus());
            }

            // A code the server did not take waits in the sync queue, which re-sends it until the
            // server accepts it or refuses it for good.
            _sync.Enqueue(code);
            if (remote is { Success: false })
            {
                return new LicenseActivationResult(
                    false,
                    string.IsNullOrWhiteSpace(remote.Message)
                        ? AppCopy.License.InvalidCode
                        : string.Format(AppCopy.License.ServerRejected, remote.Message),
                    BuildStatus(Load()));
            }

            // A null reply means the server could not be reached, and the code has been queued
            // above.
            return new LicenseActivationResult(false, AppCopy.License.ServerRequired, BuildStatus(Load()));
        }

        if (!localOk)
            return new LicenseActivationResult(false, localReason ?? AppCopy.License.InvalidCode, BuildStatus(Load()));

        var state = Load();
        // Used codes are stored only as hashes of the normalized code, so the same code in another
        // form is still caught as a repeat.
        var hash = HashCode(normalizedCode!);
        if (state.UsedCodeHashes.Contains(hash, StringComparer.Ordinal))
            return new LicenseActivationResult(false, AppCopy.License.CodeAlreadyUsed, BuildStatus(state));

        state.MachineHashHex = FormatMachineHash(MachineFingerprint.CurrentHash);
        state.UsedCodeHashes.Add(hash);
        if (grant!.IsLifetime)
        {
            state.IsLifetime = true;
            state.ExpiresAtUtc = null;
        }
        else
        {
            var now = DateTime.UtcNow;
            // Time is added to whichever is later, the current expiry or now. Example: 3 days left
            // plus a 7-day grant expires 10 days from now, while an already expired license counts
            // 7 days from now.
            var baseTime = state.ExpiresAtUtc != null && state.ExpiresAtUtc > now ? state.ExpiresAtUtc.Value : now;
            state.IsLifetime = false;
            state.ExpiresAtUtc = baseTime.AddMinutes(grant.TotalMinutes);
        }

        state.HasRedeemedLicense = true;

        Save(state);
        var status = BuildStatus(state);
        var message = grant.IsLifetime
            ? AppCopy.License.LifetimeActivated
            : string.Format(
                AppCopy.License.ActivatedForPeriod,
                LicenseDurationFormatter.FormatGrant(grant),
                FormatLocalDate(status.ExpiresAtUtc));
        return new LicenseActivationResult(true, message, PublishAndGetStatus());
    }

    /// <summary>
    /// Rebuilds the status through GetStatus, so revocation and remote data apply to the result
    /// shown after activation.
    /// </summary>
    private LicenseStatus PublishAndGetStatus()
    {
        var status = GetStatus();
        PublishStatusIfChanged(status);
        return status;
    }

    /// <summary>
    /// Returns the cached state once loaded. A missing, unreadable or wrongly signed file yields an
    /// empty state, which makes the license inactive. The trial marker is merged in so a used trial
    /// stays used.
    /// </summary>
    private LicenseState Load()
    {
        if (_cached is not null)
            return _cached;

        if (!File.Exists(_licensePath))
        {
            _cached = new LicenseState();
            if (ProtectedLocalStore.ReadFlag(_trialMarkerPath, false))
                _cached.TrialConsumed = true;
            return _cached;
        }

        try
        {
            var state = JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(_licensePath), JsonOptions) ?? new LicenseState();
            if (!IsIntegrityValid(state))
            {
                _cached = new LicenseState();
                return _cached;
            }

            if (!state.TrialConsumed && ProtectedLocalStore.ReadFlag(_trialMarkerPath, false))
                state.TrialConsumed = true;

            _cached = state;
            return _cached;
        }
        catch
        {
            _cached = new LicenseState();
            return _cached;
        }
    }

    /// <summary>
    /// Resets the cache first so the cleared state holds even if the delete fails. In that case a
    /// signed empty state is written over the file instead.
    /// </summary>
    private void ClearLocalLicense()
    {
        _cached = new LicenseState();
        try
        {
            if (File.Exists(_licensePath))
                File.Delete(_licensePath);
        }
        catch
        {
            Save(new LicenseState());
        }
    }

    /// <summary>
    /// Signs the state over its current fields before writing, so any later field change needs
    /// another Save to stay valid on the next load.
    /// </summary>
    private void Save(LicenseState state)
    {
        state.Integrity = ComputeIntegrity(state);
        _cached = state;
        Directory.CreateDirectory(Path.GetDirectoryName(_licensePath)!);
        File.WriteAllText(_licensePath, JsonSerializer.Serialize(state, JsonOptions));
        if (state.TrialConsumed)
            ProtectedLocalStore.WriteFlag(_trialMarkerPath, true);
    }

    /// <summary>
    /// A lifetime license on either side wins, checking local first. Otherwise the later expiry
    /// wins, with ties going to local. Example: local expiring on the 10th against remote on the
    /// 12th returns remote.
    /// </summary>
    private static LicenseStatus MergeActiveStatuses(LicenseStatus local, LicenseStatus remote)
    {
        if (IsLifetimeLicenseStatus(local) || IsLifetimeLicenseStatus(remote))
            return IsLifetimeLicenseStatus(local) ? local : remote;

        if (!local.ExpiresAtUtc.HasValue)
            return remote;
        if (!remote.ExpiresAtUtc.HasValue)
            return local;

        return local.ExpiresAtUtc.Value >= remote.ExpiresAtUtc.Value ? local : remote;
    }

    /// <summary>
    /// Lifetime is recognized by the shape BuildStatus and BuildRemoteStatus give it: active, no
    /// expiry and int.MaxValue days.
    /// </summary>
    private static bool IsLifetimeLicenseStatus(LicenseStatus status)
    {
        return status.IsActive && status.ExpiresAtUtc is null && status.DaysRemaining == int.MaxValue;
    }

    private static LicenseStatus BuildRevokedStatus() =>
        new(false, null, 0, AppCopy.License.Revoked);

    /// <summary>
    /// Remote message text replaces the default display text when present. A non-lifetime snapshot
    /// without an expiry is treated as not activated.
    /// </summary>
    private static LicenseStatus BuildRemoteStatus(RemoteLicenseSnapshot remote)
    {
        if (remote.IsLifetime)
            return new LicenseStatus(true, null, int.MaxValue, string.IsNullOrWhiteSpace(remote.Message) ? AppCopy.License.LifetimeLicense : remote.Message);

        if (remote.ExpiresAtUtc is null)
            return new LicenseStatus(false, null, 0, string.IsNullOrWhiteSpace(remote.Message) ? AppCopy.License.NotActivated : remote.Message);

        var now = DateTime.UtcNow;
        if (remote.ExpiresAtUtc.Value <= now)
            return new LicenseStatus(false, remote.ExpiresAtUtc, 0, string.Format(AppCopy.License.Expired, FormatLocalDate(remote.ExpiresAtUtc)));

        // Days are rounded up, so 25 hours left shows 2 days and 30 minutes shows 1.
        var days = Math.Max(1, (int)Math.Ceiling((remote.ExpiresAtUtc.Value - now).TotalDays));
        var display = !string.IsNullOrWhiteSpace(remote.Message)
            ? remote.Message
            : LicenseDurationFormatter.FormatRemaining(remote.ExpiresAtUtc.Value);
        return new LicenseStatus(true, remote.ExpiresAtUtc, days, display);
    }

    /// <summary>
    /// Overwrites the term with the server's answer instead of extending it, and binds the file to
    /// this machine.
    /// </summary>
    private void ApplyRemoteLicense(RemoteLicenseActivateResponse response)
    {
        var state = Load();
        state.MachineHashHex = FormatMachineHash(MachineFingerprint.CurrentHash);
        state.IsLifetime = response.IsLifetime;
        state.ExpiresAtUtc = response.IsLifetime ? null : response.ExpiresAtUtc;
        state.HasRedeemedLicense = true;
        Save(state);
    }

    /// <summary>
    /// Same as ApplyRemoteLicense, but it sets the redeemed flag only for an active, unrevoked
    /// snapshot.
    /// </summary>
    private void ApplyRemoteSnapshot(RemoteLicenseSnapshot remote)
    {
        var state = Load();
        state.MachineHashHex = FormatMachineHash(MachineFingerprint.CurrentHash);
        state.IsLifetime = remote.IsLifetime;
        state.ExpiresAtUtc = remote.IsLifetime ? null : remote.ExpiresAtUtc;
        if (remote.Active && !remote.Revoked)
            state.HasRedeemedLicense = true;
        Save(state);
    }

    /// <summary>
    /// Skips the write when the flag is already set, because GetStatus reaches this on every call
    /// with both licenses active.
    /// </summary>
    private void MarkRedeemedLicense()
    {
        var state = Load();
        if (state.HasRedeemedLicense)
            return;

        state.HasRedeemedLicense = true;
        Save(state);
    }

    /// <summary>
    /// The first call only records a baseline and raises no event. Changes in days remaining or the
    /// trial flag alone also raise none.
    /// </summary>
    private void PublishStatusIfChanged(LicenseStatus status)
    {
        if (_publishedStatus is null)
        {
            _publishedStatus = status;
            return;
        }

        if (_publishedStatus.IsActive == status.IsActive &&
            _publishedStatus.ExpiresAtUtc == status.ExpiresAtUtc &&
            string.Equals(_publishedStatus.DisplayText, status.DisplayText, StringComparison.Ordinal))
        {
            return;
        }

        _publishedStatus = status;
        StatusChanged?.Invoke(this, status);
    }

    /// <summary>
    /// Checks run in order: no term, wrong machine, lifetime, expired, active. A file copied from
    /// another machine therefore reports that binding rather than its expiry.
    /// </summary>
    private static LicenseStatus BuildStatus(LicenseState state)
    {
        if (!state.IsLifetime && state.ExpiresAtUtc is null)
            return new LicenseStatus(false, null, 0, AppCopy.License.NotActivated);

        if (!IsMachineAuthorized(state))
            return new LicenseStatus(false, state.ExpiresAtUtc, 0, AppCopy.License.BoundToOtherMachine);

        if (state.IsLifetime)
            return new LicenseStatus(true, null, int.MaxValue, AppCopy.License.LifetimeLicense);

        var now = DateTime.UtcNow;
        if (state.ExpiresAtUtc!.Value <= now)
            return new LicenseStatus(false, state.ExpiresAtUtc, 0, string.Format(AppCopy.License.Expired, FormatLocalDate(state.ExpiresAtUtc)));

        var days = Math.Max(1, (int)Math.Ceiling((state.ExpiresAtUtc.Value - now).TotalDays));
        // Counts as a trial only if the trial was used and no code or server license was ever
        // redeemed.
        var isTrial = state.TrialConsumed && !state.HasRedeemedLicense && state.UsedCodeHashes.Count == 0;
        var display = isTrial
            ? string.Format(AppCopy.License.TrialActive, FormatLocalDate(state.ExpiresAtUtc))
            : LicenseDurationFormatter.FormatRemaining(state.ExpiresAtUtc.Value);
        return new LicenseStatus(true, state.ExpiresAtUtc, days, display, isTrial);
    }

    /// <summary>
    /// Returns true without counting when no active trial is running. The run counter is signed
    /// with the state but is not reset by EnsureTrialUsageDay, so it carries across days. Example:
    /// with maxRuns 3 and 3 runs used, it returns false and reports 3.
    /// </summary>
    public bool TryConsumeTrialAutoPick(int maxRuns, out int usedRuns)
    {
        usedRuns = 0;
        var status = GetStatus();
        if (status is not { IsActive: true, IsTrial: true })
            return true;

        var state = Load();
        EnsureTrialUsageDay(state);
        if (state.TrialAutoPickRunsUsed >= maxRuns)
        {
            usedRuns = state.TrialAutoPickRunsUsed;
            return false;
        }

        state.TrialAutoPickRunsUsed++;
        usedRuns = state.TrialAutoPickRunsUsed;
        Save(state);
        return true;
    }

    /// <summary>
    /// A day rollover resets the count only in memory here; it is stored on the next Save.
    /// </summary>
    public int GetTrialBypassSecondsUsedToday()
    {
        var state = Load();
        EnsureTrialUsageDay(state);
        return state.TrialBypassSecondsUsedToday;
    }

    public void AddTrialBypassSeconds(int seconds)
    {
        if (seconds <= 0)
            return;

        var status = GetStatus();
        if (status is not { IsActive: true, IsTrial: true })
            return;

        var state = Load();
        EnsureTrialUsageDay(state);
        // The daily total is capped at 7200 seconds, which is two hours. Example: 7000 used plus
        // 500 stores 7200.
        state.TrialBypassSecondsUsedToday = Math.Min(
            7200,
            state.TrialBypassSecondsUsedToday + seconds);
        Save(state);
    }

    /// <summary>
    /// Days are UTC calendar dates, so the count resets at UTC midnight rather than local midnight.
    /// </summary>
    private static void EnsureTrialUsageDay(LicenseState state)
    {
        var day = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        if (string.Equals(state.TrialUsageDayUtc, day, StringComparison.Ordinal))
            return;

        state.TrialUsageDayUtc = day;
        state.TrialBypassSecondsUsedToday = 0;
    }

    private static bool IsMachineAuthorized(LicenseState state)
    {
        if (string.IsNullOrWhiteSpace(state.MachineHashHex))
            return false;

        return string.Equals(
            state.MachineHashHex,
            FormatMachineHash(MachineFingerprint.CurrentHash),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes the hash big-endian, giving eight uppercase hex digits; 0x0A0B0C0D becomes
    /// "0A0B0C0D".
    /// </summary>
    private static string FormatMachineHash(uint hash)
    {
        Span<byte> buffer = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(buffer, hash);
        return Convert.ToHexString(buffer);
    }

    private static string FormatLocalDate(DateTime? utc) =>
        utc?.ToLocalTime().ToString("dd.MM.yyyy HH:mm", CultureInfo.CurrentCulture) ?? "—";

    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 code, 64 characters long.
    /// </summary>
    private static string HashCode(string normalizedCode)
    {
        var bytes = Encoding.UTF8.GetBytes(normalizedCode);
        return Convert.ToHexString(SHA256.HashData(bytes));
    }

    private static string ComputeIntegrity(LicenseState state) =>
        ComputeIntegrityCore(state, includeTrialUsage: true);

    private static string ComputeIntegrityLegacy(LicenseState state) =>
        ComputeIntegrityCore(state, includeTrialUsage: false);

    /// <summary>
    /// Signs the license fields joined by '|' with used-code hashes sorted, so list order does not
    /// matter. The legacy form leaves out the three trial-usage fields, so files signed before
    /// those fields were counted still verify.
    /// </summary>
    private static string ComputeIntegrityCore(LicenseState state, bool includeTrialUsage)
    {
        var parts = new List<string>
        {
            state.IsLifetime ? "1" : "0",
            state.ExpiresAtUtc?.ToString("O") ?? string.Empty,
            state.MachineHashHex ?? string.Empty,
            state.TrialConsumed ? "1" : "0",
            string.Join(',', state.UsedCodeHashes.OrderBy(h => h, StringComparer.Ordinal)),
        };
        if (includeTrialUsage)
        {
            parts.Add(state.TrialAutoPickRunsUsed.ToString(CultureInfo.InvariantCulture));
            parts.Add(state.TrialUsageDayUtc ?? string.Empty);
            parts.Add(state.TrialBypassSecondsUsedToday.ToString(CultureInfo.InvariantCulture));
        }

        var raw = string.Join('|', parts);
        return Convert.ToBase64String(HMACSHA256.HashData(LicenseSecret.Key, Encoding.UTF8.GetBytes(raw)));
    }

    private static bool IsIntegrityValid(LicenseState state)
    {
        // An unsigned file is accepted only when it holds nothing worth signing: no term, trial,
        // machine binding or used codes.
        if (string.IsNullOrWhiteSpace(state.Integrity))
            return state is { IsLifetime: false, TrialConsumed: false, ExpiresAtUtc: null }
                && string.IsNullOrWhiteSpace(state.MachineHashHex)
                && state.UsedCodeHashes.Count == 0;

        try
        {
            var expected = Convert.FromBase64String(state.Integrity);
            var computed = Convert.FromBase64String(ComputeIntegrity(state));
            if (CryptographicOperations.FixedTimeEquals(expected, computed))
                return true;

            var legacy = Convert.FromBase64String(ComputeIntegrityLegacy(state));
            return CryptographicOperations.FixedTimeEquals(expected, legacy);
        }
        catch
        {
            return false;
        }
    }
}
