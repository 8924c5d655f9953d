/*
 * A single init-only string property, empty until set at initialization.
 */
namespace Detour.Core.Localization;

public sealed class CommonStrings
{
    public string SaveFileFilter { get; init; } = string.Empty;
}
