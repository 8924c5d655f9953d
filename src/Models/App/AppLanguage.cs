namespace Detour.Models.App;

/// <summary>
/// Stored in settings.json as its number, so the order is part of the file format.
/// </summary>
public enum AppLanguage
{
    Russian,
    English
}
