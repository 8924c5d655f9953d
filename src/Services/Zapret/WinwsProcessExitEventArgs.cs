namespace Detour.Services.Zapret;

/// <summary>
/// WasIntentional is true when the program itself stopped winws (Stop, restart, a new start);
/// false means winws ended on its own, i.e. crashed.
/// </summary>
public sealed class WinwsProcessExitEventArgs(int exitCode, bool wasIntentional) : EventArgs
{
    public int ExitCode { get; } = exitCode;

    public bool WasIntentional { get; } = wasIntentional;
}
