/*
 * Names the four theme choices: Dark, Light, System and Amoled.
 */
namespace Detour.Models.App;

public enum AppTheme
{
    Dark,
    Light,
    System,
    Amoled
}
