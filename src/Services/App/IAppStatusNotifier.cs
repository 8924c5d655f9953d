namespace Detour.Services.App;

public interface IAppStatusNotifier : IDisposable
{
    /// <summary>
    /// Raised on the UI thread, at most once per 200 ms burst of changes.
    /// </summary>
    event EventHandler? StatusChanged;
}
