namespace Detour.Services.App;

/// <summary>
/// Tips in the current language: built on each call, so callers re-read them after a language
/// change.
/// </summary>
public interface IErrorGuideService
{
    /// <summary>
    /// The tip for an error message, or null when no known cause matches it.
    /// </summary>
    ErrorGuideItem? Resolve(string message);

    IReadOnlyList<ErrorGuideItem> GetCommonTips();
}
