namespace Detour.Services.App;

/// <summary>
/// IsAvailable and StatusMessage hold the result of the last Refresh.
/// </summary>
public interface ICurlAvailabilityService
{
    bool IsAvailable { get; }

    string StatusMessage { get; }

    void Refresh();
}
