/*
 * Immutable progress report for a speed test: its phase, message and completion fraction.
 */
namespace Detour.Models;

public sealed record SpeedTestProgress(
    SpeedTestPhase Phase,
    string Message,
    double Fraction);
