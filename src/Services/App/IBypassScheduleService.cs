namespace Detour.Services.App;

public interface IBypassScheduleService : IDisposable
{
    void Start();
}
