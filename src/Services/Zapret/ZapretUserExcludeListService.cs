/*
 * Keeps the user's bypass exclusion domains in app settings and mirrors them to a list file.
 * Saving text parses it, stores it and rewrites the file. EnsureImportedFromFile pushes non-empty
 * settings to the file; when settings are empty, it imports the file's domains into settings
 * instead. An empty list deletes the file.
 */
using System.IO;
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.Services.Zapret;

/// <summary>
/// Пользовательский список исключений обхода.
/// </summary>
public sealed class ZapretUserExcludeListService : IZapretUserExcludeListService
{
    private readonly IAppSettingsService _appSettingsService;
    private readonly IZapretPaths _paths;

    public ZapretUserExcludeListService(IAppSettingsService appSettingsService, IZapretPaths paths)
    {
        _appSettingsService = appSettingsService;
        _paths = paths;
    }

    public IReadOnlyList<string> GetDomains()
    {
        // A null setting reads as an empty list.
        return _appSettingsService.Get().BypassExcludeDomains ?? new List<string>();
    }

    public string GetDomainsText() => DomainListFormatter.Format(GetDomains());

    public void SetDomainsFromText(string text)
    {
        // Parsed once; the same list goes to settings and to the file.
        var domains = DomainListFormatter.Parse(text).ToList();
        _appSettingsService.Update(settings => settings.BypassExcludeDomains = domains);
        WriteFile(domains);
    }

    public void EnsureImportedFromFile()
    {
        var settings = _appSettingsService.Get();
        // Non-empty settings win over the file, which is overwritten to match them.
        if (settings.BypassExcludeDomains is { Count: > 0 })
        {
            WriteFile(settings.BypassExcludeDomains);
            return;
        }

        var fromFile = ReadFile();
        // Empty settings with an empty or missing file change nothing.
        if (fromFile.Count == 0)
            return;

        _appSettingsService.Update(s => s.BypassExcludeDomains = fromFile.ToList());
    }

    public bool HasActiveDomains() => GetDomains().Count > 0;

    private string FilePath => _paths.ListExcludeUserFile;

    private IReadOnlyList<string> ReadFile()
    {
        if (!File.Exists(FilePath))
            return Array.Empty<string>();

        return DomainListFormatter.Parse(File.ReadAllText(FilePath));
    }

    private void WriteFile(IReadOnlyList<string> domains)
    {
        // The lists directory is created even when the file is then deleted.
        Directory.CreateDirectory(_paths.ListsDirectory);
        if (domains.Count == 0)
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            return;
        }

        File.WriteAllText(FilePath, DomainListFormatter.Format(domains));
    }
}
