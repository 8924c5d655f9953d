namespace Detour.Services.App;

/// <summary>
/// Trial limits: auto-pick runs for the whole trial and bypass time per UTC day.
/// </summary>
public interface ITrialUsageService
{
    bool IsTrialActive();

    bool TryBeginAutoPick(out string? errorMessage);

    bool TryBeginBypass(out string? errorMessage);

    void OnBypassStopped();

    void TickBypassSession();

    bool IsBypassQuotaExhausted();

    string? GetBypassQuotaHint();
}
