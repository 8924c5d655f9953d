/*
 * Immutable outcome of an activation attempt: a success flag, a message and a flag for prior
 * activation.
 */
namespace Detour.Models.App;

public sealed record WindowsActivationResult(
    bool Success,
    string Message,
    bool WasAlreadyActivated);
