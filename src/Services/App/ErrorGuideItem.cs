namespace Detour.Services.App;

/// <summary>
/// One "What to do" tip. ActionLabel names the page or action that helps.
/// </summary>
public sealed record ErrorGuideItem(string Title, string Text, string ActionLabel);
