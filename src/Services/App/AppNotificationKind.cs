/*
 * The four notification kinds; DeveloperUnlockService passes Success after an unlock.
 */
namespace Detour.Services.App;

public enum AppNotificationKind
{
    Info,
    Success,
    Warning,
    Error
}
