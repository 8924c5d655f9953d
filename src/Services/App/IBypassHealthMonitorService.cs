namespace Detour.Services.App;

public interface IBypassHealthMonitorService : IDisposable
{
    void Start();
}
