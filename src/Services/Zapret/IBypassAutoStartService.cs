namespace Detour.Services.Zapret;

public interface IBypassAutoStartService
{
    /// <summary>
    /// Starts the bypass when AutoStartBypassOnLaunch is on and nothing runs it yet. Never throws.
    /// </summary>
    Task TryAutoStartAsync();
}
