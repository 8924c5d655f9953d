/*
 * A diagnostic result's outcome, from Success through Warning to Error.
 */
namespace Detour.Models.Zapret;

public enum DiagnosticSeverity
{
    Success,
    Warning,
    Error
}
