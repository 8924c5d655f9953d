/*
 * Text for the license code generator and its unlock step, held as init-only strings that start
 * empty.
 */
namespace Detour.Core.Localization;

public sealed class LicenseAdminStrings
{
    public string GeneratorTitle { get; init; } = string.Empty;
    public string GeneratorHint { get; init; } = string.Empty;
    public string TargetMachineId { get; init; } = string.Empty;
    /// <summary>
    /// Days, hours and minutes each get a label beside a lifetime option. This mirrors the Days,
    /// Hours, Minutes and IsLifetime parts that ActivationCodeCodec reads from a grant.
    /// </summary>
    public string DaysLabel { get; init; } = string.Empty;
    public string HoursLabel { get; init; } = string.Empty;
    public string MinutesLabel { get; init; } = string.Empty;
    public string LifetimeLabel { get; init; } = string.Empty;
    public string GenerateButton { get; init; } = string.Empty;
    public string GeneratedCodeTitle { get; init; } = string.Empty;
    public string CopyCodeButton { get; init; } = string.Empty;
    public string UseMyIdButton { get; init; } = string.Empty;
    /// <summary>
    /// The Unlock entries form their own set of login, password, button, hint and outcome texts,
    /// separate from code generation.
    /// </summary>
    public string UnlockTitle { get; init; } = string.Empty;
    public string UnlockLoginLabel { get; init; } = string.Empty;
    public string UnlockPasswordLabel { get; init; } = string.Empty;
    public string UnlockButton { get; init; } = string.Empty;
    public string UnlockSuccess { get; init; } = string.Empty;
    public string UnlockGestureHint { get; init; } = string.Empty;
    public string UnlockFailed { get; init; } = string.Empty;
    public string InvalidMachineId { get; init; } = string.Empty;
    public string CodeGenerated { get; init; } = string.Empty;
    public string CodeGeneratedForMachine { get; init; } = string.Empty;
    public string CodeCopied { get; init; } = string.Empty;
}
