namespace Detour.Services.Zapret;

/// <summary>
/// The WinDivert driver file in the bundle's bin folder and the Base Filtering Engine service.
/// </summary>
public sealed record InfrastructureStatus(bool WinDivertPresent, bool BfeRunning);

public interface IInfrastructureStatusService
{
    InfrastructureStatus GetStatus();
}
