/*
 * Records for diagnostic and preflight check results, plus an exception that carries the preflight
 * issues and builds its message from the blocking ones.
 */
namespace Detour.Models.Zapret;

public sealed record DiagnosticCheckResult(
    string Title,
    string Message,
    DiagnosticSeverity Severity);

public sealed record PreflightCheckResult(string Title, string Message, bool IsBlocking);

public sealed class PreflightException(IReadOnlyList<PreflightCheckResult> issues)
    : Exception(BuildMessage(issues))
{
    public IReadOnlyList<PreflightCheckResult> Issues { get; } = issues;

    /// <summary>
    /// Each blocking issue becomes one "Title: Message" line. If none are blocking, the message is
    /// empty, while Issues still holds every issue.
    /// </summary>
    private static string BuildMessage(IReadOnlyList<PreflightCheckResult> issues) =>
        string.Join(
            Environment.NewLine,
            issues.Where(i => i.IsBlocking).Select(i => $"{i.Title}: {i.Message}"));
}
