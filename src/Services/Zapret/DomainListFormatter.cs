namespace Detour.Services.Zapret;

/// <summary>
/// Turns the user's free-form domain text (one per line or comma-separated, pasted URLs allowed)
/// into bare lower-case host names, and back into one host per line.
/// </summary>
public static class DomainListFormatter
{
    private static readonly char[] Separators = ['\r', '\n', ',', ';', ' ', '\t'];

    /// <summary>
    /// "https://WWW.Example.com/path, *.test.org" gives "www.example.com" and "test.org". Duplicates
    /// and empty entries are dropped; the first occurrence keeps its place.
    /// </summary>
    public static IReadOnlyList<string> Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return Array.Empty<string>();

        return text.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
            .Select(NormalizeHost)
            .Where(host => host.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    public static string Format(IEnumerable<string> domains) => string.Join(Environment.NewLine, domains);

    private static string NormalizeHost(string entry)
    {
        var host = entry.Trim().ToLowerInvariant();
        var scheme = host.IndexOf("://", StringComparison.Ordinal);
        if (scheme >= 0)
            host = host[(scheme + 3)..];

        var pathStart = host.IndexOfAny(['/', '?', '#', ':']);
        if (pathStart >= 0)
            host = host[..pathStart];

        if (host.StartsWith("*.", StringComparison.Ordinal))
            host = host[2..];

        return host.Trim('.');
    }
}
