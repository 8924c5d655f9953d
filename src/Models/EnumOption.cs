/*
 * Pairs an enum value with a display label, and ToString returns that label.
 */
namespace Detour.Models;

public sealed record EnumOption<T>(T Value, string Label) where T : struct, Enum
{
    public override string ToString() => Label;
}
