namespace Detour.Models;

/// <summary>Paths queued by the updater for the current process to swap outside <c>%LOCALAPPDATA%\Detour</c>.</summary>
public sealed record PendingUpdateInfo(
    string SourceDir,
    string TargetDir,
    string ExpectedVersion,
    int Attempt = 0);
