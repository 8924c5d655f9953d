namespace Detour.Services.App;

public sealed record NetworkTuneResult(bool Success, string Message);
