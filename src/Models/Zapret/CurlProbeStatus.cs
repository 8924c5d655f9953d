namespace Detour.Models.Zapret;

/// <summary>
/// Printed in user text as Label:Status. Every value but Ok and Unsupported counts as a failure.
/// </summary>
public enum CurlProbeStatus
{
    Ok,
    Timeout,
    Failed,
    Unsupported
}
