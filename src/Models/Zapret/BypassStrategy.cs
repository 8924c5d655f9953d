/*
 * Describes one DPI bypass profile by id, display name and argument template, and derives display
 * text from the id and name together: a tooltip, a glyph chosen by keyword and a tag line.
 */
namespace Detour.Models.Zapret;

public sealed record BypassStrategy(
    string Id,
    string DisplayName,
    string ArgumentsTemplate)
{
    public string ToolTip => "ID: " + Id + "\nПрофиль обхода DPI для Discord и YouTube.";

    public string ListIcon
    {
        get
        {
            var text = Id + " " + DisplayName;
            // Checks run in order and the first match returns, so text containing both "discord"
            // and "yt" gets the Discord glyph.
            if (Contains(text, "discord") || Contains(text, "detour"))
                return "\uE8BD";
            if (Contains(text, "youtube") || Contains(text, "yt"))
                return "\uE714";
            if (Contains(text, "game") || Contains(text, "gaming"))
                return "\uE7FC";
            if (Contains(text, "voice") || Contains(text, "voip"))
                return "\uE720";
            if (Contains(text, "mgts") || Contains(text, "мгтс"))
                return "\uE774";
            if (Contains(text, "alt"))
                return "\uE8AB";
            return "\uE72E";
        }
    }

    public string DetailLine
    {
        get
        {
            // Unlike ListIcon, every matching keyword adds a tag: Id "yt-alt" with name "Discord"
            // yields "Discord · YouTube".
            var tags = new List<string>();
            var text = Id + " " + DisplayName;
            if (Contains(text, "discord") || Contains(text, "detour"))
                tags.Add("Discord");
            if (Contains(text, "youtube") || Contains(text, "yt"))
                tags.Add("YouTube");
            if (Contains(text, "game") || Contains(text, "gaming"))
                tags.Add("Games");
            if (Contains(text, "voice"))
                tags.Add("Voice");
            if (Contains(text, "мгтс") || Contains(text, "mgts"))
                tags.Add("МГТС");
            if (Contains(text, "ultimate"))
                tags.Add("Full");
            // "General" is used only when no earlier tag matched, and "DPI" is the fallback when
            // nothing matched at all.
            if (Contains(text, "general") && tags.Count == 0)
                tags.Add("General");
            if (tags.Count == 0)
                tags.Add("DPI");
            return string.Join(" · ", tags);
        }
    }

    public override string ToString() => DisplayName;

    /// <summary>
    /// The match is an ordinal, case-insensitive substring test, so short needles such as "yt" or
    /// "alt" also hit inside longer words.
    /// </summary>
    private static bool Contains(string hay, string needle) =>
        hay.Contains(needle, StringComparison.OrdinalIgnoreCase);
}
