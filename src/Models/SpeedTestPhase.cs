/*
 * The stages of a speed test, in declared order, ending with Complete.
 */
namespace Detour.Models;

public enum SpeedTestPhase
{
    Ping,
    Download,
    Upload,
    Complete
}
