/*
 * Snapshot of zapret runtime flags with a localized one-line summary picked by priority.
 */
using Detour.Core.Localization;

namespace Detour.Models.Zapret;

public sealed class ZapretRuntimeStatus
{
    public bool IsBypassRunning { get; init; }

    public bool IsServiceInstalled { get; init; }

    public bool IsServiceRunning { get; init; }

    public string? InstalledStrategy { get; init; }

    /// <summary>Есть ли рабочие бинарники zapret на диске.</summary>
    public bool IsZapretFound { get; init; }

    /// <summary>
    /// Checks in order: missing components override everything, then active bypass, then a running
    /// service, else stopped; bypass and service both running yields BypassActive.
    /// </summary>
    public string StatusSummary
    {
        get
        {
            if (!IsZapretFound)
                return AppCopy.Status.ComponentsMissing;

            if (IsBypassRunning)
                return AppCopy.Status.BypassActive;

            if (IsServiceRunning)
                return AppCopy.Status.ServiceRunning;

            return AppCopy.Status.BypassStopped;
        }
    }
}
